namespace BravaTra.Droid.Constants
{
    /// <summary>
    /// Names of the shared preference files. Privacy keeps "do_not_track" in "settings", where
    /// Home and SendFeedback read it.
    /// </summary>
    public class PreferenceKey
    {
        public const string SHARED_PRIVACY = "settings";
    }
}
