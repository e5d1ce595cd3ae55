/*
 * Lists the installed messaging apps the screen knows about, each with an on/off switch, plus a
 * select-all switch, and saves each switch's state under its package name in the
 * "active_applications" preferences. GetMatchingApplications picks the packages, and SetupUI
 * inflates one row per package while filling three parallel lists, whose entries at the same index
 * belong to the same app. Stored values are then applied to the switches, and the select-all state
 * is derived from them. Every click handler refreshes select-all, rewrites the preferences and
 * calls ServicesUtil.UpdateBackgroundServices. OnStop reports the stored choices to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;
using Android.Content;
using Android.Support.V7.Widget;
using BravaTra.Droid.Constants;
using BravaTra.Droid.Utils;
using Android.Views;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/section_applications", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other")]
	public class Applications : AbstractBackNavigation
	{
		private static readonly string TAG = typeof(Applications).FullName;

		private SwitchCompat selectAllSwitch;
		/// <summary>
		/// Candidate packages in display order: supported apps in install-list order, then the
		/// phone app, then one SMS app.
		/// </summary>
		private List<PackageInfo> ActiveApplicationList;
		private List<SupportedApplication> SupportedApplications;
		/// <summary>
		/// ApplicationPackageNames, ApplicationRows and ApplicationSwitches are filled together, so
		/// index i in each refers to the same app. SwitchToPack, StorePreferences and
		/// RestorePreferences all rely on that alignment.
		/// </summary>
		private List<string> ApplicationPackageNames = new List<string>();
		private List<View> ApplicationRows = new List<View>();
		private List<SwitchCompat> ApplicationSwitches = new List<SwitchCompat>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			SetContentView(Resource.Layout.Applications);
			base.OnCreate(savedInstanceState);

			SetupUI();

			AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_APPLICATIONS);
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

		protected override void OnStop()
		{
			WriteAnalytics();

			base.OnStop();

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			// Returns early when there is no saved state to restore.
			if (savedInstanceState == null) return;
			base.OnRestoreInstanceState(savedInstanceState);
		}

		private void SetupUI()
		{
			var selectAllView = FindViewById<FrameLayout>(Resource.Id.select_all);
			var selectAllText = selectAllView.FindViewById<TextView>(Resource.Id.application);
			selectAllText.Text = GetText(Resource.String.selectall);

			// Also empties the three parallel lists, so a repeated SetupUI starts again at index
			// 0.
			GetMatchingApplications();

			var applicationsList = FindViewById<LinearLayout>(Resource.Id.applications_list);
			// Drops any rows left from an earlier pass so apps are not listed twice.
			applicationsList.RemoveAllViews();

			for (var i = 0; i < ActiveApplicationList.Count; i++)
			{
				var packInfo = ActiveApplicationList[i];

				//  In a layout the variable views get the same id as the last one regardless what the code says. So unless
				//  we use different layouts we cannot do id caching.
				var row = LayoutInflater.Inflate(Resource.Layout.Application, null);
				var applicationName = row.FindViewById<TextView>(Resource.Id.application);
				var switchOnOff = row.FindViewById<SwitchCompat>(Resource.Id.switch_onoff);

				// A failed icon load is only logged, and the row is still added with its label and
				// switch.
				try
				{
					var applicationIcon = row.FindViewById<ImageView>(Resource.Id.application_icon);
					applicationIcon.SetImageDrawable(packInfo.ApplicationInfo.LoadIcon(PackageManager));
				}
				catch (Exception e)
				{
					Log.Debug(TAG, "icon exception : " + e);
				}

				applicationName.Text = packInfo.ApplicationInfo.LoadLabel(PackageManager);
				// Both the row and its switch are wired. A row click toggles the switch itself,
				// while a switch click arrives already toggled.
				row.Click += OnRowClick;
				switchOnOff.Click += OnSwitchClick;
				ApplicationPackageNames.Add(packInfo.PackageName);
				ApplicationSwitches.Add(switchOnOff);
				ApplicationRows.Add(row);
				applicationsList.AddView(row);
			}

			selectAllSwitch = selectAllView.FindViewById<SwitchCompat>(Resource.Id.switch_onoff);
			selectAllView.Click += OnSelectAllRowClick;
			selectAllSwitch.Click += OnSelectAllClick;

			// RestorePreferences needs the switches to exist, and UpdateSelectAll needs the
			// restored states, so this order is required.
			RestoreLanguage();
			RestorePreferences();
			UpdateSelectAll();
		}

		/// <summary>
		/// Select-all ends up checked only if no app switch is off. With switches on, on, off it
		/// becomes unchecked, and with no apps at all the loop is skipped and it becomes checked.
		/// </summary>
		private void UpdateSelectAll()
		{
			for (var i = 0; i < ApplicationSwitches.Count; i++)
			{
				var switchOnOff = ApplicationSwitches[i];
				if (!switchOnOff.Checked)
				{
					selectAllSwitch.Checked = false;
					return;
				}
			}

			selectAllSwitch.Checked = true;
		}

		/// <summary>
		/// Copies the select-all state onto every app switch.
		/// </summary>
		private void UpdateApplicationsAfterSelectAll()
		{
			for (var i = 0; i < ApplicationSwitches.Count; i++)
			{
				var switchOnOff = ApplicationSwitches[i];
				switchOnOff.Checked = selectAllSwitch.Checked;
			}
		}

		private void GetMatchingApplications()
		{
			Log.Debug(TAG, "GetMatchingApplications()");
			ApplicationPackageNames.Clear();
			ApplicationRows.Clear();
			ApplicationSwitches.Clear();

			// Walks every installed package once. Supported apps are added as found, while phone
			// and SMS are held back and appended at the end.
			var packs = PackageManager.GetInstalledPackages(PackageInfoFlags.MatchAll);
			ActiveApplicationList = new List<PackageInfo>();
			PackageInfo phone = null;
			PackageInfo sms = null;
			var defaultSms = Telephony.Sms.GetDefaultSmsPackage(this);

			for (var i = 0; i < packs.Count; i++)
			{
				var appInfo = packs[i].ApplicationInfo;

				if (IsApplicationSupported(appInfo.PackageName))
				{
					ActiveApplicationList.Add(packs[i]);
					continue;
				}

				// Special Cases
				switch (appInfo.PackageName.ToLower())
				{
					case "com.android.phone":
						phone = packs[i];
						continue;
					// Messages always wins the SMS slot, even if the default SMS app was seen
					// earlier.
					case "com.google.android.apps.messaging":
						sms = packs[i];
						continue;
					default:
						// The default SMS app is taken only while no SMS app is held. If the
						// default is "x.sms" and Messages is also installed, Messages ends up in
						// the slot either way.
						if (defaultSms != null && defaultSms == appInfo.PackageName && sms == null)
						{
							sms = packs[i];
						}
						continue;
				}
			}

			// Phone is appended before SMS, so the SMS app, when present, is always last.
			// WriteAnalytics depends on this.
			if (phone != null)
			{
				ActiveApplicationList.Add(phone);
			}

			if (sms != null)
			{
				ActiveApplicationList.Add(sms);
			}
		}

		private bool IsApplicationSupported(string Package)
		{
			var supportedApplications = GetSupportedApplications();
			if (supportedApplications == null) return false;

			// Trims and lowercases the name before comparing it with the stored names, which are
			// lowercase literals.
			var lowerPackage = Package.ToLower().Trim();
			for (var i = 0; i < supportedApplications.Count; i++)
			{
				if (lowerPackage == supportedApplications[i].Package) return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the list once per activity instance. Only the package names take part in
		/// matching.
		/// </summary>
		private List<SupportedApplication> GetSupportedApplications()
		{
			if (SupportedApplications == null)
			{
				SupportedApplications = new List<SupportedApplication>();
				SupportedApplications.Add(new SupportedApplication("com.whatsapp", Resources.GetText(Resource.String.whatsapp)));
				SupportedApplications.Add(new SupportedApplication("com.facebook.orca", Resources.GetText(Resource.String.facebookmessenger)));
			}

			return SupportedApplications;
		}

		private void StorePreferences()
		{
			// Clears the stored apps first, so keys for apps no longer listed are dropped.
			ClearPreferences();

			var preferences = ApplicationContext.GetSharedPreferences("active_applications", FileCreationMode.Private);
			var editor = preferences.Edit();

			// Becomes true as soon as any switch is on.
			var one_on = false;
			for (var i = 0; i < ApplicationSwitches.Count; i++)
			{
				var switchOnOff = ApplicationSwitches[i];
				var packageName = ApplicationPackageNames[i];
				editor.PutBoolean(packageName, switchOnOff.Checked);

				if (!one_on && switchOnOff.Checked)
				{
					one_on = true;
				}
			}

			editor.Commit();

			var misc_preferences = ApplicationContext.GetSharedPreferences("global", FileCreationMode.Private);
			var misc_editor = misc_preferences.Edit();
			// Stores true when every switch is off or there are no apps. For example, two switches
			// both off store true here.
			misc_editor.PutBoolean("error_applications", !one_on);
			misc_editor.Commit();
		}

		/// <summary>
		/// Applies each stored value to the row with the same package name. Stored keys with no
		/// matching row are ignored, and rows with no stored key keep their layout default.
		/// </summary>
		private void RestorePreferences()
		{
			var preferences = ApplicationContext.GetSharedPreferences("active_applications", FileCreationMode.Private);
			var packagenames = preferences.All;

			foreach (var keyValue in packagenames)
			{
				for (var i = 0; i < ApplicationPackageNames.Count; i++)
				{
					if (ApplicationPackageNames[i] == keyValue.Key)
					{
						// The value's string form is lowercased and compared with "true", so a
						// stored boolean true checks the switch and anything else unchecks it.
						ApplicationSwitches[i].Checked = keyValue.Value.ToString().ToLowerInvariant() == "true";
						Log.Debug(TAG, keyValue.Key + " : " + keyValue.Value);
						break;
					}
				}
			}
		}

		private void ClearPreferences()
		{
			var preferences = ApplicationContext.GetSharedPreferences("active_applications", FileCreationMode.Private);
			var editor = preferences.Edit();
			editor.Clear();
			editor.Commit();
		}

		/// <summary>
		/// The sender is the row, so its own switch is found inside it and toggled before the state
		/// is read.
		/// </summary>
		private void OnRowClick(object sender, EventArgs e)
		{
			var view = (View) sender;
			var switchOnOff = view.FindViewById<SwitchCompat>(Resource.Id.switch_onoff);
			switchOnOff.Toggle();
			Log.Debug(TAG, "row clicked : " + view.Id + " = " + switchOnOff.Checked);

			if (switchOnOff.Checked)
			{
				// Runs a permission check only when the switch has just been turned on.
				CheckForPackagePermissions(SwitchToPack(switchOnOff));
			}

			UpdateSelectAll();
			StorePreferences();
			ServicesUtil.UpdateBackgroundServices();
		}

		private void OnSwitchClick(object sender, EventArgs e)
		{
			Log.Debug(TAG, "on off switch clicked : " + ((View) sender).Id + " = " + ((SwitchCompat) sender).Checked);

			// By the time Click fires, Checked already holds the new state.
			if (((SwitchCompat) sender).Checked)
			{
				CheckForPackagePermissions(SwitchToPack((SwitchCompat) sender));
			}

			UpdateSelectAll();
			StorePreferences();
			ServicesUtil.UpdateBackgroundServices();
		}

		/// <summary>
		/// Only logs whether each permission is granted and does not request any. Messages or the
		/// current default SMS app log the SMS permissions, the phone app logs phone and SMS
		/// permissions, and other packages log nothing.
		/// </summary>
		private void CheckForPackagePermissions(string pack)
		{
			if (pack == "com.google.android.apps.messaging" || pack == Telephony.Sms.GetDefaultSmsPackage(this))
			{
				Log.Debug(TAG, "ReadSms : " + PermissionGranted(Manifest.Permission.ReadSms));
				Log.Debug(TAG, "ReceiveSms : " + PermissionGranted(Manifest.Permission.ReceiveSms));
				Log.Debug(TAG, "SendSms : " + PermissionGranted(Manifest.Permission.SendSms));
			}
			else if (pack == "com.android.phone")
			{
				Log.Debug(TAG, "ReadPhoneState : " + PermissionGranted(Manifest.Permission.ReadPhoneState));
				Log.Debug(TAG, "ProcessOutgoingCalls : " + PermissionGranted(Manifest.Permission.ProcessOutgoingCalls));
				Log.Debug(TAG, "ReadSms : " + PermissionGranted(Manifest.Permission.ReadSms));
				Log.Debug(TAG, "ReceiveSms : " + PermissionGranted(Manifest.Permission.ReceiveSms));
				Log.Debug(TAG, "SendSms : " + PermissionGranted(Manifest.Permission.SendSms));
			}
		}

		/// <summary>
		/// Finds the package name by matching the same switch instance in the parallel list.
		/// Returns null if the switch is not listed.
		/// </summary>
		private string SwitchToPack(SwitchCompat s)
		{
			for (var i = 0; i < ApplicationSwitches.Count; i++)
			{
				if (s == ApplicationSwitches[i])
				{
					return ApplicationPackageNames[i];
				}
			}

			return null;
		}

		private Boolean PermissionGranted(string manifestPermission)
		{
			var check = ContextCompat.CheckSelfPermission(this, manifestPermission);
			if (check == Permission.Granted)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A click on the row body toggles select-all by hand, whereas a click on the switch itself
		/// arrives already toggled.
		/// </summary>
		private void OnSelectAllRowClick(object sender, EventArgs e)
		{
			selectAllSwitch.Toggle();
			UpdateApplicationsAfterSelectAll();
			StorePreferences();
			ServicesUtil.UpdateBackgroundServices();
		}

		private void OnSelectAllClick(object sender, EventArgs e)
		{
			UpdateApplicationsAfterSelectAll();
			StorePreferences();
			ServicesUtil.UpdateBackgroundServices();
		}

		/// <summary>
		/// Reports the stored state only for packages that are both listed on screen and one of the
		/// three names mapped below. Other stored keys are skipped.
		/// </summary>
		private void WriteAnalytics()
		{
			var preferences = ApplicationContext.GetSharedPreferences("active_applications", FileCreationMode.Private);
			if (preferences == null) return;

			var packageNames = preferences.All;

			foreach (var keyValue in packageNames)
			{
				for (var i = 0; i < ApplicationPackageNames.Count; i++)
				{
					if (ApplicationPackageNames[i] == keyValue.Key)
					{
						string name = null;
						switch (keyValue.Key)
						{
							case "com.facebook.orca":
								name = AnalyticsUtil.SETTING_APPLICATION_FACEBOOK_MESSENGER;
								break;
							case "com.android.phone":
								name = AnalyticsUtil.SETTING_APPLICATION_PHONE;
								break;
							case "com.whatsapp":
								name = AnalyticsUtil.SETTING_APPLICATION_WHATSAPP;
								break;
						}

						if (name != null)
						{
							// The cast holds because StorePreferences writes only booleans to this
							// file.
							var value = ((bool) keyValue.Value).ToString().ToLower();
							AnalyticsUtil.SettingChangeEvent(name, value);
						}
					}
				}
			}

			// Reports the last switch as the SMS setting, only when the last row is the SMS app that
			// GetMatchingApplications adds last (Messages or the default SMS app).
			if (ApplicationSwitches.Count > 0 && (ApplicationPackageNames.Last() == "com.google.android.apps.messaging" || ApplicationPackageNames.Last() == Telephony.Sms.GetDefaultSmsPackage(this)))
			{
				var value = ApplicationSwitches.ElementAt(ApplicationSwitches.Count - 1).Checked.ToString().ToLower();
				AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_APPLICATION_SMS, value);
			}
		}
	}
}
