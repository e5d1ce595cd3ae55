/*
 * Wraps Firebase Analytics in static methods that build a parameter bundle and send a named event,
 * with string constants for the item ids, values and event names. Every event goes through
 * LogEvent. It first reads the do_not_track flag from the private privacy preferences and drops
 * the event when the flag is true, then fetches the analytics instance once and caches it in a
 * static field. Start and Stop switch collection on and off and record the matching do_not_track
 * value as a setting event. Because LogEvent checks the preference, Start's event is recorded only
 * if the preference is already cleared, and Stop's only if the preference is not yet set.
 */
using Android.OS;
using Firebase.Analytics;

namespace BravaTra.Droid.Utils
{
    public class AnalyticsUtil
    {
        /// <summary>
        /// Private constants are used only by the methods of this class as item ids and values.
        /// </summary>
        private static readonly string CONTENT_TYPE_SCREEN = "screen";
        private static readonly string ITEM_SPEED = "speed";
        private static readonly string ITEM_SPEED_GPS = "gps";
        private static readonly string ITEM_SPEED_SENSOR = "sensor";

        /// <summary>
        /// Item ids for the onboarding event; page ids reach it through OnboardingPageEvent.
        /// </summary>
        public static readonly string ONBOARDING_SHOW = "show";
        public static readonly string ONBOARDING_SKIP = "skip";
        public static readonly string ONBOARDING_PAGE_FEATURE = "page_feature";
        public static readonly string ONBOARDING_PAGE_NOTIFICATIONS = "page_notifications";
        public static readonly string ONBOARDING_PAGE_APPLICATIONS = "page_applications";
        public static readonly string ONBOARDING_PAGE_COMPLETE = "page_complete";
        public static readonly string ONBOARDING_PAGE_COMPLETE_ERROR = "page_complete_error";

        /// <summary>
        /// Screen names passed to ScreenOpenEvent as the item id.
        /// </summary>
        public static readonly string SCREEN_ABOUT = "about";
        public static readonly string SCREEN_HOME = "home";
        public static readonly string SCREEN_HOME_ERROR = "home_error";
        public static readonly string SCREEN_PRIVACY = "privacy";
        public static readonly string SCREEN_REPLIES = "replies";
        public static readonly string SCREEN_REPLIES_VIEW_REPLY = "replies_view_reply";
        public static readonly string SCREEN_SEND_FEEDBACK = "send_feedback";
        public static readonly string SCREEN_SETTINGS = "settings";
        public static readonly string SCREEN_APPLICATIONS = "applications";

        /// <summary>
        /// Setting names passed to SettingChangeEvent as the item id; SETTING_DO_NOT_TRACK is also
        /// the preference key that LogEvent reads.
        /// </summary>
        public static readonly string SETTING_LANGUAGE = "language";
        public static readonly string SETTING_NOTIFICATION_AUDIO_MUTE = "notification_audio_mute";
        public static readonly string SETTING_NOTIFICATION_STATUS = "notification_status";
        public static readonly string SETTING_NOTIFICATION_AUDIO = "notification_audio";
        public static readonly string SETTING_AUTOREPLY = "autoreply";
        public static readonly string SETTING_APPLICATION_SELECT_ALL = "application_select_all";
        public static readonly string SETTING_APPLICATION_WHATSAPP = "application_whatsapp";
        public static readonly string SETTING_APPLICATION_GMAIL = "application_gmail";
        public static readonly string SETTING_APPLICATION_FACEBOOK_MESSENGER = "application_facebook_messenger";
        public static readonly string SETTING_APPLICATION_PHONE = "application_phone";
        public static readonly string SETTING_APPLICATION_SMS = "application_sms";
        public static readonly string SETTING_REPLY_CATEGORY = "reply_category";
        public static readonly string SETTING_DO_NOT_TRACK = "do_not_track";

