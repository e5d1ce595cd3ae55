/*
 * Shows the privacy screen with a do-not-track checkbox and the privacy policy rendered from HTML.
 * The flag starts at Default.DO_NOT_TRACK and is overwritten from the privacy preferences before
 * SetupUI binds the checkbox. Each checkbox click stores the flag and stops or restarts analytics.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Text;
using Android.Content;
using Android.Net;
using Android.Support.V7.Widget;
using BravaTra.Droid.Constants;
using BravaTra.Droid.Utils;
using Java.Lang;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/section_privacy", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other")]
	public class Privacy : AbstractBackNavigation
	{
		private CheckBox doNotTrackCheckBox;
		private bool doNotTrack = Default.DO_NOT_TRACK;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			SetContentView(Resource.Layout.Privacy);
			base.OnCreate(savedInstanceState);

			// Must run before SetupUI, which copies the restored flag onto the checkbox.
			RestorePreferences();
			SetupUI();
			RestoreLanguage();

			var textViewPrivacyPolicy = FindViewById<TextView>(Resource.Id.privacy_policy);
			var text = textViewPrivacyPolicy.Text;

			ISpanned generatedText;
			// API 24 and later use the overload that takes flags, with legacy mode. Older versions
			// use the single-argument form.
			if ((int) Build.VERSION.SdkInt >= 24)
			{
				generatedText = Html.FromHtml(text, FromHtmlOptions.ModeLegacy, null, null);
			}
			else
			{
				generatedText = Html.FromHtml(text);
			}
			textViewPrivacyPolicy.TextFormatted = generatedText;

			AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_PRIVACY);
		}

		private void SetupUI()
		{
			// Check boxes
			doNotTrackCheckBox = FindViewById<CheckBox>(Resource.Id.checkbox_dnt);
			doNotTrackCheckBox.Checked = doNotTrack;
			doNotTrackCheckBox.Click += OnCheckboxChange; 
		}

		private void OnCheckboxChange(object sender, System.EventArgs e)
		{
			var id = ((CheckBox) sender).Id;
			switch (id)
			{
				case Resource.Id.checkbox_dnt:
					// When tracking is turned off, analytics stops before the flag is saved. When
					// it is turned back on, analytics restarts only after the false value is
					// committed.
					doNotTrack = doNotTrackCheckBox.Checked;
					if (doNotTrack)
					{
						AnalyticsUtil.Stop();
					}

					StorePreferences();

					if (!doNotTrack)
					{
						AnalyticsUtil.Start();
					}

					break;
			}
		}

		private void StorePreferences()
		{
			var preferences = ApplicationContext.GetSharedPreferences(PreferenceKey.SHARED_PRIVACY, FileCreationMode.Private);
			var editor = preferences.Edit();

			editor.PutBoolean("do_not_track", doNotTrack);

			editor.Commit();
		}

		private void RestorePreferences()
		{
			var preferences = ApplicationContext.GetSharedPreferences(PreferenceKey.SHARED_PRIVACY, FileCreationMode.Private);

			// The current field value is the fallback, so a missing key keeps
			// Default.DO_NOT_TRACK.
			doNotTrack = preferences.GetBoolean("do_not_track", doNotTrack);
		}
	}
}
