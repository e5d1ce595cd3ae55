/*
 * String constants: messaging and phone app package names, icon aliases that reuse two of them,
 * notification category codes and two values grouped under PublicTransport.
 */
namespace BravaTra.Droid.Constants
{
    public class AppPackage
    {
        public const string STOCK_PHONE_PACKAGE_NAME = "com.android.phone";
        public const string STOCK_SMS_PACKAGE_NAME = "com.google.android.apps.messaging";

        public const string WHATSAPP = "com.whatsapp";
        public const string FACEBOOK_MESSENGER = "com.facebook.orca";
        public const string TEST_WECHAT = "com.tencent.mm";
        public const string TEST_KAKAO_TALK = "com.kakao.talk";
        public const string TEST_TELEGRAM = "org.telegram.messenger";
        /// <summary>
        /// Holds the same value as STOCK_SMS_PACKAGE_NAME, so the two cannot both be case labels in
        /// one switch.
        /// </summary>
        public const string TEST_ANDROID_MESSAGES = "com.google.android.apps.messaging";
        public const string TEST_SLACK = "com.slack";
        public const string TEST_LINE = "???";
        public const string TEST_HANGOUTS = "???";
        public const string TEST_SKYPE = "???";
        public const string TEST_WIRE = "???";
        public const string TEST_DUO = "???";
        public const string UNSUPPORTED_FACEBOOK_APP = "com.facebook.katana";

        // App icons
        public const string ICON_PHONE = STOCK_PHONE_PACKAGE_NAME;
        public const string ICON_SMS = STOCK_SMS_PACKAGE_NAME;

        // removed for test
        public const string REMOVED_GMAIL = "com.google.android.gm";
    }

    public class NotificationCategory
    {
        /// <summary>
        /// These values equal Android's Notification category strings (CategoryCall,
        /// CategoryMessage, CategoryEmail, CategorySocial, CategorySystem), so a notification's
        /// Category can be compared with them directly.
        /// </summary>
        public const string CALL = "call";
        public const string MESSAGE = "msg";
        public const string EMAIL = "email";
        public const string SOCIAL = "social";
        public const string SYSTEM = "sys";

        public const string UNDEFINED = "";
    }

    public class PublicTransport
    {
        public const string WIFI_TEST       = "other";
        public const string TRAIN_NS        = "wifiindetrein";
    }


}