        /// <summary>
        /// Event names sent by the methods below.
        /// </summary>
        private static readonly string EVENT_APP_CLOSE = "app_close";
        private static readonly string EVENT_DRAWER_OPEN = "drawer_open";
        private static readonly string EVENT_SETTING = "setting";
        private static readonly string EVENT_ONBOARDING = "onboarding";
        private static readonly string EVENT_FEEDBACK_SENT = "feedback_sent";
        private static readonly string EVENT_FEEDBACK_CANCEL = "feedback_cancel";
        private static readonly string EVENT_REPLY = "reply";
        private static readonly string EVENT_SPEED_TRACKING = "speed_tracking";

        /// <summary>
        /// No method here sends these names itself.
        /// </summary>
        public static readonly string EVENT_TRIP_PUBLIC_TRANSPORT = "trip_public_transport";
        public static readonly string EVENT_TRIP_START = "trip_start";
        public static readonly string EVENT_TRIP_START_MANUAL = "trip_start_manual";
        public static readonly string EVENT_TRIP_PAUSE = "trip_pause";
        public static readonly string EVENT_TRIP_RESUME = "trip_resume";
        public static readonly string EVENT_TRIP_COMPLETE = "trip_complete";
        public static readonly string EVENT_TRIP_COMPLETE_MANUAL = "trip_complete_manual";

        public static readonly string EVENT_ERROR_DIALOG_NOTIFICATION = "error_dialog_notification";
        public static readonly string EVENT_ERROR_DIALOG_NOTIFICATION_ALLOW = "error_dialog_notification_allow";
        public static readonly string EVENT_ERROR_DIALOG_NOTIFICATION_DENY = "error_dialog_notification_deny";
        public static readonly string EVENT_ERROR_DIALOG_APPLICATIONS = "error_dialog_applications";
        public static readonly string EVENT_ERROR_DIALOG_APPLICATIONS_ALLOW = "error_dialog_applications_allow";
        public static readonly string EVENT_ERROR_DIALOG_APPLICATIONS_DENY = "error_dialog_applications_deny";
        public static readonly string EVENT_ERROR_DIALOG_GPS = "error_dialog_gps";
        public static readonly string EVENT_ERROR_DIALOG_GPS_ALLOW = "error_dialog_gps_allow";
        public static readonly string EVENT_ERROR_DIALOG_GPS_DENY = "error_dialog_gps_deny";

        /// <summary>
        /// Item ids and values for ReplyEvent.
        /// </summary>
        public static readonly string REPLY_TYPE_PHONE = "phone";
        public static readonly string REPLY_TYPE_SMS = "sms";
        public static readonly string REPLY_TYPE_WHATSAPP = "whatsapp";
        public static readonly string REPLY_TYPE_FACEBOOK_MESSENGER = "facebook_messenger";
        public static readonly string REPLY_TYPE_GMAIL = "gmail";
        public static readonly string REPLY_BLOCKED = "blocked";

        public static readonly string REPLY_BLOCKED_SENT_BEFORE = "blocked_sent_before";

        /// <summary>
        /// Cached on the first logged event; Start and Stop fetch the instance directly instead.
        /// </summary>
        private static FirebaseAnalytics analytics;

        public AnalyticsUtil()
        {
        }

        public static void Start()
        {
            // Collection is turned on before the setting event so that the event itself is
            // collected.
            FirebaseAnalytics.GetInstance(Android.App.Application.Context).SetAnalyticsCollectionEnabled(true);

            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, SETTING_DO_NOT_TRACK);
            bundle.PutString(FirebaseAnalytics.Param.Value, "false");
            LogEvent(EVENT_SETTING, bundle);
        }

