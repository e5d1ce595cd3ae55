// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res
// namespaces: contexts, intents, receivers, shared preferences, the package manager and resources.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;
using StandIn;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000 }

	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string AudioService = "audio";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string WifiService = "wifi";

		public Context ApplicationContext => Application.Context;
		public virtual Res.Resources Resources => Phone.Current.Resources;
		public PM.PackageManager PackageManager => new PM.PackageManager();
		public string PackageName => Phone.Current.PackageName;

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Phone.Current.Preferences(name);

		public string GetText(int resId) => Resources.GetText(resId);

		public object GetSystemService(string name)
		{
			switch (name)
			{
				case ActivityService: return new ActivityManager();
				case AudioService: return new Media.AudioManager();
				case LocationService: return new Locations.LocationManager();
				case NotificationService: return new NotificationManager();
				case WifiService: return new Net.Wifi.WifiManager();
			}
			// Android's GetSystemService returns null for a service name it does not know, but
			// this stub throws an ArgumentException, and it knows only the five names above.
			throw new ArgumentException("no system service " + name);
		}

		public void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public void StartService(Intent intent) => Phone.Current.StartService(intent);
		public void StopService(Intent intent) => Phone.Current.StopService(intent.Component);
		public void SendBroadcast(Intent intent) => Phone.Current.SendBroadcast(intent);

		public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			Phone.Current.Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (Phone.Current.Receivers.RemoveAll(r => r.Key == receiver) == 0)
				throw new ArgumentException("Receiver not registered: " + receiver);
		}
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// Android's ContextWrapper gives back the context it wraps, but this stub returns the
		/// wrapper itself.
		/// </summary>
		public Context BaseContext => this;
	}

	public class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(Context context, Type type) { Component = type; }
		/// <summary>
		/// Android's copy constructor also copies the flags, but this stub leaves Flags empty on
		/// the copy, so any ClearTop set on the source is lost.
		/// </summary>
		public Intent(Intent other) { Action = other.Action; Component = other.Component; extras = new Dictionary<string, object>(other.extras); }

		public string Action { get; set; }
		public Type Component { get; }
		public ActivityFlags Flags { get; private set; }

		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, object value) { extras[name] = value; return this; }

		public Intent PutExtras(OS.Bundle bundle)
		{
			foreach (var pair in bundle.Values) extras[pair.Key] = pair.Value;
			return this;
		}

		public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
		public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
		public object GetExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;

		public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Component != null ? "cmp=" + Component.Name + " " : "") + "}";
	}

	public class IntentFilter : Java.Lang.Object
	{
		public readonly List<string> Actions = new List<string>();
		public IntentFilter(string action) { Actions.Add(action); }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		long GetLong(string key, long defValue);
		ISharedPreferencesEditor Edit();
		void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
		void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
	}

	public interface ISharedPreferencesOnSharedPreferenceChangeListener
	{
		void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }

	[Flags]
	public enum ConfigChanges { Locale = 4, Orientation = 128, ScreenSize = 1024 }

	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum PackageInfoFlags { MatchAll = 0x20000 }

	public class PackageManager : Java.Lang.Object
	{
		public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
		{
			var phone = Phone.Current;
			var packages = new List<PackageInfo> { GetPackageInfo(phone.PackageName, 0) };
			packages.AddRange(phone.Packages.Select(p => new PackageInfo(p.Key, p.Value)));
			return packages;
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var phone = Phone.Current;
			if (packageName == phone.PackageName)
				return new PackageInfo(packageName, phone.Res.Text("@string/app_name", phone.Language)) { VersionName = phone.VersionName, FirstInstallTime = phone.FirstInstallTime };
			var found = phone.Packages.FirstOrDefault(p => p.Key == packageName);
			if (found.Key == null) throw new NameNotFoundException(packageName);
			return new PackageInfo(found.Key, found.Value);
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		public PackageInfo(string packageName, string label)
		{
			PackageName = packageName;
			ApplicationInfo = new ApplicationInfo { PackageName = packageName, Label = label };
		}

		public string PackageName;
		public string VersionName;
		public long FirstInstallTime;
		public ApplicationInfo ApplicationInfo;
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName;
		internal string Label;

		public string LoadLabel(PackageManager pm) => Label;
		public Drawable LoadIcon(PackageManager pm) => new Drawable(PackageName);
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale { get; set; }
		public int KeyboardHidden { get; set; }
		public void SetLocale(Java.Util.Locale locale) { Locale = locale; }
	}

	public class Resources : Java.Lang.Object
	{
		public Configuration Configuration { get; } = new Configuration();
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public string GetText(int id) => Phone.Current.Res.String(id, Configuration.Locale.Language);
		public string[] GetStringArray(int id) => Phone.Current.Res.StringArray(id, Configuration.Locale.Language);

		public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
		{
			// Android copies the whole configuration and applies the display metrics, but this
			// stub takes only a non-null locale and ignores the metrics and every other field.
			if (config.Locale != null) Configuration.Locale = config.Locale;
		}
	}
}
