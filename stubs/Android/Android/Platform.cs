// Stand-in for the rest of Mono.Android that the app calls: Android.OS, Android.Util,
// Android.Media, Android.Net.Wifi, Android.Locations, Android.Provider, Android.Runtime,
// Android.Graphics.Drawables, Android.Manifest, Android.Resource, Java.Lang, Java.Util, Java.IO
// and Org.Json. Build, display, memory and storage figures are the stand-in phone's own or this
// machine's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;
using StandIn;

namespace Android
{
	public class Manifest
	{
		public class Permission
		{
			public const string ProcessOutgoingCalls = "android.permission.PROCESS_OUTGOING_CALLS";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string ReadSms = "android.permission.READ_SMS";
			public const string ReceiveSms = "android.permission.RECEIVE_SMS";
			public const string SendSms = "android.permission.SEND_SMS";
		}
	}

	public class Resource
	{
		public class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.OS
{
	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }

	public class Bundle : Java.Lang.Object
	{
		internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

		public void PutString(string key, string value)
		{
			Values.RemoveAll(p => p.Key == key);
			Values.Add(new KeyValuePair<string, object>(key, value));
		}
	}

	public enum BuildVersionCodes { }

	public static class Build
	{
		public static string Brand => "standin";
		public static string Model => "Stand-in Phone";
		public static string Manufacturer => "StandIn";
		public static string Product => "standin_phone";
		public static string CpuAbi => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? "arm64-v8a" : "x86_64";
		public static string CpuAbi2 => "";
		public static string Display => "STANDIN." + VERSION.Sdk;
		public static string Bootloader => "unknown";
		public static string Serial => "unknown";

		public static class VERSION
		{
			private static readonly Dictionary<int, string> Releases = new Dictionary<int, string>
			{
				{ 21, "5.0" }, { 22, "5.1" }, { 23, "6.0" }, { 24, "7.0" }, { 25, "7.1.1" }, { 26, "8.0.0" }, { 27, "8.1.0" }, { 28, "9" }, { 29, "10" },
			};

			public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Current.Sdk;
			public static string Sdk => Phone.Current.Sdk.ToString();
			/// <summary>
			/// An SDK level outside 21 to 29 has no entry in the table, so Release falls back to
			/// the level itself: for SDK 30, Release gives "30" rather than a version name.
			/// </summary>
			public static string Release => Releases.TryGetValue(Phone.Current.Sdk, out var release) ? release : Sdk;
		}
	}

	public static class Environment
	{
		public static Java.IO.File DataDirectory => new Java.IO.File(Phone.Current.DataDir);
		/// <summary>
		/// Android's getter only names the directory, but this stub creates the directory on each
		/// read.
		/// </summary>
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.Current.DataDir, "sdcard")).FullName);
		/// <summary>
		/// The state is fixed at "mounted" whatever the phone is set to, unlike Android.
		/// </summary>
		public static string ExternalStorageState => "mounted";
	}

	/// <summary>Storage figures of the file system that holds the path, read from this machine.</summary>
	public class StatFs : Java.Lang.Object
	{
		private readonly DriveInfo drive;
		public StatFs(string path) { drive = new DriveInfo(path); }
		public long TotalBytes => drive.TotalSize;
		public long AvailableBytes => drive.AvailableFreeSpace;
	}
}

namespace Android.Util
{
	/// <summary>logcat: to standard error.</summary>
	public static class Log
	{
		private static int Write(string level, string tag, string msg) { Console.Error.WriteLine(level + "/" + tag + ": " + msg); return 0; }
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Warn(string tag, string msg) => Write("W", tag, msg);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// The size is fixed at 1080 by 1920, unlike Android, which reports the real screen.
		/// </summary>
		public int WidthPixels => 1080;
		public int HeightPixels => 1920;

		public override string ToString() => "DisplayMetrics{density=2.625, width=" + WidthPixels + ", height=" + HeightPixels + ", scaledDensity=2.625, xdpi=420.0, ydpi=420.0}";
	}
}

namespace Android.Media
{
	public enum Stream { Ring = 2, Notification = 5 }
	public enum Adjust { Mute = -100, Unmute = 100 }

	[Flags]
	public enum VolumeNotificationFlags { Vibrate = 16 }

	public class AudioManager : Java.Lang.Object
	{
		public void AdjustStreamVolume(Stream stream, Adjust direction, VolumeNotificationFlags flags)
		{
			// Android also raises, lowers and toggles the volume and acts on the flags, but this
			// stub handles only Mute and Unmute and ignores every other direction and the flags.
			if (direction == Adjust.Mute || direction == Adjust.Unmute) Phone.Current.SetMuted(stream.ToString(), direction == Adjust.Mute);
		}

		public bool IsStreamMute(Stream stream) => Phone.Current.MutedStreams.Contains(stream.ToString());
		public void SetStreamMute(Stream stream, bool state) => Phone.Current.SetMuted(stream.ToString(), state);
	}

	public class MediaPlayer : Java.Lang.Object
	{
		private string sound;
		public event EventHandler Completion;

		public static MediaPlayer Create(Context context, int resid)
		{
			var res = Phone.Current.Res;
			res.File(resid);
			return new MediaPlayer { sound = res.Name(resid) };
		}