        public static void Stop()
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, SETTING_DO_NOT_TRACK);
            bundle.PutString(FirebaseAnalytics.Param.Value, "true");
            LogEvent(EVENT_SETTING, bundle);

            // Must be after LogEvent above!
            FirebaseAnalytics.GetInstance(Android.App.Application.Context).SetAnalyticsCollectionEnabled(false);
        }

        public static void AppOpenEvent()
        {
            // Uses a literal event name rather than a constant.
            LogEvent("app_open");
        }

        public static void AppCloseEvent()
        {
            LogEvent(EVENT_APP_CLOSE);
        }

        public static void DrawerOpenEvent()
        {
            LogEvent(EVENT_DRAWER_OPEN);
        }

        public static void FeedbackCancelEvent()
        {
            LogEvent(EVENT_FEEDBACK_CANCEL);
        }

        public static void FeedbackSentEvent()
        {
            LogEvent(EVENT_FEEDBACK_SENT);
        }

        /// <summary>
        /// When blocked is null, the bundle carries only the reply type, with no value parameter.
        /// </summary>
        public static void ReplyEvent(string type, string blocked = null)
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, type);
            if (blocked != null)
            {
                bundle.PutString(FirebaseAnalytics.Param.Value, blocked);
            }
            LogEvent(EVENT_REPLY, bundle);
        }

        public static void ScreenOpenEvent(string screenName)
        {
            Bundle bundle = new Bundle();
            // Uses the standard select-content event with content type "screen", so screens are
            // told apart by the item id alone.
            bundle.PutString(FirebaseAnalytics.Param.ContentType, CONTENT_TYPE_SCREEN);
            bundle.PutString(FirebaseAnalytics.Param.ItemId, screenName);
            LogEvent(FirebaseAnalytics.Event.SelectContent, bundle);
        }

        public static void SettingChangeEvent(string settingName, string settingValue)
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, settingName);
            bundle.PutString(FirebaseAnalytics.Param.Value, settingValue);
            LogEvent(EVENT_SETTING, bundle);
        }

        /// <summary>
        /// Both speed methods share the item id "speed" and differ only in the value, gps or
        /// sensor.
        /// </summary>
        public static void TrackSpeedViaGpsEvent()
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, ITEM_SPEED);
            bundle.PutString(FirebaseAnalytics.Param.Value, ITEM_SPEED_GPS);
            LogEvent(EVENT_SPEED_TRACKING, bundle);
        }

        public static void TrackSpeedViaSensorEvent()
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, ITEM_SPEED);
            bundle.PutString(FirebaseAnalytics.Param.Value, ITEM_SPEED_SENSOR);
            LogEvent(EVENT_SPEED_TRACKING, bundle);
        }

        public static void OnboardingShowEvent()
        {
            OnboardingEvent(ONBOARDING_SHOW);
        }

        public static void OnboardingSkipEvent()
        {
            OnboardingEvent(ONBOARDING_SKIP);
        }

        /// <summary>
        /// The page id goes out as the item id of the onboarding event, the same slot that show and
        /// skip use.
        /// </summary>
        public static void OnboardingPageEvent(string pageID)
        {
            OnboardingEvent(pageID);
        }

        private static void OnboardingEvent(string itemID)
        {
            Bundle bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemId, itemID);
            LogEvent(EVENT_ONBOARDING, bundle);
        }

        public static void LogEvent(string eventName, Bundle bundle = null)
        {
            // If DO_NOT_TRACK is enabled, return without doing anything.
            var privacyPreferences = Android.App.Application.Context.GetSharedPreferences(Constants.PreferenceKey.SHARED_PRIVACY, Android.Content.FileCreationMode.Private);
            // The preferences object is only tested for null; when it is null, the event is
            // logged.
            if (privacyPreferences != null)
            {
                 // A missing preference reads as false, so events are logged until do_not_track is
                 // stored as true.
                 bool doNotTrack = privacyPreferences.GetBoolean(SETTING_DO_NOT_TRACK, false);
                if (doNotTrack == true)
                {
                    return;
                }
            }

            // Ensure FirebaseAnalytics is configured.
            if (analytics == null)
            {
                analytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            }

            // Make sure bundle is set to avoid crash.
            if (bundle == null) 
            {
                // An event without parameters is sent with an empty bundle.
                bundle = new Bundle();
            }

            // Log the event.
            analytics.LogEvent(eventName, bundle);
        }
    }
}
