/*
 * Shows and stores the user's language, notification and auto-reply choices. OnCreate first loads
 * stored values from the "settings" preferences into fields. Each setup method then finds its
 * views, fills them from those fields and only afterwards subscribes the change handlers, so
 * showing the initial state writes nothing. Every handler commits its key at once; the language
 * handler also clears the "replies_stack" preferences, and the auto-reply toggle triggers a
 * background-service update. OnStop sends the current values to analytics each time the screen
 * stops.
 */
using System;
using System.Linq;
using System.Text;

using Android.OS;
using Android.Widget;
using BravaTra.Droid.Constants;
using System.Collections.Concurrent;
using Android.Content.PM;
using Android.Util;
using Android.Content;
using Android.App;
using Java.Lang;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.Content;
using Android.Graphics.Drawables;
using Java.Util;

using BravaTra.Droid.Utils;
using Android.Provider;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using static Android.Views.View;

using Android.Support.Design.Widget;

namespace BravaTra.Droid.Activities
{
    /// <summary>
    /// With ConfigChanges.Locale, a locale change is delivered to the running activity instead of
    /// recreating it.
    /// </summary>
    [Activity(   Label = "@string/section_settings",
                 Theme = "@style/Theme.App.Other",
                 ConfigurationChanges = ConfigChanges.Locale,
                 ScreenOrientation = ScreenOrientation.Portrait)]
    public class Settings : AbstractBackNavigation
    {
        private bool              debugAudio = false;

        /// <summary>
        /// These defaults apply only when a key has never been stored, because RestoreSettings
        /// passes each field's current value as the fallback.
        /// </summary>
        private bool              muteAudio = true;
        private bool              showStatus = true;
        private bool              playSounds = true;
        private bool              autoreply = true;

        /// <summary>
        /// Assigned by the setup methods and all dereferenced by UpdateUILanguage.
        /// </summary>
        private RadioGroup        radioGroup;
        private RadioButton       radioButtonFr;
        private RadioButton       radioButtonNl;
        private CheckBox          muteAudioCheckbox;
        private CheckBox          showStatusCheckbox;
        private CheckBox          playSoundsCheckbox;
        private CheckBox          autoreplyCheckBox;

        private TextView          languageHeader;
        private TextView          notificationsHeader;
        private TextView          repliesHeader;

        public Settings()
        {

        }

        /// <summary>
        /// RestoreSettings must run before the setup methods, because they copy the fields into the
        /// checkboxes. RestoreLanguage comes last, after every view has been found.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set our view from the layout resource
            SetContentView(Resource.Layout.settings);

            base.OnCreate(savedInstanceState);

            // Restore settings
            RestoreSettings();

            // Notifications 
            SetupNotificationsUI();

            // Auto Reply
            SetupAutoreplyUI();

            // Language
            SetupLanguageUI();

            // Debug audio
            SetupDebugAudioUI();

            // translate from template
            RestoreLanguage();