		/// <summary>The phone records the sound as played; it completes at once.</summary>
		public void Start()
		{
			Phone.Current.Record("audio: " + sound);
			Completion?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Android refuses to start a player once it has been released, but this stub's Release
		/// does nothing, so the player keeps working.
		/// </summary>
		public void Release() { }
	}
}

namespace Android.Net.Wifi
{
	public class ScanResult : Java.Lang.Object
	{
		public string Ssid;
	}

	public class WifiManager : Java.Lang.Object
	{
		public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

		public bool IsWifiEnabled => Phone.Current.Wifi;

		/// <summary>Scans the networks in range; the results are broadcast when ready.</summary>
		public bool StartScan()
		{
			var phone = Phone.Current;
			if (!phone.Wifi) return false;
			phone.SendBroadcast(new Intent(ScanResultsAvailableAction));
			return true;
		}

		public IList<ScanResult> ScanResults => Phone.Current.Wifi ? Phone.Current.Ssids.Select(s => new ScanResult { Ssid = s }).ToList() : new List<ScanResult>();
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public float Speed { get; set; }
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		/// <summary>
		/// Android reports other providers such as network as well, but this stub gives false for
		/// any provider but "gps".
		/// </summary>
		public bool IsProviderEnabled(string provider) => provider == GpsProvider && Phone.Current.Gps;
	}
}

namespace Android.Provider
{
	public class Telephony
	{
		public class Sms
		{
			public static string GetDefaultSmsPackage(Context context) => Phone.Current.DefaultSms;
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable(string name) { Name = name; }
		internal string Name { get; }
	}
}

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public interface ICharSequence { }

	public class String : Object, ICharSequence
	{
		private readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() => value;
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; }
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale(string language) : this(language, "") { }

		public Locale(string language, string country)
		{
			Language = language.ToLowerInvariant();
			Country = country.ToUpperInvariant();
		}

		public string Language { get; }
		public string Country { get; }

		/// <summary>The locale of the running app's process.</summary>
		public static Locale Default
		{
			get => Phone.Current.DefaultLocale;
			set => Phone.Current.DefaultLocale = value;
		}

		public static Locale ForLanguageTag(string tag)
		{
			// Java accepts only '-' as a separator and reads script subtags, but this stub also
			// splits on '_' and takes the second part as the country: "zh-Hant-TW" gives country
			// "HANT".
			var parts = tag.Split('-', '_');
			return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
		}

		public string ToLanguageTag() => Country.Length > 0 ? Language + "-" + Country : Language;
		public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
	}

	public class Date : Java.Lang.Object
	{
		private readonly DateTimeOffset time;
		public Date(long milliseconds) { time = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).ToLocalTime(); }

		/// <summary>As Java writes it: "Sun Dec 13 20:40:39 UTC 2026".</summary>
		public override string ToString()
		{
			var zone = TimeZoneInfo.Local.Id == "Etc/UTC" || TimeZoneInfo.Local.BaseUtcOffset == TimeSpan.Zero ? "UTC" : "GMT" + time.ToString("zzz", CultureInfo.InvariantCulture);
			return time.ToString("ddd MMM dd HH:mm:ss ", CultureInfo.InvariantCulture) + zone + time.ToString(" yyyy", CultureInfo.InvariantCulture);
		}
	}
}

namespace Org.Json
{
	/// <summary>Writes its values in the order put, as Android's JSONObject does.</summary>
	public class JSONObject : Java.Lang.Object
	{
		private readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

		public JSONObject Put(string name, object value)
		{
			// Android keeps a replaced key in its first place, removes the key when the value is
			// null, and throws for NaN or infinite numbers. This stub moves a replaced key to the
			// end, stores null and writes it as null, and accepts any number.
			values.RemoveAll(p => p.Key == name);
			values.Add(new KeyValuePair<string, object>(name, value));
			return this;
		}

		public override string ToString()
		{
			var json = new StringBuilder("{");
			foreach (var pair in values)
			{
				if (json.Length > 1) json.Append(',');
				json.Append(Quote(pair.Key)).Append(':').Append(Value(pair.Value));
			}
			return json.Append('}').ToString();
		}

		private static string Value(object value)
		{
			switch (value)
			{
				case null: return "null";
				case bool b: return b ? "true" : "false";
				case double d: return d == Math.Floor(d) && !double.IsInfinity(d) ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
				case int _:
				case long _: return Convert.ToString(value, CultureInfo.InvariantCulture);
				// Android writes float, short, byte and other numbers as JSON numbers, but here
				// they fall to the default case and are written as quoted strings.
				default: return Quote(value.ToString());
			}
		}

		private static string Quote(string s)
		{
			var quoted = new StringBuilder("\"");
			foreach (var c in s)
			{
				switch (c)
				{
					case '"': quoted.Append("\\\""); break;
					case '\\': quoted.Append("\\\\"); break;
					case '/': quoted.Append("\\/"); break;
					case '\n': quoted.Append("\\n"); break;
					default: if (c < ' ') quoted.Append("\\u").Append(((int)c).ToString("x4")); else quoted.Append(c); break;
				}
			}
			return quoted.Append('"').ToString();
		}
	}
}
