/*
 * Lets the user choose a reply category ("generic", "fun" or "own") and saves it, with the own
 * reply text, as reply_type and own_reply in the "settings" preferences. OnCreate restores the
 * settings first and then binds the views. Each Setup method returns early once its field is set,
 * so its event handlers are attached only once. The own-reply radio button, the input and the
 * preview button are hidden in OnCreate, OnResume and OnRestart, and again at the end of
 * ShowOwnReply and HideOwnReply. A choice change saves the settings, clears the "replies_stack"
 * preferences and calls RepliesUtil.RefreshReplies. OnStop reports the chosen category to
 * analytics.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Content.Res;
using BravaTra.Droid.Utils;
using Android.Graphics;
using Android.Media;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/section_replies", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class Replies : AbstractBackNavigation
	{
		private static readonly string TAG = typeof(Replies).FullName;

		private RadioGroup radioGroup;
		private TextInputLayout ownReplyInputLayout;
		private TextInputEditText ownReplyInput;
		private Button viewReplyButton;
		/// <summary>
		/// Empty means nothing is stored yet, and SetupRadioUI then checks generic. It becomes null
		/// when a stored value is not recognised.
		/// </summary>
		private string selectedReply = string.Empty;
		private string ownReply = string.Empty;

		public Replies() { }

		/// <summary>
		/// Needs viewReplyButton and ownReplyInputLayout to be bound first, which is why OnCreate
		/// calls it only after the Setup methods.
		/// </summary>
		private void HideOwnReplyOption()
		{
			var radioButton = FindViewById<RadioButton>(Resource.Id.reply_own);
			radioButton.Visibility = ViewStates.Gone;
			ownReplyInputLayout.Visibility = ViewStates.Gone;
			viewReplyButton.Visibility = ViewStates.Gone;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Log.Debug(TAG, "OnCreate");
			SetContentView(Resource.Layout.Replies);
			base.OnCreate(savedInstanceState);

			// Must come before SetupRadioUI, which reads selectedReply. The preview and own-reply
			// views are bound before the radio group because its cases call ShowOwnReply or
			// HideOwnReply, which use those fields.
			RestoreSettings();
			SetupPreviewUI();
			SetupOwnReplyUI();
			SetupRadioUI();
			RestoreLanguage();

			HideOwnReplyOption();

			AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_REPLIES);
		}

		protected override void OnResume()
		{
			Log.Debug(TAG, "OnResume");
			HideOwnReplyOption();
			base.OnResume();
		}

		protected override void OnRestart()
		{
			Log.Debug(TAG, "OnRestart");
			HideOwnReplyOption();
			base.OnRestart();
		}

		protected override void OnStop()
		{
			Log.Debug(TAG, "OnStop");
			WriteAnalytics();
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			Log.Debug(TAG, "OnDestroy");
			base.OnDestroy();
		}

		//
		// UI
		//

		private void SetupPreviewUI()
		{
			if (viewReplyButton != null) return;

			viewReplyButton = FindViewById<Button>(Resource.Id.play_reply);
			viewReplyButton.Click += OnViewReplyClick;
		}

		private void SetupOwnReplyUI()
		{
			if (ownReplyInputLayout != null) return;

			ownReplyInputLayout = FindViewById<TextInputLayout>(Resource.Id.ownReplyInputLayout);
			ownReplyInput = FindViewById<TextInputEditText>(Resource.Id.ownReplyInput);
			ownReplyInput.TextChanged += OnOwnReplyChanged;
		}

		private void SetupRadioUI()
		{
			if (radioGroup != null) return;

			radioGroup = FindViewById<RadioGroup>(Resource.Id.replyRadioGroup);
			// For example, a stored "fun" checks reply_fun and hides the own-reply input. These
			// Check calls happen before CheckedChange is subscribed, so restoring the choice does
			// not clear the reply stack.
			if (selectedReply == string.Empty)
			{
				radioGroup.Check(Resource.Id.reply_generic);
			}
			else
			{
				switch (selectedReply)
				{
					case "generic":
						radioGroup.Check(Resource.Id.reply_generic);
						HideOwnReply();
						break;
					case "fun":
						radioGroup.Check(Resource.Id.reply_fun);
						HideOwnReply();
						break;
					case "own":
						radioGroup.Check(Resource.Id.reply_own);
						ShowOwnReply();
						break;
					default:
						radioGroup.Check(Resource.Id.reply_generic);
						Log.Debug(TAG, "selectedReply : " + selectedReply + " is not a match, defaulting to generic");
						// While null, WriteAnalytics reports nothing, until the user picks a
						// choice.
						selectedReply = null;
						break;
				}
			}
			radioGroup.CheckedChange += OnReplyChoiceChange;
		}

		private void ShowOwnReply()
		{
			ownReplyInput.Text = ownReply;
			ownReplyInputLayout.Visibility = ViewStates.Visible;
			viewReplyButton.Visibility = ViewStates.Gone;
			HideOwnReplyOption();
		}

		private void HideOwnReply()
		{
			ownReplyInputLayout.Visibility = ViewStates.Gone;
			viewReplyButton.Visibility = ViewStates.Visible;
			HideOwnReplyOption();
		}

		private void OnViewReplyClick(object sender, System.EventArgs e)
		{
			Log.Debug(TAG, "OnViewReplyClick");
		}

		//
		// Events
		//

		private void OnOwnReplyChanged(object sender, TextChangedEventArgs e)
		{
			// Saves on every text change, and each save writes both keys.
			ownReply = ownReplyInput.Text;
			StoreSettings();
		}

		private void OnReplyChoiceChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			// An unknown id leaves selectedReply unchanged, but the settings are still saved and
			// the stack is still cleared.
			switch (e.CheckedId)
			{
				case Resource.Id.reply_generic:
					selectedReply = "generic";
					HideOwnReply();
					break;
				case Resource.Id.reply_fun:
					selectedReply = "fun";
					HideOwnReply();
					break;
				case Resource.Id.reply_own:
					selectedReply = "own";
					ShowOwnReply();
					break;
			}
			StoreSettings();

			// Clears the whole "replies_stack" file after the new choice is committed, then asks
			// RepliesUtil to refresh.
			var preferences = ApplicationContext.GetSharedPreferences("replies_stack", FileCreationMode.Private);
			var editor = preferences.Edit();
			editor.Clear();
			editor.Commit();

			RepliesUtil.RefreshReplies();
		}

		//
		// Preferences
		//

		private void StoreSettings()
		{
			var preferences = Android.App.Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			var editor = preferences.Edit();
			editor.PutString("reply_type", selectedReply);
			editor.PutString("own_reply", ownReply);
			editor.Commit();
		}

		private void RestoreSettings()
		{
			var preferences = Android.App.Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			// The current field values are the fallbacks, so missing keys keep the empty-string
			// defaults.
			selectedReply = preferences.GetString("reply_type", selectedReply);
			ownReply = preferences.GetString("own_reply", ownReply);
			Log.Debug(TAG, "RestoreSettings, selectedReply : " + selectedReply);
		}

		private void WriteAnalytics()
		{
			if (selectedReply != null)
			{
				AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_REPLY_CATEGORY, selectedReply);
			}
		}
	}
}
