using Android.App;
using Android.Content;

using BravaTra.Droid.Utils;

namespace com.quavilor.galdebex.services
{
	/// <summary>
	/// Receives the broadcast that BackgroundService sends when it is destroyed, and starts it
	/// again when it should run.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Exported = false)]
	[IntentFilter(new string[] { "com.quavilor.fendador.services.BackgroundServiceRestart" })]
	public class BackgroundServiceRestartReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			ServicesUtil.UpdateBackgroundServices();
		}
	}
}
