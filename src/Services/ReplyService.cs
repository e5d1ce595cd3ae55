using Android.App;
using Android.Content;
using Android.Service.Notification;

namespace BravaTra.Droid.Services
{
	/// <summary>
	/// The app's notification listener. The phone's notification-access setting names the app
	/// through this declaration.
	/// </summary>
	[Service(Label = "@string/app_name", Permission = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE")]
	[IntentFilter(new string[] { "android.service.notification.NotificationListenerService" })]
	public class ReplyService : NotificationListenerService
	{
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// At the start of a trip the conversations already replied to are forgotten.
			if (intent != null && intent.GetStringExtra("action") == "action_clear_recipients")
			{
				var editor = Application.Context.GetSharedPreferences("replies_stack", FileCreationMode.Private).Edit();
				editor.Clear();
				editor.Commit();
			}

			return base.OnStartCommand(intent, flags, startId);
		}
	}
}
