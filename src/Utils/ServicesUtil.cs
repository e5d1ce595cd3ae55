using Android.App;
using Android.Content;

namespace BravaTra.Droid.Utils
{
    /// <summary>
    /// Starts or stops the background service after the user's settings.
    /// </summary>
    public class ServicesUtil
    {
        /// <summary>
        /// True while auto-reply is not turned off and at least one application is switched on.
        /// </summary>
        public static bool ShouldAutostart
        {
            get
            {
                var global = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
                return !global.GetBoolean("user_autoreply_off", false) && !global.GetBoolean("error_applications", false);
            }
        }

        public static void UpdateBackgroundServices()
        {
            var intent = new Intent(Application.Context, typeof(com.quavilor.galdebex.services.BackgroundService));
            if (ShouldAutostart)
            {
                Application.Context.StartService(intent);
            }
            else
            {
                Application.Context.StopService(intent);
            }
        }
    }
}
