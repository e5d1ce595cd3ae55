/*
 * Drives the app's home screen: on creation it records the device language, seeds default
 * preferences on first run, binds the views, restores the saved autoreply and error flags and then
 * re-checks the real permission and speed-service state. State lives in two private preference
 * files, "global" and "settings". The activity writes to them through its property setters and
 * also listens to them, so changes made elsewhere flow back into the UI. The autoreply and error
 * properties are the hub: their setters update the views, save their value to the global file, and
 * some of them trigger further setters or a background service update. SetupUI must bind the views
 * before any of these setters run, because the setters dereference the view fields directly.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Support.Percent;

using Com.Airbnb.Lottie;

namespace BravaTra.Droid.Activities
{
    [Activity
        (
            Name = "com.quavilor.galdebex.Home",
            Label = "@string/app_name",
            Icon = "@drawable/ic_launcher",
            Theme = "@style/Theme.App.Main",
            ScreenOrientation = ScreenOrientation.Portrait,
            MainLauncher = true
        )
    ]
    public class Home : AppCompatActivity, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        #region overrides
        /// <summary>
        /// The order of calls matters. The language tag must be stored before CheckFirstLaunch
        /// reads it. SetupUI must bind views before RestoreGlobals and UpdateUI run setters that
        /// touch them. The preference listeners are registered only after the restored values have
        /// been written back, so those writes do not call back into this activity during startup.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Log.Debug(TAG, "OnCreate -- Build 0.2");

            // Set device language
            var config = BaseContext.Resources.Configuration;
            // ToLanguageTag yields a BCP 47 tag such as "nl-BE", which is the exact form
            // CheckFirstLaunch compares against its switch cases.
            var lang = config.Locale.ToLanguageTag();
            ISharedPreferences globalSettings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            ISharedPreferencesEditor editor = globalSettings.Edit();
            editor.PutString("device_language", lang);
            // Commit returns only after the write, so the value is already stored when
            // CheckFirstLaunch reads the same file a few lines later.
            editor.Commit();

            CheckFirstLaunch();
            base.OnCreate(savedInstanceState);
            RestoreSettings();
            SetupUI();
            SetupDebugUI();
            // Runs after SetupUI because every property it assigns updates views. The error flags
            // it restores are then replaced by the live checks that HasErrors runs inside
            // UpdateUI.
            RestoreGlobals();
            UpdateUI();

            // Refresh preferences
            ISharedPreferences settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
            // This is null when no language was chosen, for example on a first launch whose device
            // tag matched none of CheckFirstLaunch's cases; UpdateLocale then leaves the locale as
            // it is.
            selectedLanguage = settings.GetString("language", null);
            UpdateLocale(selectedLanguage);
            Utils.RepliesUtil.RefreshReplies();
            // Both files are watched so that OnSharedPreferenceChanged sees the global pause and
            // off flags as well as the settings autoreply switch; OnDestroy removes both
            // registrations.
            globalSettings.RegisterOnSharedPreferenceChangeListener(this);
            settings.RegisterOnSharedPreferenceChangeListener(this);

            // Log event
            Utils.AnalyticsUtil.AppOpenEvent();

            // Check which speed service is connected
            var svc = new Utils.SpeedTrackUtil();
            // The handlers are attached before CheckService so that a result raised during that
            // call still reaches them.
            svc.OnSpeedServiceConnection += OnSpeedServiceConnection;
            svc.OnSpeedServiceConnectionFailed += OnSpeedServiceConnectionFailed;
            svc.CheckService();

            UpdateDebugInfo();
            UpdateLogoState();
            TurnLogoOn();
        }

        private void UpdateDebugInfo()
        {
        }

        /// <summary>
        /// Seeds defaults only once. The presence of "reply_type" in settings marks an earlier run,
        /// and because this method writes that key itself, later launches return at the check.
        /// Global flags are reset to false, settings get their default values, and the reply
        /// language is derived from the stored device tag.
        /// </summary>
        private void CheckFirstLaunch()
        {
            Log.Debug(TAG, "First launch");

            // Check for initial key in settings
            var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
            var global = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            if (settings.Contains("reply_type"))
                return;

            // Set all global defaults to false,
            var globalEditor = global.Edit();
            globalEditor.PutBoolean("speed_toggle", false);
            globalEditor.PutBoolean("user_autoreply_pause", false);
            globalEditor.PutBoolean("user_autoreply_off", false);
            globalEditor.PutBoolean("error_notification_access", false);
            globalEditor.PutBoolean("error_applications", false);
            globalEditor.PutBoolean("error_gps", false);
            globalEditor.Commit();

            // Set all default options
            var editor = settings.Edit();
            editor.PutBoolean("mute_audio", true);
            editor.PutBoolean("show_status", true);
            editor.PutBoolean("play_sounds", true);
            editor.PutBoolean("autoreply", true);
            editor.PutString("reply_type", "fun");
            editor.PutBoolean("do_not_track", false);

            // Also select language based on device
            var lang = global.GetString("device_language", null);
            Log.Debug(TAG, "device language : " + lang);
            // Only exact tags pick a language, and "fr-NL" is folded into "fr-FR". For example
            // "en-US" falls to the default case, so no "language" key is written; OnCreate later
            // reads null and keeps the device locale.
            switch (lang)
            {
                case "nl-NL":
                    editor.PutString("language", "nl-NL");
                    break;
                case "fr-NL":
                case "fr-FR":
                    editor.PutString("language", "fr-FR");
                    break;
                case "nl-BE":
                    editor.PutString("language", "nl-BE");
                    break;
                case "fr-BE":
                    editor.PutString("language", "fr-BE");
                    break;
                default:
                    break;
            }

            // Save on disk
            editor.Commit();
        }

        /// <summary>
        /// Records which speed service answered, but only when "speed_service_type" is not yet
        /// stored. Once the key exists it is not overwritten here, and the matching analytics event
        /// is sent only on that first write.
        /// </summary>
        private void OnSpeedServiceConnection(object sender, EventArgs e)
        {
            Log.Debug(TAG, "OnSpeedServiceConnection " + ((Utils.SpeedTrackUtil)sender).ServiceType);
            var globalSettings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);

            if (!globalSettings.Contains("speed_service_type"))
            {
                var globalEditor = globalSettings.Edit();
                globalEditor.PutString("speed_service_type", ((Utils.SpeedTrackUtil)sender).ServiceType);
                globalEditor.Commit();

                // Log event
                switch (((Utils.SpeedTrackUtil)sender).ServiceType)
                {
                    case "activity_recognition":
                        Utils.AnalyticsUtil.TrackSpeedViaSensorEvent();
                        break;
                    case "gps":
                        Utils.AnalyticsUtil.TrackSpeedViaGpsEvent();
                        break;
                    default:
                        break;
                }
            }

            // Assigning the property to itself reruns its setter so the GPS row follows the stored
            // service type. With "activity_recognition" this forces the flag to false, hides the
            // row and saves false; with "gps" it makes the row visible.
            ErrorGPS = ErrorGPS;
        }

        private void OnSpeedServiceConnectionFailed(object sender, EventArgs e)
        {
            Log.Warn(TAG, "Could not connect to Activity or GPS service");
        }

        /// <summary>
        /// Runs whenever the screen returns to the front, including when the user comes back from
        /// the system settings screens opened by the error dialogs. UpdateUI therefore re-checks
        /// permissions and switches between the error and normal layouts.
        /// </summary>
        protected override void OnResume()
        {
            Log.Debug(TAG, "OnResume()");
            RestoreSettings();
            UpdateDebugInfo();
            base.OnResume();

            // Update status
            UpdateUI();
            UpdateLogoState();
            TurnLogoOn();
        }

        private void TurnLogoOn()
        {
        }

        /// <summary>
        /// In the activity lifecycle OnResume follows OnRestart, so the UI refresh done here is
        /// repeated there.
        /// </summary>
        protected override void OnRestart()
        {
            Log.Debug(TAG, "OnRestart()");
            base.OnRestart();

            // Settings
            RestoreSettings();
            UpdateUI();

            UpdateDebugInfo();
        }

        protected override void OnStop()
        {
            Log.Debug(TAG, "OnStop()");
            base.OnStop();
        }

        /// <summary>
        /// Removes the two listeners registered in OnCreate so that preference changes no longer
        /// reach this instance once it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            Log.Debug(TAG, "OnDestroy()");
            Utils.AnalyticsUtil.AppCloseEvent();

            // Unregister preferences
            var global = Application.Context.GetSharedPreferences("global", FileCreationMode.Private); 
            var settings = ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
            global.UnregisterOnSharedPreferenceChangeListener(this);
            settings.UnregisterOnSharedPreferenceChangeListener(this);

            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            Log.Debug(TAG, "OnSaveInstanceState()");
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// A null bundle skips the base call entirely, so in that case nothing is restored to the
        /// view hierarchy.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            Log.Debug(TAG, "OnRestoreInstanceState()");

            if (savedInstanceState == null)
                return;

            base.OnRestoreInstanceState(savedInstanceState);
        }
        #endregion

        /// <summary>
        /// Moves the whole task to the background instead of finishing. Pressing back therefore
        /// keeps this activity alive, and neither OnDestroy nor its close event is reached.
        /// </summary>
        public override void OnBackPressed() {
            Log.Debug(TAG, "OnBackPressed()");
            MoveTaskToBack(true);
        }

        /// <summary>
        /// Binds views in three stages, each guarded by a null check on a field that stage sets. A
        /// repeated call returns before re-inflating the layout or attaching event handlers a
        /// second time. Every later method and property setter assumes these fields are set.
        /// </summary>
        private void SetupUI()
        {
            Log.Debug(TAG, "SetupUI 1");
            if (layoutStateNormal != null)
                return;

            SetContentView(Resource.Layout.home);

            layoutStateNormal = FindViewById<PercentRelativeLayout>(Resource.Id.layout_state_normal);
            animatedLogo = FindViewById<LottieAnimationView>(Resource.Id.animated_logo);
            backgroundStill = FindViewById<ImageView>(Resource.Id.background_still);

            pauseAutoreplyButton = FindViewById<CheckableImageButton>(Resource.Id.away_pause_button);
            stopAutoreplyButton = FindViewById<CheckableImageButton>(Resource.Id.away_off_button);
            pauseAutoreplyButton.Click += OnButtonClick;
            stopAutoreplyButton.Click += OnButtonClick;

            // The original layout parameters are kept so that UpdateUI and the autoreply setters
            // can reassign them; assigning LayoutParameters makes the view request a fresh layout.
            pauseAutoreplyButtonLayoutParams = pauseAutoreplyButton.LayoutParameters;
            stopAutoreplyButtonLayoutParams = stopAutoreplyButton.LayoutParameters;

            var backgroundLayout = FindViewById<FrameLayout>(Resource.Id.background_layout);
            backgroundHomeOff = backgroundLayout.FindViewById<ImageView>(Resource.Id.background_off);
            backgroundHomeError = backgroundLayout.FindViewById<ImageView>(Resource.Id.background_error);

            // Both overlay backgrounds start fully transparent; UpdateUI and the autoreply setters
            // raise their alpha to show the off or error look.
            backgroundHomeOff.Alpha = 0f;
            backgroundHomeError.Alpha = 0f;

            if (layoutStateError != null)
                return;

            layoutStateError = FindViewById<PercentRelativeLayout>(Resource.Id.layout_state_error);

            errorBody = FindViewById<TextView>(Resource.Id.error_body);

            // Error notifications
            errorNotificationLayout = FindViewById<FrameLayout>(Resource.Id.error_notification_layout);
            // The three error rows reuse the child ids state_image and info_label. Each lookup is
            // therefore made on its own row layout, because searching from the activity would
            // return the same first match for all three rows.
            errorNotificationStateImage = errorNotificationLayout.FindViewById<ImageView>(Resource.Id.state_image);
            errorNotificationLabel = errorNotificationLayout.FindViewById<TextView>(Resource.Id.info_label);
            errorNotificationInfoButton = errorNotificationLayout.FindViewById<ImageButton>(Resource.Id.error_notification_info_button);
            errorNotificationInfoButton.Click += OnInfoButtonClick;

            // Error applications
            errorApplicationAccessLayout = FindViewById<FrameLayout>(Resource.Id.error_application_access_layout);
            errorApplicationAccessStateImage = errorApplicationAccessLayout.FindViewById<ImageView>(Resource.Id.state_image);
            errorApplicationAccessLabel = errorApplicationAccessLayout.FindViewById<TextView>(Resource.Id.info_label);
            errorApplicationAccessInfoButton = errorApplicationAccessLayout.FindViewById<ImageButton>(Resource.Id.error_applications_info_button);
            errorApplicationAccessInfoButton.Click += OnInfoButtonClick;

            // Error GPS
            errorGpsLayout = FindViewById<FrameLayout>(Resource.Id.error_gps_layout);
            errorGpsStateImage = errorGpsLayout.FindViewById<ImageView>(Resource.Id.state_image);
            errorGpsInfoLabel = errorGpsLayout.FindViewById<TextView>(Resource.Id.info_label);
            errorGpsInfoButton = errorGpsLayout.FindViewById<ImageButton>(Resource.Id.error_gps_info_button);
            errorGpsInfoButton.Click += OnInfoButtonClick;

            if (drawer != null)
            {
                return;
            }

            drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            // The toolbar's home button shows a menu icon, and OnOptionsItemSelected turns presses
            // on it into opening the drawer.
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_white_24dp);
            SupportActionBar.SetTitle(0);

            navView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navView.NavigationItemSelected += OnNavigationItemSelected;
        }

        /// <summary>
        /// Looks up the debug panel once and hides it; the null check keeps it from being searched
        /// again on later calls.
        /// </summary>
        private void SetupDebugUI()
        {
            if (debugStateLayout != null)
            {
                return;
            }

            debugStateLayout = FindViewById<PercentRelativeLayout>(Resource.Id.debug_stats_percent_layout);
            debugStateLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Chooses between the error and normal layouts from a fresh HasErrors call, which also
        /// updates each error row through the property setters. The error background appears at
        /// once, while the off background fades over 500 ms according to AutoreplyTurnedOff. A
        /// screen-open analytics event is logged on every call, so each resume or restart counts as
        /// a screen view.
        /// </summary>
        private void UpdateUI()
        {
            Log.Debug(TAG, "UpdateUI");
            UpdateUILanguage();

            if (HasErrors())
            {
                Utils.AnalyticsUtil.ScreenOpenEvent(Utils.AnalyticsUtil.SCREEN_HOME_ERROR);
                layoutStateNormal.Visibility = ViewStates.Gone;
                backgroundStill.Visibility = ViewStates.Gone;
                layoutStateError.Visibility = ViewStates.Visible;
                backgroundHomeError.Alpha = 1f;
            }
            else
            {
                Utils.AnalyticsUtil.ScreenOpenEvent(Utils.AnalyticsUtil.SCREEN_HOME);
                layoutStateNormal.Visibility = ViewStates.Visible;
                backgroundStill.Visibility = ViewStates.Visible;
                layoutStateError.Visibility = ViewStates.Gone;
                if (AutoreplyTurnedOff) {
                    // View.Animate returns the same animator for a given view, so the duration set
                    // by the first call applies to the alpha change started by the second.
                    backgroundHomeOff.Animate().SetDuration(500);
                    backgroundHomeOff.Animate().Alpha(1f);
                }
                else
                {
                    backgroundHomeOff.Animate().SetDuration(500);
                    backgroundHomeOff.Animate().Alpha(0f);
                }
                backgroundHomeError.Alpha = 0f;
            }

            // Reassigning the saved parameters makes both buttons lay out again after the
            // visibility changes above.
            pauseAutoreplyButton.LayoutParameters = pauseAutoreplyButtonLayoutParams;
            stopAutoreplyButton.LayoutParameters = stopAutoreplyButtonLayoutParams;
        }

        /// <summary>
        /// Re-reads every translated string from resources so the labels follow the locale set by
        /// LocaleUtil. The navigation menu is cleared and inflated again because its item titles
        /// are loaded only at inflation. This needs SetupUI to have bound errorBody, the labels and
        /// navView.
        /// </summary>
        private void UpdateUILanguage()
        {
            Log.Debug(TAG, "UpdateUILanguage : " + selectedLanguage);

            errorBody.Text = GetText(Resource.String.error_text);
            errorNotificationLabel.Text = GetText(Resource.String.error_access_notification);
            errorApplicationAccessLabel.Text = GetText(Resource.String.error_access_application);
            errorGpsInfoLabel.Text = GetText(Resource.String.error_access_gps);
            navView.Menu.Clear();
            navView.InflateMenu(Resource.Menu.nav_menu_drawer);
        }

        /// <summary>
        /// Sets the locale through LocaleUtil. A null value leaves the locale unchanged.
        /// </summary>
        private void UpdateLocale(string lang)
        {
            if (lang == null)
                return;

            Utils.LocaleUtil.SetLocale(BaseContext, lang);

            // Labels already on screen keep their old text until they are set again, so they are
            // refreshed right after the locale change.
            UpdateUILanguage();
        }

        /// <summary>
        /// Logo opacity follows a fixed priority: any error gives full opacity, otherwise a pause
        /// gives half opacity, otherwise full. For example, paused with the GPS provider off in gps
        /// mode yields 1, while paused with no errors yields 0.5. HasErrors here also reruns all
        /// three checks and their setters, and the null check allows calls before the logo is
        /// bound.
        /// </summary>
        private void UpdateLogoState()
        {
            if (animatedLogo == null)
                return;

            if (HasErrors())
            {
                animatedLogo.Animate().SetDuration(500);
                animatedLogo.Animate().Alpha(1f);
            }
            else if (AutoreplyPaused)
            {
                animatedLogo.Animate().SetDuration(500);
                animatedLogo.Animate().Alpha(0.5f);
            }
            else
            {
                animatedLogo.Animate().SetDuration(500);
                animatedLogo.Animate().Alpha(1f);
            }
        }

        /// <summary>
        /// Opens the system notification access screen, where the user can grant this app listener
        /// access, and logs the allow event after starting it. This is both the dialog's accept
        /// action and the tap action of the notification error row.
        /// </summary>
        private void ShowNotificationsSettings()
        {
            var intent = new Intent("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS");
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_NOTIFICATION_ALLOW);
        }

        private void DenyNotificationsSettings()
        {
            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_NOTIFICATION_DENY);
        }

        private void ShowApplicationsSettings()
        {
            StartActivity(typeof(Applications));

            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_APPLICATIONS_ALLOW);
        }

        private void DenyApplicationsSettings()
        {
            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_APPLICATIONS_DENY);
        }

        /// <summary>
        /// Opens the system location source settings so the user can enable the GPS provider that
        /// ErrorCheckGPSStatus tests.
        /// </summary>
        private void ShowGpsSettings()
        {
            var intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_GPS_ALLOW);
        }

        private void DenyGpsSettings()
        {
            Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_GPS_DENY);
        }

        /// <summary>
        /// Either action may be null, in which case its button only closes the dialog. Show is
        /// posted through RunOnUiThread, so the dialog is displayed on the UI thread whichever
        /// thread calls this.
        /// </summary>
        private void ShowAlertDialog(string title, string body, string positiveLabel, Action positiveAction, string negativeLabel, Action negativeAction)
        {
            var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetPositiveButton(positiveLabel, (sender, e) => { if (positiveAction != null) positiveAction.Invoke(); });
            alert.SetNegativeButton(negativeLabel, (sender, e) => { if (negativeAction != null) negativeAction.Invoke(); });

            RunOnUiThread(() => { alert.Show(); });
        }

        /// <summary>
        /// Loads the throb animation resource afresh on each call and starts it on the view;
        /// RemoveThrobAnimation clears whatever animation the view holds.
        /// </summary>
        private void AddThrobAnimation(View view)
        {
            Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.aways_throb);
            view.StartAnimation(anim);
        }

        private void RemoveThrobAnimation(View view)
        {
            view.ClearAnimation();
        }

        /// <summary>
        /// Each button toggles its property, and the setters do all the view, preference and
        /// service work. While autoreply is off, AutoreplyTurnedOff's setter disables the pause
        /// button, so that button delivers no clicks.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            switch (((CheckableImageButton)sender).Id)
            {
                case Resource.Id.away_pause_button:
                    AutoreplyPaused = !AutoreplyPaused;
                    return;
                case Resource.Id.away_off_button:
                    AutoreplyTurnedOff = !AutoreplyTurnedOff;
                    return;
            }
        }

        /// <summary>
        /// Row taps are wired only while the matching error flag is true, because the error setters
        /// attach and detach this handler.
        /// </summary>
        private void OnErrorClick(object sender, EventArgs e)
        {
            switch (((FrameLayout)sender).Id)
            {
                case Resource.Id.error_notification_layout:
                    ShowNotificationsSettings();
                    return;
                case Resource.Id.error_application_access_layout:
                    ShowApplicationsSettings();
                    return;
                case Resource.Id.error_gps_layout:
                    ShowGpsSettings();
                    return;
            }
        }

        /// <summary>
        /// Builds a dialog whose accept action opens the matching settings screen and whose decline
        /// action only logs. The event logged here records that the dialog was shown, separately
        /// from the later accept or deny event.
        /// </summary>
        private void OnInfoButtonClick(object sender, EventArgs e)
        {
            switch (((ImageButton)sender).Id)
            {
                // Notifications
                case Resource.Id.error_notification_info_button:
                    ShowAlertDialog(GetText(Resource.String.notification_access_title), GetText(Resource.String.notification_access_body),
                        GetText(Resource.String.accept_label), ShowNotificationsSettings,
                        GetText(Resource.String.decline_label), DenyNotificationsSettings);

                    Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_NOTIFICATION);

                    break;

                // Applications
                case Resource.Id.error_applications_info_button:
                    ShowAlertDialog(GetText(Resource.String.application_access_title), GetText(Resource.String.application_access_body),
                        GetText(Resource.String.accept_label), ShowApplicationsSettings,
                        GetText(Resource.String.decline_label), DenyApplicationsSettings);

                    Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_APPLICATIONS);

                    break;

                // GPS
                case Resource.Id.error_gps_info_button:
                    ShowAlertDialog(GetText(Resource.String.gps_access_title), GetText(Resource.String.gps_access_body),
                        GetText(Resource.String.accept_label), ShowGpsSettings,
                        GetText(Resource.String.decline_label), DenyGpsSettings);

                    Utils.AnalyticsUtil.LogEvent(Utils.AnalyticsUtil.EVENT_ERROR_DIALOG_GPS);
                    break;
            }
        }

        /// <summary>
        /// Opens the chosen screen and then closes the drawer for every item, including unknown
        /// ids.
        /// </summary>
        private void OnNavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            switch(e.MenuItem.ItemId)
            {
                case Resource.Id.drawer_settings:
                    StartActivity(typeof(Settings));
                    break;
                
                case Resource.Id.drawer_apps:
                    StartActivity(typeof(Applications));
                    break;
                
                case Resource.Id.drawer_replies:
                    StartActivity(typeof(Replies));
                    break;

                case Resource.Id.drawer_about:
                    StartActivity(typeof(About));
                    break;

                case Resource.Id.drawer_privacy:
                    StartActivity(typeof(Privacy));
                    break;

                case Resource.Id.drawer_feedback:
                    StartActivity(typeof(SendFeedback));
                    break;
                
                default:
                    break;
            }

            drawer.CloseDrawers();
        }

        /// <summary>
        /// Android.Resource.Id.Home is the toolbar's home button, shown as the menu icon set in
        /// SetupUI. Handling it opens the drawer and returns true so the base class does not
        /// process it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    
                    // Open navigation drawer
                    drawer.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                    Utils.AnalyticsUtil.DrawerOpenEvent();

                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Runs all three checks as separate statements before combining them, so every error row
        /// is refreshed even when an earlier check has already found a problem.
        /// </summary>
        private bool HasErrors()
        {
            ErrorCheckNotificationListenerStatus();
            ErrorCheckApplicationStatus();
            ErrorCheckGPSStatus();

            return ErrorNotifications || ErrorApplications || ErrorGPS;
        }

        /// <summary>
        /// The app has notification listener access exactly when its own package name appears in
        /// the system's list of enabled listener packages.
        /// </summary>
        public void ErrorCheckNotificationListenerStatus()
        {
            var enabledListeners = NotificationManagerCompat.GetEnabledListenerPackages(this);
            ErrorNotifications = !enabledListeners.Contains(PackageName);
        }

        /// <summary>
        /// Clears the error as soon as one stored entry names either one of the four fixed packages
        /// or the current default SMS package and its value prints as "true" in any letter case.
        /// For example, an entry for the default SMS app holding boolean true prints "True", which
        /// lowers to "true", so the error clears and the loop stops. An empty file, or entries that
        /// are all false or for other packages, leave the error set.
        /// </summary>
        private void ErrorCheckApplicationStatus()
        {
            var appSettings = ApplicationContext.GetSharedPreferences("active_applications", FileCreationMode.Private);
            var activeApps = appSettings.All;
            foreach (var pair in activeApps)
            {
                switch (pair.Key)
                {
                    case "com.android.phone":
                    case "com.google.android.apps.messaging":
                    case "com.facebook.orca":
                    case "com.whatsapp":
                        if (pair.Value != null && pair.Value.ToString().ToLowerInvariant() == "true")
                        {
                            ErrorApplications = false;
                            return;
                        }
                        break;
                    default:
                        // Only keys outside the fixed list reach this branch, and the default SMS
                        // package is looked up again for each such entry.
                        if (pair.Key == Telephony.Sms.GetDefaultSmsPackage(this))
                        {
                            if (pair.Value != null && pair.Value.ToString().ToLowerInvariant() == "true")
                            {
                                ErrorApplications = false;
                                return;
                            }
                        }
                        break;
                }
            }

            ErrorApplications = true;
        }

        /// <summary>
        /// A GPS error is possible only when the stored service type is "gps"; in that case it is
        /// set when the GPS location provider is disabled. Any other type, or no stored type,
        /// clears the error.
        /// </summary>
        private void ErrorCheckGPSStatus()
        {
            var globalSettings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            if (globalSettings.GetString("speed_service_type", null) == "gps")
            {
                // Check which location services are active
                var lm = (LocationManager)Application.Context.GetSystemService(LocationService);
                ErrorGPS = !lm.IsProviderEnabled(LocationManager.GpsProvider);
            }
            else {
                ErrorGPS = false;
            }
        }

        /// <summary>
        /// Each read passes the current field value as its default, so a missing key keeps the
        /// field's initial value. Values go through the property setters, which update views and
        /// write back to preferences. Order matters: when the restored off flag differs from the
        /// field, its setter resets AutoreplyPaused to false and saves that. So stored pause=true
        /// with off=true, and the off field starting false, ends with pause false. An off value
        /// equal to the field leaves the views untouched.
        /// </summary>
        private void RestoreGlobals()
        {
            var global = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            speedToggle = global.GetBoolean("speed_toggle", speedToggle);
            AutoreplyPaused = global.GetBoolean("user_autoreply_pause", AutoreplyPaused);
            AutoreplyTurnedOff = global.GetBoolean("user_autoreply_off", AutoreplyTurnedOff);
            ErrorNotifications = global.GetBoolean("error_notification_access", ErrorNotifications);
            ErrorApplications = global.GetBoolean("error_applications", ErrorApplications);
            ErrorGPS = global.GetBoolean("error_gps", ErrorGPS);
        }

        private void RestoreSettings()
        {
        }

        /// <summary>
        /// Handles changes from both watched files; a removed key reads as true here. The setters
        /// commit only values that differ from the stored ones, so the callback caused by a
        /// setter's own write hands back the same value. AutoreplyTurnedOff then returns early, and
        /// AutoreplyPaused reruns its view updates without writing again, so the cycle stops.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                // Global
                case "user_autoreply_off":
                    AutoreplyTurnedOff = sharedPreferences.GetBoolean(key, true);
                    break;
                case "user_autoreply_pause":
                    AutoreplyPaused = sharedPreferences.GetBoolean(key, true);
                    break;

                // Settings
                case "autoreply":
                    // The settings switch is mirrored inverted, since autoreply true means not
                    // turned off. The setter then writes user_autoreply_off to the global file,
                    // and that change comes back here with an unchanged value.
                    if (sharedPreferences.GetBoolean(key, true)) {
                        AutoreplyTurnedOff = false; // If autoreply is turned on turn off off
                    } else {
                        AutoreplyTurnedOff = true; // If autoreply is turned off turn on off
                    }
                    break;
            }
        }


        #region properties
        /// <summary>
        /// The log tag is the class's full name, including its namespace.
        /// </summary>
        private static readonly string TAG = typeof(Home).FullName;

        // Settings
        private PercentRelativeLayout debugStateLayout;
        /// <summary>
        /// Holds the "language" preference read in OnCreate; UpdateUILanguage logs it.
        /// </summary>
        private string selectedLanguage;
        private bool speedToggle;

        // Global
        private bool _autoreplyTurnedOff = Constants.Default.AUTOREPLY_TURNED_OFF;
        private bool _autoreplyPaused = false;

        // Error states
        private bool _errorNotifications = true;
        /// <summary>
        /// The error flags start true, so the screen begins in the error state until RestoreGlobals
        /// and then HasErrors replace them.
        /// </summary>
        private bool _errorApplications = true;
        private bool _errorGPS = true;

        // Layouts
        private NavigationView navView;
        private DrawerLayout drawer;

        // - Error
        private PercentRelativeLayout layoutStateError;
        private PercentRelativeLayout layoutStateNormal;
        
        private CheckableImageButton pauseAutoreplyButton;
        private CheckableImageButton stopAutoreplyButton;
        /// <summary>
        /// Captured once in SetupUI and reassigned after state changes so that the buttons lay out
        /// again.
        /// </summary>
        private ViewGroup.LayoutParams pauseAutoreplyButtonLayoutParams;
        private ViewGroup.LayoutParams stopAutoreplyButtonLayoutParams;

        private TextView errorBody;

        private FrameLayout errorNotificationLayout;
        private ImageView errorNotificationStateImage;
        private ImageButton errorNotificationInfoButton;
        private TextView errorNotificationLabel;

        private FrameLayout errorApplicationAccessLayout;
        private ImageView errorApplicationAccessStateImage;
        private ImageButton errorApplicationAccessInfoButton;
        private TextView errorApplicationAccessLabel;

        private FrameLayout errorGpsLayout;
        private ImageView errorGpsStateImage;
        private ImageButton errorGpsInfoButton;
        private TextView errorGpsInfoLabel;

        private ImageView backgroundHomeOff;
        private ImageView backgroundHomeError;
        private LottieAnimationView animatedLogo;
        private ImageView backgroundStill;

        /// <summary>
        /// Turning off switches to the off look: the logo animation plays forward, the stop button
        /// throbs, the still background dims to 25%, and the pause button is disabled and half
        /// faded. Turning back on reverses each of these steps. Any change also clears
        /// AutoreplyPaused, saves the flag when it differs from the stored one, and then asks
        /// ServicesUtil to update the background services.
        /// </summary>
        private bool AutoreplyTurnedOff
        {
            get { return _autoreplyTurnedOff; }
            set
            {
                // Continue only on change
                if (_autoreplyTurnedOff == value)
                    return;

                // The unchanged-value return above ends the preference callback echo, and it means
                // a restore to the same value leaves the views untouched.
                _autoreplyTurnedOff = value;

                stopAutoreplyButton.Checked = value;
                if (value)
                {
                    animatedLogo.PlayAnimation();
                    AddThrobAnimation(stopAutoreplyButton);
                    backgroundStill.Animate().SetDuration(500);
                    backgroundStill.Animate().Alpha(.25f);
                    pauseAutoreplyButton.Enabled = false; // While turned off, you cant put on pause

                    pauseAutoreplyButton.Animate().SetDuration(500);
                    pauseAutoreplyButton.Animate().Alpha(.5f);
                    backgroundHomeOff.Animate().SetDuration(500);
                    backgroundHomeOff.Animate().Alpha(1f);
                }
                else
                {
                    animatedLogo.ReverseAnimation();
                    RemoveThrobAnimation(stopAutoreplyButton);
                    backgroundStill.Animate().SetDuration(500);
                    backgroundStill.Animate().Alpha(1f);
                    pauseAutoreplyButton.Enabled = true; // If turned off reenable

                    pauseAutoreplyButton.Animate().SetDuration(500);
                    pauseAutoreplyButton.Animate().Alpha(1f);
                    backgroundHomeOff.Animate().SetDuration(500);
                    backgroundHomeOff.Animate().Alpha(0f);
                }

                // Always resets, for now it doesnt support the pause + off state
                AutoreplyPaused = false;
                pauseAutoreplyButton.LayoutParameters = pauseAutoreplyButtonLayoutParams;
                stopAutoreplyButton.LayoutParameters = stopAutoreplyButtonLayoutParams;

                // Save in preferences
                var settings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                // Writing only on a real difference avoids a commit, and the listener callback it
                // would trigger, when the value came from preferences in the first place.
                if (settings.GetBoolean("user_autoreply_off", false) != value)
                {
                    var editor = settings.Edit();
                    editor.PutBoolean("user_autoreply_off", value);
                    editor.Commit();
                }

                // Update service
                Utils.ServicesUtil.UpdateBackgroundServices();
            }
        }

        /// <summary>
        /// Has no early return, so each assignment reruns the throb, the button's checked state and
        /// the persistence step. The still background dims to 30% or returns to full only while
        /// autoreply is not turned off; otherwise the 25% set by AutoreplyTurnedOff stays. It ends
        /// with UpdateLogoState, which halves the logo's opacity while paused and error-free.
        /// </summary>
        private bool AutoreplyPaused
        {
            get { return _autoreplyPaused; }
            set
            {
                _autoreplyPaused = value;

                pauseAutoreplyButton.Checked = value;
                if (value)
                {
                    AddThrobAnimation(pauseAutoreplyButton);

                    if (!AutoreplyTurnedOff)
                    {
                        backgroundStill.Animate().SetDuration(500);
                        backgroundStill.Animate().Alpha(.3f);
                    }
                }
                else
                {
                    RemoveThrobAnimation(pauseAutoreplyButton);

                    if (!AutoreplyTurnedOff)
                    {
                        backgroundStill.Animate().SetDuration(500);
                        backgroundStill.Animate().Alpha(1f);
                    }
                }
                pauseAutoreplyButton.LayoutParameters = pauseAutoreplyButtonLayoutParams;
                stopAutoreplyButton.LayoutParameters = stopAutoreplyButtonLayoutParams;

                // Save in preferences
                var settings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                if (settings.GetBoolean("user_autoreply_pause", false) != value)
                {
                    var editor = settings.Edit();
                    editor.PutBoolean("user_autoreply_pause", value);
                    editor.Commit();
                }

                UpdateLogoState();
            }
        }

        /// <summary>
        /// Shows a warning icon and the info button while set, and a check icon otherwise. The
        /// HasOnClickListeners guard keeps repeated true assignments from stacking extra row click
        /// handlers, and a false value removes the handler. The flag is saved to
        /// "error_notification_access" when it differs from the stored value.
        /// </summary>
        private bool ErrorNotifications
        {
            get { return _errorNotifications; }
            set
            {
                _errorNotifications = value;

                if (value)
                {
                    errorNotificationStateImage.SetImageResource(Resource.Drawable.warning);
                    errorNotificationInfoButton.Visibility = ViewStates.Visible;
                    if (!errorNotificationLayout.HasOnClickListeners)
                        errorNotificationLayout.Click += OnErrorClick;
                }
                else
                {
                    errorNotificationStateImage.SetImageResource(Resource.Drawable.check_off);
                    errorNotificationInfoButton.Visibility = ViewStates.Gone;
                    errorNotificationLayout.Click -= OnErrorClick;
                }

                // Save in preferences
                var settings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                if (settings.GetBoolean("error_notification_access", false) != value)
                {
                    var editor = settings.Edit();
                    editor.PutBoolean("error_notification_access", value);
                    editor.Commit();
                }
            }
        }

         /// <summary>
         /// Follows the same pattern as ErrorNotifications for the applications row, saving under
         /// "error_applications" when the value differs.
         /// </summary>
         private bool ErrorApplications
        {
            get { return _errorApplications; }
            set
            {
                _errorApplications = value;

                if (value)
                {
                    errorApplicationAccessStateImage.SetImageResource(Resource.Drawable.warning);
                    errorApplicationAccessInfoButton.Visibility = ViewStates.Visible;
                    if (!errorApplicationAccessLayout.HasOnClickListeners)
                        errorApplicationAccessLayout.Click += OnErrorClick;
                }
                else
                {
                    errorApplicationAccessStateImage.SetImageResource(Resource.Drawable.check_off);
                    errorApplicationAccessInfoButton.Visibility = ViewStates.Gone;
                    errorApplicationAccessLayout.Click -= OnErrorClick;
                }

                // Save in preferences
                var settings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                if (settings.GetBoolean("error_applications", false) != value)
                {
                    var editor = settings.Edit();
                    editor.PutBoolean("error_applications", value);
                    editor.Commit();
                }
            }
        }

         /// <summary>
         /// Besides setting the row icon and tap handler, a true value brings the logo to full
         /// opacity. The stored service type then decides the outcome. With "activity_recognition"
         /// the flag is forced false, the row is hidden, false is saved and the setter returns
         /// before the usual save. With "gps" the row is shown, and with no stored type the row's
         /// visibility is left as it was.
         /// </summary>
         private bool ErrorGPS
        {
             get { return _errorGPS; }
             set
             {
                 _errorGPS = value;
                 if (value)
                 {
                     errorGpsStateImage.SetImageResource(Resource.Drawable.warning);
                     errorGpsInfoButton.Visibility = ViewStates.Visible;
                     if (!errorGpsLayout.HasOnClickListeners)
                         errorGpsLayout.Click += OnErrorClick;
                     animatedLogo.Animate().SetDuration(500);
                     animatedLogo.Animate().Alpha(1f);
                 }
                 else
                 {
                     errorGpsStateImage.SetImageResource(Resource.Drawable.check_off);
                     errorGpsInfoButton.Visibility = ViewStates.Gone;
                     errorGpsLayout.Click -= OnErrorClick;
                 }

                 // Save in preferences
                 var globalSettings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                 switch (globalSettings.GetString("speed_service_type", null))
                 {
                     case "activity_recognition":
                         _errorGPS = false; // Always hide errorGPS when using Activity Recognition API
                         errorGpsLayout.Visibility = ViewStates.Gone;
                        
                         ISharedPreferencesEditor editor = globalSettings.Edit();
                         editor.PutBoolean("error_gps", false);
                         editor.Commit();
                         return;
                     case "gps":
                         errorGpsLayout.Visibility = ViewStates.Visible;
                         break;
                     default:
                         break;
                 }

                 // Reached only for "gps" or for no stored type; saves the value when it differs
                 // from the stored one.
                 if (globalSettings.GetBoolean("error_gps", false) != value)
                 {
                     var gpsEditor = globalSettings.Edit();
                     gpsEditor.PutBoolean("error_gps", value);
                     gpsEditor.Commit();
                 }
             }
         }
        #endregion
    }
}
