// Stand-in for Mono.Android's Android.App namespace (activities and their lifecycle, services,
// pending intents, notifications, the app's attributes) and Android.Service.Notification.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Permission { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	public class Application : ContextWrapper
	{
		public static Context Context => Phone.Current.AppContext;
	}

	public class Activity : ContextWrapper
	{
		private enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
		private State state;

		public Intent Intent { get; set; }
		public Window Window { get; } = new Window();
		public View ContentView { get; private set; }
		public LayoutInflater LayoutInflater => new LayoutInflater(this);

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
			var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
			var res = Phone.Current.Res;
			res.Text(attribute?.Label, Phone.Current.Language);
			if (attribute?.Theme != null && !res.HasStyle(attribute.Theme.Substring("@style/".Length)))
				throw new NotFoundException("No style resource " + attribute.Theme);
			if (attribute?.Icon != null) res.File(res.Reference(attribute.Icon));
		}

		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnBackPressed() => Finish();

		public void SetContentView(int layoutResID)
		{
			ContentView = LayoutInflater.Inflate(layoutResID, null);
		}

		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

		public bool IsFinishing { get; private set; }

		public void Finish() { IsFinishing = true; Phone.Current.Finish(this); }

		public bool MoveTaskToBack(bool nonRoot)
		{
			// This stub always returns true and ignores nonRoot, unlike Android, which returns
			// false and leaves the task in place when nonRoot is false and this activity is not
			// the task's root.
			Phone.Current.MoveTaskToBack();
			return true;
		}

		public void RunOnUiThread(Action action)
		{
			var main = Phone.Current.Main;
			if (main.IsCurrent) action(); else main.Post(action);
		}

		// Lifecycle steps, in Android's order, each taken once.
		internal void Create() { OnCreate(null); state = State.Created; }

		internal void Show()
		{
			if (state == State.Stopped) OnRestart();
			if (state == State.Created || state == State.Stopped) { OnStart(); state = State.Started; }
			if (state == State.Started || state == State.Paused) { OnResume(); state = State.Resumed; }
		}

		internal void Pause()
		{
			if (state == State.Resumed) { OnPause(); state = State.Paused; }
		}

		internal void Hide()
		{
			Pause();
			if (state == State.Started || state == State.Paused || state == State.Created) { OnStop(); state = State.Stopped; }
		}

		internal void Destroy()
		{
			Hide();
			if (state != State.Destroyed) { OnDestroy(); state = State.Destroyed; }
		}
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

	[Flags]
	public enum StartCommandFlags { None = 0 }

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnRebind(Intent intent) { }
		public virtual bool OnUnbind(Intent intent) => false;
		public virtual void OnDestroy() { }
		public void StopSelf() => Phone.Current.StopService(GetType());
	}

	/// <summary>Handles each start intent in OnHandleIntent, then stops.</summary>
	public abstract class IntentService : Service
	{
		/// <summary>
		/// This stub handles the intent on the calling thread and stops at once, unlike Android's
		/// IntentService, which queues intents on one worker thread and stops after the last one.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			OnHandleIntent(intent);
			StopSelf();
			return StartCommandResult.NotSticky;
		}

		protected abstract void OnHandleIntent(Intent intent);
		public override IBinder OnBind(Intent intent) => null;
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object
	{
		private bool service;
		private int requestCode;
		private PendingIntentFlags flags;
		public Intent Intent { get; private set; }

		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

		// As on Android, the same kind, request code, component and action give the same token;
		// UpdateCurrent replaces its extras.
		private static PendingIntent Get(bool service, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var all = Phone.Current.PendingIntents;
			lock (all)
			{
				// Matches only on kind, request code, component and action, whereas Android also
				// compares data, type, categories and package.
				var found = all.FirstOrDefault(p => p.service == service && p.requestCode == requestCode && p.Intent.Component == intent.Component && p.Intent.Action == intent.Action);
				if (found == null) all.Add(found = new PendingIntent { service = service, requestCode = requestCode, Intent = intent, flags = flags });
				else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) found.Intent = intent;
				return found;
			}
		}

		/// <summary>Sends the intent, or the one given with extras filled in.</summary>
		public void Send(Intent filled)
		{
			// A given intent replaces the stored one whole, whereas Android only fills the given
			// intent's values into the stored intent.
			var intent = filled ?? Intent;
			if (service) Application.Context.StartService(intent); else Application.Context.StartActivity(intent);
			if (flags.HasFlag(PendingIntentFlags.OneShot)) lock (Phone.Current.PendingIntents) Phone.Current.PendingIntents.Remove(this);
		}

		public override bool Equals(object obj) => ReferenceEquals(this, obj);
		public override int GetHashCode() => requestCode;
	}

	public enum NotificationPriority { Max = 2 }
	public enum NotificationVisibility { Public = 1 }

	public class Notification : Java.Lang.Object
	{
		public const string CategoryService = "service";

		public string Title, Text, Category;
		public int Icon;
		public bool Ongoing;
		public readonly List<Android.Support.V4.App.NotificationCompat.Action> Actions = new List<Android.Support.V4.App.NotificationCompat.Action>();

		public override string ToString()
		{
			return "'" + Title + "'" + (Text != null ? " '" + Text + "'" : "") + (Ongoing ? " ongoing" : "")
				+ string.Concat(Actions.Select(a => " [" + a.Title + "]"));
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			var phone = Phone.Current;
			lock (phone.Notifications) phone.Notifications[id] = notification;
			phone.Record("notification: " + notification);
		}

		public void Cancel(int id)
		{
			var phone = Phone.Current;
			bool removed;
			lock (phone.Notifications) removed = phone.Notifications.Remove(id);
			if (removed) phone.Record("notification removed");
		}
	}

	public class ActivityManager : Java.Lang.Object
	{
		public void GetMemoryInfo(MemoryInfo info)
		{
			// Read from this machine.
			var lines = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(':')).ToDictionary(p => p[0], p => long.Parse(p[1].Trim().Split(' ')[0]) * 1024);
			info.TotalMem = lines["MemTotal"];
			info.AvailMem = lines["MemAvailable"];
		}

		public class MemoryInfo : Java.Lang.Object
		{
			public long TotalMem;
			public long AvailMem;
		}
	}
}

namespace Android.Service.Notification
{
	public abstract class NotificationListenerService : Android.App.Service
	{
		/// <summary>
		/// Returns null, unlike Android, whose listener service returns the binder that the system
		/// connects to.
		/// </summary>
		public override IBinder OnBind(Intent intent) => null;
	}
}