            // set screen open google analytics
            AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_SETTINGS);

            
        }

        protected override void OnStop()
        {
            // Analytics is reported before base.OnStop, on every stop and whether or not anything
            // changed.
            WriteAnalytics();
            base.OnStop();
        }

        /// <summary>
        /// Reloads every label through GetText so it follows the current resource locale. It uses
        /// views from all three setup methods, so calling it before they run throws a
        /// NullReferenceException.
        /// </summary>
        protected override void UpdateUILanguage()
        {
            // 0.0 header
            toolbar.Title                          = GetText(Resource.String.settings_header);

            // 1.1 language radio buttons
            languageHeader.Text                    = GetText(Resource.String.settings_language);
            radioButtonFr.Text                     = GetText(Resource.String.message_language_radio_button_fr);
            radioButtonNl.Text                     = GetText(Resource.String.message_language_radio_button_nl);

            // 1.2 Notifications checkbox
            notificationsHeader.Text               = GetText(Resource.String.settings_notifications);
            muteAudioCheckbox.Text                 = GetText(Resource.String.notifications_checkbox_mute_audio);
            showStatusCheckbox.Text                = GetText(Resource.String.notifications_checkbox_show_status);
            playSoundsCheckbox.Text                = GetText(Resource.String.notifications_checkbox_play_sounds);

            // 1.3 Reply checkbox
            repliesHeader.Text                     = GetText(Resource.String.settings_replies);
            autoreplyCheckBox.Text                 = GetText(Resource.String.auto_replies_checkbox);
        }

        private void SetupLanguageUI()
        {
            languageHeader       = FindViewById<TextView>(Resource.Id.settings_language);
            radioGroup           = FindViewById<RadioGroup>(Resource.Id.groupLanguage);
            radioButtonFr        = radioGroup.FindViewById<RadioButton>(Resource.Id.radioLanguageFr);
            radioButtonNl        = radioGroup.FindViewById<RadioButton>(Resource.Id.radioLanguageNl);

            // When no language is known, the choice is made from the device's default locale tag,
            // lowercased. For example "nl-BE" becomes "nl-be", which checks Dutch and calls
            // UpdateLocale("nl-NL"). "en-US" leaves nothing checked. OnLanguageChange is not
            // subscribed yet, so this choice is not written to "settings".
            if (selectedLanguage == null)
            {
                switch (Locale.Default.ToLanguageTag().ToLower())
                {
                    case "nl-nl":
                    case "nl-be":
                        radioGroup.Check(Resource.Id.radioLanguageNl);
                        UpdateLocale("nl-NL");
                        break;
                    case "fr-nl":
                    case "fr-fr":
                    case "fr-be":
                        radioGroup.Check(Resource.Id.radioLanguageFr);
                        UpdateLocale("fr-FR");
                        break;
                    default:
                        radioGroup.ClearCheck();
                        break;
                }
            }
            else
            {
                // The comparison is case-sensitive, matching the exact strings OnLanguageChange
                // stores. Any other value leaves both buttons unchecked.
                switch (selectedLanguage)
                {
                    case "fr-NL":
                    case "fr-FR":
                    case "fr-BE":
                        radioGroup.Check(Resource.Id.radioLanguageFr);
                        break;
                    case "nl-NL":
                    case "nl-BE":
                        radioGroup.Check(Resource.Id.radioLanguageNl);
                        break;
                    default:
                        radioGroup.ClearCheck();
                        break;
                }
            }

            // Subscribed last so the Check and ClearCheck calls above do not fire it.
            radioGroup.CheckedChange += OnLanguageChange;
        }

        private void SetupNotificationsUI()
        {
            notificationsHeader  = FindViewById<TextView>(Resource.Id.settings_notifications);
            muteAudioCheckbox    = FindViewById<CheckBox>(Resource.Id.muteAudio);
            showStatusCheckbox   = FindViewById<CheckBox>(Resource.Id.showStatus);
            playSoundsCheckbox   = FindViewById<CheckBox>(Resource.Id.playSounds);

            // The boxes are set before the handler is attached, so the initial values cause no
            // preference writes. One handler serves all three boxes.
            muteAudioCheckbox.Checked   = muteAudio;
            showStatusCheckbox.Checked  = showStatus;
            playSoundsCheckbox.Checked  = playSounds;

            muteAudioCheckbox.CheckedChange += OnCheckBoxChange;
            showStatusCheckbox.CheckedChange += OnCheckBoxChange;
            playSoundsCheckbox.CheckedChange += OnCheckBoxChange;
        }

        private void SetupAutoreplyUI()
        {
            repliesHeader        = FindViewById<TextView>(Resource.Id.settings_replies);
            autoreplyCheckBox    = FindViewById<CheckBox>(Resource.Id.autoRepliesCheckbox1);

            // Also set before subscribing, and it shares OnCheckBoxChange with the notification
            // boxes.
            autoreplyCheckBox.Checked = autoreply;

            autoreplyCheckBox.CheckedChange += OnCheckBoxChange;
        }

        private void SetupDebugAudioUI()
        {
        }

        /// <summary>
        /// The region comes from "device_language" in "global". On a "nl-BE" or "fr-BE" device the
        /// choice becomes "nl-BE" or "fr-BE"; otherwise, including when the key is missing, it
        /// becomes "nl-NL" or "fr-FR". A CheckedId matching neither button leaves selectedLanguage
        /// unchanged, yet it is still saved and the replies are still cleared.
        /// </summary>
        private void OnLanguageChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            var prefs        = global::Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            string fullLang  = prefs.GetString("device_language", null);

            if(fullLang == "nl-BE" || fullLang == "fr-BE")
            {
                switch (e.CheckedId)
                {
                    case Resource.Id.radioLanguageFr:
                        selectedLanguage = "fr-BE";
                        break;
                    case Resource.Id.radioLanguageNl:
                        selectedLanguage = "nl-BE";
                        break;
                }
            }
            else
            {
                switch (e.CheckedId)
                {
                    case Resource.Id.radioLanguageFr:
                        selectedLanguage = "fr-FR";
                        break;
                    case Resource.Id.radioLanguageNl:
                        selectedLanguage = "nl-NL";
                        break;
                }
            }

            // save new preference
            UpdateLocale(selectedLanguage);

            // Commit writes synchronously, so the new language is stored before the replies are
            // refreshed.
            ISharedPreferences settingsPrefs = ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
            ISharedPreferencesEditor editor = settingsPrefs.Edit();
            editor.PutString("language", selectedLanguage);
            editor.Commit();

            // cleanup shared preferences to avoid chat conversation duplicates
            RepliesUtil.RefreshReplies();
            // RefreshReplies runs first. Then Clear and Commit remove every key in the
            // "replies_stack" file.
            ISharedPreferences repliesPrefs = ApplicationContext.GetSharedPreferences("replies_stack", FileCreationMode.Private);
            ISharedPreferencesEditor repliesEditor = repliesPrefs.Edit();
            repliesEditor.Clear();
            repliesEditor.Commit();
        }

        /// <summary>
        /// One handler for all four boxes, dispatched on the sender's view id. Only the matching
        /// field and key change. Commit runs even if no case matched, which then writes an empty
        /// edit.
        /// </summary>
        private void OnCheckBoxChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ISharedPreferences prefs = ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();

            bool isAutoReply = false;

            switch (((CheckBox)sender).Id)
            {
                case Resource.Id.muteAudio:
                    muteAudio = e.IsChecked;
                    editor.PutBoolean("mute_audio", muteAudio);
                    break;
                case Resource.Id.showStatus:
                    showStatus = e.IsChecked;
                    editor.PutBoolean("show_status", showStatus);
                    break;
                case Resource.Id.playSounds:
                    playSounds = e.IsChecked;
                    editor.PutBoolean("play_sounds", playSounds);
                    break;
                case Resource.Id.autoRepliesCheckbox1:
                    autoreply = e.IsChecked;
                    editor.PutBoolean("autoreply", autoreply);

                    isAutoReply = true;
                    break;
            }
            editor.Commit();

            // Only the auto-reply box triggers this, and only after the commit, so the new value
            // is already stored when the services are updated.
            if (isAutoReply)
            {
                ServicesUtil.UpdateBackgroundServices();
            }
        }

        private void WriteAnalytics()
        {
            // selectedLanguage may be null here. bool.ToString gives "True" or "False", which is
            // lowercased to "true" or "false".
            AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_LANGUAGE       , selectedLanguage);
            AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_NOTIFICATION_AUDIO_MUTE, muteAudio.ToString().ToLower());
            AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_NOTIFICATION_STATUS    , showStatus.ToString().ToLower());
            AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_NOTIFICATION_AUDIO     , playSounds.ToString().ToLower());
            AnalyticsUtil.SettingChangeEvent(AnalyticsUtil.SETTING_AUTOREPLY              , autoreply.ToString().ToLower());
        }

        /// <summary>
        /// Every lookup uses the field's current value as its default, so keys that were never
        /// stored keep the initial values, and the language keeps the inherited selectedLanguage.
        /// </summary>
        private void RestoreSettings()
        {
            // Shared pref
            ISharedPreferences prefs  = this.ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
            selectedLanguage          = prefs.GetString("language", selectedLanguage);

            // Notification
            muteAudio                 = prefs.GetBoolean("mute_audio", muteAudio);
            showStatus                = prefs.GetBoolean("show_status", showStatus);
            playSounds                = prefs.GetBoolean("play_sounds", playSounds);
            autoreply                 = prefs.GetBoolean("autoreply", autoreply);

            debugAudio                = prefs.GetBoolean("debug_audio_on", debugAudio);
        }
    }
}
