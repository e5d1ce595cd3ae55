// Stand-in phone: the host state of the stand-in Android platform (settable device state, the
// app's activities, services, receivers, preferences, notifications, sounds and analytics) and the
// calls that act on it, used by stubs/Device and by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace StandIn
{
	public class Phone
	{
		private static readonly AsyncLocal<Phone> bound = new AsyncLocal<Phone>();
		[ThreadStatic] private static Phone mainThreadOf;
		private static Phone latest;

		/// <summary>The phone that the calling code runs on: the one whose main thread, timer or task this is, else the newest.</summary>
		public static Phone Current => mainThreadOf ?? bound.Value ?? latest;

		internal static void Bind(Phone phone) { mainThreadOf = bound.Value = phone; }

		public readonly string DataDir;
		public readonly Assembly App;
		public readonly MainThread Main;
		public readonly AppResources Res;
		public readonly string PackageName;
		public readonly string VersionName;
		public readonly long FirstInstallTime;
		public readonly HashSet<string> DeclaredPermissions;
		public Application AppContext { get; private set; }
		public Android.Content.Res.Resources Resources { get; private set; }
		public Java.Util.Locale DefaultLocale;

		// Device state, each settable with Set.
		public string Locale = "en-US";
		public int Sdk = 27;
		public bool Gps = true, NotificationAccess, Wifi = true, PlayServices = true, ActivityRecognition = true, LocationAvailable = true;
		public readonly List<KeyValuePair<string, string>> Packages = new List<KeyValuePair<string, string>>
		{
			new KeyValuePair<string, string>("com.android.phone", "Phone"),
			new KeyValuePair<string, string>("com.google.android.apps.messaging", "Messages"),
		};
		public string DefaultSms = "com.google.android.apps.messaging";
		public readonly HashSet<string> Permissions = new HashSet<string>();
		public readonly List<string> Ssids = new List<string>();

		// What the app has done to the phone.
		public readonly List<Activity> Stack = new List<Activity>();
		public string SystemScreen;
		public bool InBackground;
		public Android.Support.V7.App.AlertDialog Dialog;
		public readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
		public readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
		public readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
		public readonly List<PendingIntent> PendingIntents = new List<PendingIntent>();
		public readonly List<PendingIntent> ActivityUpdates = new List<PendingIntent>();
		public readonly List<ILocationListener> LocationUpdates = new List<ILocationListener>();
		public readonly HashSet<string> MutedStreams = new HashSet<string>();
		public bool AnalyticsEnabled = true;
		public readonly List<string> Events = new List<string>();
		public readonly List<Exception> Crashes = new List<Exception>();
		public Action<string> Output = line => { };
		private readonly Dictionary<string, Preferences> preferences = new Dictionary<string, Preferences>();
		private int startId;
		private bool restoring;

		/// <summary>Installs the app on a phone whose data lives in dataDir; Boot starts it.</summary>
		public Phone(string dataDir, Assembly app)
		{
			DataDir = Path.GetFullPath(dataDir);
			App = app;
			var appDir = Path.GetDirectoryName(app.Location);
			var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
			Res = new AppResources(app.GetType(designer.FullName, true), Path.Combine(appDir, "Resources"));
			var manifest = XDocument.Load(Path.Combine(appDir, "Properties", "AndroidManifest.xml")).Root;
			PackageName = (string)manifest.Attribute("package");
			VersionName = (string)manifest.Attribute(AppResources.AndroidNs + "versionName");
			DeclaredPermissions = new HashSet<string>(manifest.Elements("uses-permission").Select(e => (string)e.Attribute(AppResources.AndroidNs + "name")));
			var installed = Path.Combine(DataDir, "first_install_time");
			Directory.CreateDirectory(DataDir);
			if (!File.Exists(installed))
				File.WriteAllText(installed, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
			FirstInstallTime = long.Parse(File.ReadAllText(installed));
			latest = this;
			Main = new MainThread(this);
			// The phone keeps its own settings from one run to the next.
			var device = Path.Combine(DataDir, "device_settings");
			restoring = true;
			if (File.Exists(device))
				foreach (var line in File.ReadAllLines(device).Select(l => l.Split(new[] { ' ' }, 2)))
					Set(line[0], line[1]);
			restoring = false;
		}

		public string Language => Resources.Configuration.Locale.Language;

		/// <summary>Starts the app's process and its launcher activity, as a tap on its icon does.</summary>
		public void Boot()
		{
			Main.Invoke(() =>
			{
				DefaultLocale = Java.Util.Locale.ForLanguageTag(Locale);
				Resources = new Android.Content.Res.Resources();
				Resources.Configuration.Locale = DefaultLocale;
				AppContext = new Application();
				var launcher = App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				StartActivity(new Intent(AppContext, launcher));
				var sticky = Path.Combine(DataDir, "sticky_services");
				if (File.Exists(sticky))
					foreach (var name in File.ReadAllLines(sticky))
						StartService(App.GetType(name), null);
			});
			Main.Settle();
		}

		public void Shutdown()
		{
			Main.Stop();
		}

		public void Record(string line)
		{
			lock (Events) Events.Add(line);
			Output(line);
		}

		/// <summary>
		/// An uncaught exception is only recorded, and the main thread goes on with its queue,
		/// unlike Android, which ends the app's process.
		/// </summary>
		internal void Crash(Exception e)
		{
			lock (Crashes) Crashes.Add(e);
			Record("the app crashed: " + e);
		}

		/// <summary>Runs a step on the main thread, then lets what it queued run.</summary>
		public void Do(Action action)
		{
			Main.Invoke(action);
			Main.Settle();
		}

		// Activities

		public Activity Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

		internal void StartActivity(Intent intent)
		{
			Main.Post(() =>
			{
				if (intent.Component == null)
				{
					Top?.Hide();
					SystemScreen = intent.Action;
					Record("system screen opened: " + intent.Action);
					return;
				}
				var previous = InBackground ? null : Top;
				previous?.Pause();
				// Every start pushes a new instance, because launch modes and the intent's flags
				// are not consulted, unlike Android.
				var activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				Stack.Add(activity);
				InBackground = false;
				activity.Create();
				activity.Show();
				previous?.Hide();
			});
		}

		internal void Finish(Activity activity)
		{
			Main.Post(() =>
			{
				if (!Stack.Contains(activity)) return;
				var wasTop = activity == Top;
				if (wasTop) activity.Pause();
				Stack.Remove(activity);
				if (wasTop && !InBackground && SystemScreen == null) Top?.Show();
				activity.Destroy();
			});
		}

		internal void MoveTaskToBack()
		{
			Top?.Hide();
			InBackground = true;
			Record("the app moved to the background");
		}

		// Services and broadcasts

		internal void StartService(Intent intent) => StartService(intent.Component, intent);

		/// <summary>Starts the service once and hands it the intent; a null intent is the system's restart of a sticky service.</summary>
		private void StartService(Type type, Intent intent)
		{
			// No check is made for Android 8 and later, where starting a service while the app is
			// in the background throws IllegalStateException.
			Main.Post(() =>
			{
				if (!Services.TryGetValue(type, out var service))
				{
					service = (Service)Activator.CreateInstance(type);
					Services[type] = service;
					Record("service started: " + type.Name);
					service.OnCreate();
				}
				Sticky(type, service.OnStartCommand(intent, 0, ++startId) == StartCommandResult.Sticky);
			});
		}

		internal void StopService(Type type)
		{
			Main.Post(() =>
			{
				Sticky(type, false);
				if (!Services.Remove(type, out var service)) return;
				Record("service stopped: " + type.Name);
				service.OnDestroy();
			});
		}

		// The system restarts a sticky service when the app's process starts again.
		private void Sticky(Type type, bool sticky)
		{
			var file = Path.Combine(DataDir, "sticky_services");
			var names = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
			names.Remove(type.FullName);
			if (sticky) names.Add(type.FullName);
			File.WriteAllLines(file, names);
		}

		internal void SendBroadcast(Intent intent)
		{
			Main.Post(() =>
			{
				foreach (var pair in Receivers.ToList())
					if (pair.Value.Actions.Contains(intent.Action))
						pair.Key.OnReceive(AppContext, intent);
				// Manifest receivers get every matching action whatever Sdk is set to, while from
				// Android 8 most implicit broadcasts no longer reach them.
				foreach (var type in App.GetTypes())
					if (type.GetCustomAttribute<BroadcastReceiverAttribute>() != null
						&& type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
						((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(AppContext, intent);
			});
		}

		public ISharedPreferences Preferences(string name)
		{
			lock (preferences)
			{
				if (!preferences.TryGetValue(name, out var prefs))
					preferences[name] = prefs = new Preferences(this, Path.Combine(DataDir, "shared_prefs", name + ".xml"));
				return prefs;
			}
		}

		internal void SetMuted(string stream, bool muted)
		{
			lock (MutedStreams)
				if (!(muted ? MutedStreams.Add(stream) : MutedStreams.Remove(stream))) return;
			Record((muted ? "stream muted: " : "stream unmuted: ") + stream);
		}

		/// <summary>True when the app declares a notification listener, so that the notification-access setting can name it.</summary>
		public bool HasNotificationListener => App.GetTypes().Any(t =>
			t.GetCustomAttribute<ServiceAttribute>()?.Permission == "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE"
			&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("android.service.notification.NotificationListenerService")));

		// Commands of the user and of the phone's owner

		public View Find(string id, int n = 1)
		{
			var viewId = Res.Id("id", id);
			var found = Visible(Top?.ContentView).Where(v => v.Id == viewId).Skip(n - 1).FirstOrDefault();
			if (found == null || InBackground || SystemScreen != null) throw new InvalidOperationException("no view " + id + (n > 1 ? "#" + n : "") + " on the screen");
			return found;
		}

		private static IEnumerable<View> Visible(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible) yield break;
			yield return view;
			if (view is ViewGroup group)
				foreach (var child in group.Children.ToList())
					foreach (var v in Visible(child))
						yield return v;
		}

		private Android.Support.V4.Widget.DrawerLayout OpenDrawer => Visible(Top?.ContentView).OfType<Android.Support.V4.Widget.DrawerLayout>().FirstOrDefault(d => d.IsOpen);

		public void Tap(string id, int n = 1)
		{
			Do(() =>
			{
				var view = Find(id, n);
				while (!view.Clickable && view.Parent != null) view = view.Parent;
				if (!view.Enabled) throw new InvalidOperationException(id + " is disabled");
				view.PerformClick();
			});
		}

		public void Type(string id, string text)
		{
			Do(() => ((TextView)Find(id)).Text = text);
		}

		public void Menu(string id)
		{
			Do(() =>
			{
				if (id == "home")
				{
					Top.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, null));
					return;
				}
				var drawer = OpenDrawer;
				var nav = drawer?.Children.OfType<Android.Support.Design.Widget.NavigationView>().FirstOrDefault();
				if (nav == null) throw new InvalidOperationException("no open menu on the screen");
				nav.Select(Res.Id("id", id));
			});
		}

		public void DialogButton(bool positive)
		{
			Do(() =>
			{
				if (Dialog == null) throw new InvalidOperationException("no dialog on the screen");
				var dialog = Dialog;
				Dialog = null;
				dialog.Press(positive);
			});
		}

		public void Back()
		{
			Do(() =>
			{
				var drawer = OpenDrawer;
				if (Dialog != null) Dialog = null;
				else if (SystemScreen != null) { SystemScreen = null; Top?.Show(); }
				else if (InBackground || Top == null) return;
				else if (drawer != null) drawer.CloseDrawers();
				else Top.OnBackPressed();
			});
		}

		/// <summary>Opens one of the app's activities by class name; an app in the background comes to the front first.</summary>
		public void Start(string name)
		{
			var type = App.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract)
				?? throw new InvalidOperationException("the app has no activity " + name);
			Do(() =>
			{
				SystemScreen = null;
				if (InBackground && Top != null) { InBackground = false; Top.Show(); }
				if (Top?.GetType() != type) StartActivity(new Intent(AppContext, type));
			});
		}

		/// <summary>Changes the phone's state.</summary>
		public void Set(string key, string value)
		{
			bool on = value == "on" || value == "true";
			Do(() =>
			{
				switch (key)
				{
					case "locale":
						Locale = value;
						// Only the configuration's locale changes here, while Android would also
						// recreate the running activities so that they reload their texts.
						if (Resources != null) Resources.Configuration.Locale = DefaultLocale = Java.Util.Locale.ForLanguageTag(value);
						break;
					case "sdk": Sdk = int.Parse(value); break;
					case "gps": Gps = on; break;
					case "notification_access":
						if (on && !HasNotificationListener) throw new InvalidOperationException("the app has no notification listener to grant access to");
						NotificationAccess = on;
						break;
					case "install":
						var parts = value.Split(new[] { ' ' }, 2);
						Packages.RemoveAll(p => p.Key == parts[0]);
						Packages.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : parts[0]));
						break;
					case "uninstall": Packages.RemoveAll(p => p.Key == value); break;
					case "default_sms": DefaultSms = value; break;
					case "permission":
						var permission = value.Split(' ')[0];
						if (!permission.Contains('.')) permission = "android.permission." + permission;
						// Revoking a granted permission leaves the app running here, while Android
						// ends the app's process when a permission is revoked in settings.
						if (value.EndsWith(" off")) Permissions.Remove(permission); else Permissions.Add(permission);
						break;
					case "wifi": Wifi = on; break;
					case "ssids":
						Ssids.Clear();
						Ssids.AddRange(value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
						break;
					case "play_services": PlayServices = on; break;
					case "activity_recognition": ActivityRecognition = on; break;
					case "location": LocationAvailable = on; break;
					default: throw new InvalidOperationException("unknown setting " + key);
				}
			});
			if (!restoring) File.AppendAllLines(Path.Combine(DataDir, "device_settings"), new[] { key + " " + value });
		}

		private static readonly string[] ActivityTypes = { "vehicle", "bicycle", "onfoot", "still", "unknown", "tilting", "", "walking", "running" };

		/// <summary>Activity recognition reports what the user is doing, to the updates that the app requested.</summary>
		public void ReportActivity(string type, int confidence)
		{
			var code = Array.IndexOf(ActivityTypes, type);
			if (code < 0 || type == "") throw new InvalidOperationException("unknown activity " + type);
			Do(() =>
			{
				if (!PlayServices || !ActivityRecognition) return;
				foreach (var pending in ActivityUpdates.ToList())
				{
					var intent = new Intent(pending.Intent);
					intent.PutExtra(ActivityRecognitionResult.Extra, new ActivityRecognitionResult(new DetectedActivity(code, confidence)));
					pending.Send(intent);
				}
			});
		}

		/// <summary>A location fix with that speed in m/s, to the location updates that the app requested.</summary>
		public void ReportLocation(float speed)
		{
			Do(() =>
			{
				if (!PlayServices || !LocationAvailable || !Gps) return;
				foreach (var listener in LocationUpdates.ToList())
					listener.OnLocationChanged(new Android.Locations.Location { Speed = speed });
			});
		}

		public void PressNotification(string action)
		{
			Do(() =>
			{
				var found = Notifications.Values.SelectMany(n => n.Actions).FirstOrDefault(a => string.Equals(a.Title, action, StringComparison.OrdinalIgnoreCase))
					?? throw new InvalidOperationException("no notification action " + action);
				found.Intent.Send(null);
			});
		}

		public void StopService(string name)
		{
			Do(() =>
			{
				var type = Services.Keys.FirstOrDefault(t => t.Name == name) ?? throw new InvalidOperationException(name + " is not running");
				StopService(type);
			});
		}

		public void Wait(double seconds)
		{
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
			Main.Settle();
		}

		// What the phone shows

		public string Screen()
		{
			string text = null;
			Main.Invoke(() => text = ScreenText());
			return text;
		}

		private string ScreenText()
		{
			if (SystemScreen != null) return "system screen: " + SystemScreen + " (back returns to the app)";
			if (InBackground || Top == null) return "the phone's home screen (the app is not in front)";
			var activity = Top;
			var text = new StringBuilder();
			text.AppendLine("== " + activity.GetType().Name + ": " + Title(activity) + (activity.Window.Fullscreen ? " (full screen)" : "") + " ==");
			Describe(activity.ContentView, 0, text);
			foreach (var nav in OpenDrawer?.Children.OfType<Android.Support.Design.Widget.NavigationView>() ?? Enumerable.Empty<Android.Support.Design.Widget.NavigationView>())
					text.AppendLine("drawer open: " + string.Join(", ", nav.Menu.Items.Select(i => Res.Name(i.ItemId) + " '" + i.TitleFormatted + "'")));
			if (Dialog != null) text.AppendLine(Dialog.ToString());
			return text.ToString().TrimEnd();
		}

		public string Title(Activity activity)
		{
			var toolbar = Visible(activity.ContentView).OfType<Android.Support.V7.Widget.Toolbar>().FirstOrDefault();
			if (!string.IsNullOrEmpty(toolbar?.Title)) return toolbar.Title;
			return Res.Text(activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label, Language);
		}

		private void Describe(View view, int depth, StringBuilder text)
		{
			if (view == null || view.Visibility != ViewStates.Visible) return;
			var line = view.Describe();
			if (view.Id != View.NoId || line.Length > 0)
			{
				text.Append(new string(' ', depth * 2)).Append(view.Id != View.NoId ? Res.Name(view.Id) : "-").Append(' ').Append(view.GetType().Name).AppendLine(line);
				depth++;
			}
			if (view is ViewGroup group)
				foreach (var child in group.Children)
					Describe(child, depth, text);
		}

		public string NotificationsText()
		{
			lock (Notifications)
				return Notifications.Count == 0 ? "no notifications" : string.Join("\n", Notifications.Values.Select(n => n.ToString()));
		}

		public string PreferencesText(string name)
		{
			if (name == null)
			{
				var folder = Path.Combine(DataDir, "shared_prefs");
				var names = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n) : Enumerable.Empty<string>();
				return string.Join("\n", names.Select(n => PreferencesText(n)));
			}
			var prefs = Preferences(name);
			return "[" + name + "]" + string.Concat(prefs.All.OrderBy(p => p.Key).Select(p => "\n  " + p.Key + " = " + (p.Value is bool b ? (b ? "true" : "false") : Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}
	}
}
