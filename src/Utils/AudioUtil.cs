/*
 * Plays one raw sound resource through a new MediaPlayer unless the "play_sounds" setting is off.
 */
using Android.App;
using Android.Content;
using Android.Media;

namespace BravaTra.Droid.Utils
{
    public class AudioUtil
    {
        /// <summary>
        /// Plays a raw sound, only while "play_sounds" is on.
        /// </summary>
        public static void PlayAudio(int rawId)
        {
            var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
            // A missing key counts as on, so sounds play until the user turns them off.
            if (!settings.GetBoolean("play_sounds", true))
            {
                return;
            }

            var player = MediaPlayer.Create(Application.Context, rawId);
            // Each call gets its own player, which is released once playback completes.
            player.Completion += (sender, e) => player.Release();
            player.Start();
        }
    }
}
