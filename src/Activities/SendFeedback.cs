/*
 * Collects a feedback form's name, email and message together with device, OS, screen, memory,
 * storage, app and settings details. It hands all of them as string extras to SendFeedbackBusy,
 * which it starts when the user submits. OnCreate finds the three inputs and the button and wires
 * the click. The click builds one Bundle in SendValuesDelayed, calling each Get helper once. The
 * helpers read Build properties, the package info of a fixed package name, and the "global" and
 * "settings" shared preferences. GetAppSettings and GetMetadata pack their values into JSON
 * strings, and memory and storage sizes are whole mebibytes.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using BravaTra.Droid.Utils;

using Android.Support.Design.Widget;

namespace BravaTra.Droid.Activities
{
    /// <summary>
    /// Portrait only. AdjustResize makes the window shrink when the soft keyboard opens instead of
    /// letting the keyboard cover the form.
    /// </summary>
    [Activity(Label = "@string/section_feedback",
              Theme = "@style/Theme.App.Other",
              ScreenOrientation = ScreenOrientation.Portrait,
              WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SendFeedback : AbstractBackNavigation
    {
        /// <summary>
        /// Full type name, used as the log tag.
        /// </summary>
        private static readonly string TAG = typeof(SendFeedback).FullName;

        /// <summary>
        /// Set in OnCreate and read for their Text when the form is submitted, so they are null
        /// until OnCreate has run.
        /// </summary>
        private TextInputEditText name;
        private TextInputEditText email;
        private TextInputEditText feedback;
        private Button submit;

        public SendFeedback()
        {

        }

        /// <summary>
        /// Finds the views and subscribes the click before base.OnCreate runs, then restores the
        /// language and records the screen-open event.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set our view from the layout resource
            SetContentView(Resource.Layout.send_feedback);

            // findviewbyid
            name             = FindViewById<TextInputEditText>(Resource.Id.inputName);
            email            = FindViewById<TextInputEditText>(Resource.Id.inputEmail);
            feedback         = FindViewById<TextInputEditText>(Resource.Id.inputFeedback);
            submit           = FindViewById<Button>(Resource.Id.feedbackSubmit);
            submit.Click += OnSubmitClick;

            base.OnCreate(savedInstanceState);

            // Language
            RestoreLanguage();

            // set screen open google analytics
            AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_SEND_FEEDBACK);

            
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            // Only logs the keyboard state and then leaves handling to the base class.
            Android.Util.Log.Debug(TAG, "OnConfigurationChanged  : " + newConfig.KeyboardHidden);

            base.OnConfigurationChanged(newConfig);
        }

        private void OnSubmitClick(object sender, EventArgs e)
        {
            // send values to google form
            Android.Util.Log.Debug(TAG, "start upload, show busy");

            // safe some battery, opening a new activity (sendfeedbackbusy) doesn't wake up services
            SendValuesDelayed();
        }

        /// <summary>
        /// Keys are passed through unchanged as the receiving activity's field ids. The first three
        /// carry the raw input text, which is an empty string when the user typed nothing. The rest
        /// come from the helper methods below.
        /// </summary>
        private void SendValuesDelayed()
        {
            Intent sendFeedBackBusyIntent = new Intent(this, typeof(SendFeedbackBusy));
            Bundle bundle                 = new Bundle();

            bundle.PutString("entry.905900224"    , name.Text);
            bundle.PutString("entry.943528219"    , email.Text);
            bundle.PutString("entry.2121775982"   , feedback.Text);
            bundle.PutString("entry.1366371345"   , GetDevice());
            bundle.PutString("entry.160843869"    , GetOS());
            bundle.PutString("entry.1458048202"   , GetScreenSize());
            bundle.PutString("entry.1662115524"   , GetMetadata());
            bundle.PutString("entry.1556124308"   , GetAppVersion());
            bundle.PutString("entry.478755674"    , GetAppLanguageDevice());
            bundle.PutString("entry.687493439"    , GetAppLanguageUser());
            bundle.PutString("entry.510645955"    , GetAppFirstInstalled());
            bundle.PutString("entry.954641759"    , GetAppSettings());

            // Copies every bundle entry into the intent's extras, so SendFeedbackBusy reads them
            // by the same keys.
            sendFeedBackBusyIntent.PutExtras(bundle);

            StartActivity(sendFeedBackBusyIntent);
        }

        private string GetDevice()
        {
            // For brand "acme", model "X1", manufacturer "acme" and product "x1" this gives "acme
            // X1 (acme/x1)".
            return Android.OS.Build.Brand + " " + Android.OS.Build.Model + " (" + Android.OS.Build.Manufacturer + "/" + Android.OS.Build.Product + ")";
        }

        private string GetOS()
        {
            // For release "9" and SDK "28" this gives "Android 9 (API28)", with no space after
            // API.
            return "Android " + Android.OS.Build.VERSION.Release + " (API" + Android.OS.Build.VERSION.Sdk + ")";
        }

        private string GetScreenSize()
        {
            // Pixel width and height of the current display metrics joined by "x", for example
            // "1080x1920".
            return Resources.DisplayMetrics.WidthPixels + "x" + Resources.DisplayMetrics.HeightPixels;

        }

        private string GetAppVersion()
        {
            // Looks up the literal package name, not this context's own package. If no package by
            // that name is installed, GetPackageInfo throws PackageManager.NameNotFoundException.
            return PackageManager.GetPackageInfo("com.quavilor.galdebex", 0).VersionName;
        }

        private string GetAppLanguageDevice()
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            Android.Util.Log.Debug(TAG, "GetAppLanguageDevice : " + prefs.GetString("device_language", "unknown"));
            // Gives "unknown" when "device_language" was never stored. The preference is read
            // twice, once for the log and once for the result.
            return prefs.GetString("device_language", "unknown");
        }

        private string GetAppLanguageUser()
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);

            // Uses the stored "language" from "settings" and falls back to the inherited
            // selectedLanguage, which may itself be null.
            return prefs.GetString("language", selectedLanguage);
        }

        private string GetAppFirstInstalled()
        {
            // FirstInstallTime is in milliseconds since the epoch, which is what Java.Util.Date
            // expects.
            long firstInstallTime = PackageManager.GetPackageInfo("com.quavilor.galdebex", 0).FirstInstallTime;
            Java.Util.Date date = new Java.Util.Date(firstInstallTime);
            // Date.toString uses the pattern "EEE MMM dd HH:mm:ss zzz yyyy" in the device's
            // default time zone.
            return date.ToString();
        }

        /// <summary>
        /// Flattens selected keys of the "settings" and "global" preference files into one JSON
        /// object. A missing key shows up as the default given here, so the output cannot tell a
        /// stored value from an unset one.
        /// </summary>
        private string GetAppSettings()
        {
            var jsonObject = new Org.Json.JSONObject();

            var prefs                       = ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
            // Unlike GetAppLanguageUser, a missing "language" becomes an empty string here rather
            // than selectedLanguage.
            string language                 = prefs.GetString("language", String.Empty);
            bool muteAudio                  = prefs.GetBoolean("mute_audio", true);
            bool showStatus                 = prefs.GetBoolean("show_status", true);
            bool playSounds                 = prefs.GetBoolean("play_sounds", true);
            bool autoreply                  = prefs.GetBoolean("autoreply", true);
            string replyType                = prefs.GetString("reply_type", String.Empty);
            bool doNotTrack                 = prefs.GetBoolean("do_not_track", false);

            // Every flag from "global" defaults to false when absent.
            var globalPrefs                     = ApplicationContext.GetSharedPreferences("global", FileCreationMode.Private);
            bool isSpeeding                     = globalPrefs.GetBoolean("speed_toggle", false);
            bool userAutoreplyPaused            = globalPrefs.GetBoolean("user_autoreply_pause", false);
            bool userAutoreplyTurnedOff         = globalPrefs.GetBoolean("user_autoreply_off", false);
            bool errorNotificationAccess        = globalPrefs.GetBoolean("error_notification_access", false);
            bool errorApplications              = globalPrefs.GetBoolean("error_applications", false);
            bool errorGPS                       = globalPrefs.GetBoolean("error_gps", false);

            jsonObject.Put("language", language);
            jsonObject.Put("mute_audio", muteAudio);
            jsonObject.Put("show_status", showStatus);
            jsonObject.Put("play_sounds", playSounds);
            jsonObject.Put("autoreply", autoreply);
            jsonObject.Put("reply_type", replyType);
            jsonObject.Put("do_not_track", doNotTrack);

            jsonObject.Put("speed_toggle", isSpeeding);
            jsonObject.Put("user_autoreply_pause", userAutoreplyPaused);
            jsonObject.Put("user_autoreply_off", userAutoreplyTurnedOff);
            jsonObject.Put("error_notification_access", errorNotificationAccess);
            jsonObject.Put("error_applications", errorApplications);
            jsonObject.Put("error_gps", errorGPS);

            return jsonObject.ToString();
        }

        /// <summary>
        /// Gathers build, display, RAM and storage figures into one JSON string. The inner braces
        /// only form a scope block.
        /// </summary>
        private string GetMetadata()
        {
            Org.Json.JSONObject jsonObject = new Org.Json.JSONObject();
            {
                jsonObject.Put("cpu_abi", Android.OS.Build.CpuAbi); // Name of the instruction set (CPU type + ABI convention) of native code
                jsonObject.Put("cpu_abi_2", Android.OS.Build.CpuAbi2); // Name of the second instruction set (CPU type + ABI convention) of native code.
                jsonObject.Put("build_number", Android.OS.Build.Display); // A build ID string meant for displaying to the user
                jsonObject.Put("bootloader", Android.OS.Build.Bootloader); // The system bootloader version number
                jsonObject.Put("serial", Android.OS.Build.Serial); // A serial number, which is supposed to be unique

                // display
                jsonObject.Put("display_metrics", Resources.DisplayMetrics);

                // memory
                ActivityManager actManager = (ActivityManager)GetSystemService(ActivityService);
                // GetMemoryInfo fills this object in place. Its byte counts are divided by 1048576
                // (1024×1024) with integer division, so 3221225472 bytes becomes 3072.
                ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
                actManager.GetMemoryInfo(memInfo);
                jsonObject.Put("memory_total_mb", memInfo.TotalMem / 1048576L); // The total memory accessible by the kernel
                jsonObject.Put("memory_available_mb", memInfo.AvailMem / 1048576L); // The available memory on the system

                // storage internal
                jsonObject.Put("storage_internal_total_mb", GetTotalInternalMemorySize());
                jsonObject.Put("storage_internal_available_mb", GetAvailableInternalMemorySize());

                // storage external
                jsonObject.Put("storage_external", ExternalMemoryAvailable());
                // "storage_external" is always written, but the two size keys appear only when it
                // is true. The mount state is read again inside each getter, so a change in
                // between makes them return -1.
                if (ExternalMemoryAvailable())
                {
                    jsonObject.Put("storage_external_total_mb", GetTotalExternalMemorySize());
                    jsonObject.Put("storage_external_available_mb", GetAvailableExternalMemorySize());
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Total size of the file system holding the data directory, in whole mebibytes. It is
        /// returned as a double, but the value is always an integer.
        /// </summary>
        private double GetTotalInternalMemorySize()
        {
            StatFs statFs = new StatFs(Android.OS.Environment.DataDirectory.Path);
            long totalBytes = statFs.TotalBytes;
            // Integer division, for example 1572864 bytes becomes 1 MB.
            long totalMB = totalBytes / 1048576;

            return totalMB;
        }

        /// <summary>
        /// AvailableBytes counts only the space free for applications, so it can be lower than the
        /// raw free space.
        /// </summary>
        private double GetAvailableInternalMemorySize()
        {
            StatFs statFs = new StatFs(Android.OS.Environment.DataDirectory.Path);
            long availableBytes = statFs.AvailableBytes;
            long availableMB = availableBytes / 1048576;

            return availableMB;
        }

        private bool ExternalMemoryAvailable()
        {
            // "mounted" is the value of Environment.MediaMounted. A read-only mount ("mounted_ro")
            // or any other state counts as unavailable.
            return Android.OS.Environment.ExternalStorageState == "mounted";
        }

        private double GetAvailableExternalMemorySize()
        {
            // Returns -1 as a sentinel when storage is not mounted, so the result is either a
            // whole mebibyte count or -1.
            if(ExternalMemoryAvailable())
            {
                var stat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.Path);
                long availableBytes = stat.AvailableBytes;
                long availableMB = availableBytes / 1048576;

                return availableMB;
            }

            return -1; // external storage not available
        }

        private double GetTotalExternalMemorySize()
        {
            // Same check and -1 sentinel as GetAvailableExternalMemorySize, but based on the total
            // size of the external volume.
            if (ExternalMemoryAvailable())
            {
                var stat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.Path);
                long totalBytes = stat.TotalBytes;
                long totalMB = totalBytes / 1048576;

                return totalMB;
            }

            return -1; // external storage not available
        }
    }
}
