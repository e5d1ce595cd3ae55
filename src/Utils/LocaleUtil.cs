using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace BravaTra.Droid.Utils
{
    public class LocaleUtil
    {
        /// <summary>
        /// Accepts "ll" or "ll-CC". For example, "nl-BE" becomes Locale("nl", "BE"), which is made
        /// the default and set on the context's resources.
        /// </summary>
        public static void SetLocale(Context context, string lang)
        {
            Java.Util.Locale locale;
            var split = lang.Split("-".ToCharArray());
            if (split.Length > 1)
                locale = new Java.Util.Locale(split[0], split[1]);
            else
                locale = new Java.Util.Locale(lang);

            Java.Util.Locale.Default = locale;
            // Above API 24, the existing Configuration object is changed in place. At API 24 and
            // below, a fresh Configuration is pushed with UpdateConfiguration.
            if ((int)Build.VERSION.SdkInt > 24)
            {
                context.Resources.Configuration.SetLocale(locale);
            }
            else
            {
                var config = new Configuration();
                config.SetLocale(locale);
                context.Resources.UpdateConfiguration(config, context.Resources.DisplayMetrics);
            }
        }
    }
}
