namespace BravaTra.Droid.Constants
{
    /// <summary>
    /// Built-in values, the same as Home.CheckFirstLaunch writes on the first launch.
    /// </summary>
    public class Default
    {
        public const bool AUTOREPLY_TURNED_OFF = false;
        public const bool DO_NOT_TRACK = false;
    }
}
