// Stand-in for the Xamarin.GooglePlayServices bindings (Basement, Location) and
// Xamarin.Firebase.Analytics: API clients that connect after the phone's state, activity and
// location updates that the phone delivers, and analytics events that the phone records.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.OS;
using StandIn;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
		public const int ApiUnavailable = 16;

		public ConnectionResult(int errorCode) { ErrorCode = errorCode; }
		public int ErrorCode { get; }
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => Phone.Current.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
	}
}

namespace Android.Gms.Common.Apis
{
	public class Api : Java.Lang.Object
	{
		internal readonly Func<Phone, bool> Available;
		internal Api(Func<Phone, bool> available) { Available = available; }
	}

	public class GoogleApiClient : Java.Lang.Object
	{
		internal Api api;
		private IConnectionCallbacks callbacks;
		private IOnConnectionFailedListener failedListener;
		private bool disposed;

		public bool IsConnected { get; private set; }

		/// <summary>Connects on the main thread, as Play services answers, after the phone's state.</summary>
		public void Connect()
		{
			var phone = Phone.Current;
			phone.Main.Post(() =>
			{
				if (disposed) return;
				if (phone.PlayServices && api.Available(phone))
				{
					IsConnected = true;
					callbacks?.OnConnected(null);
				}
				else
				{
					failedListener?.OnConnectionFailed(new Common.ConnectionResult(phone.PlayServices ? Common.ConnectionResult.ApiUnavailable : Common.ConnectionResult.ServiceMissing));
				}
			});
		}

		public void Reconnect() { Disconnect(); Connect(); }
		public void Disconnect() { IsConnected = false; }

		protected override void Dispose(bool disposing)
		{
			disposed = true;
			IsConnected = false;
		}

		public interface IConnectionCallbacks
		{
			void OnConnected(Bundle connectionHint);
			void OnConnectionSuspended(int cause);
		}

		public interface IOnConnectionFailedListener
		{
			void OnConnectionFailed(Common.ConnectionResult result);
		}

		public class Builder : Java.Lang.Object
		{
			private readonly GoogleApiClient client = new GoogleApiClient();

			public Builder(Context context) { }

			/// <summary>
			/// Play services keeps every API that is added, but this stub keeps only the last one,
			/// so a client that adds LocationServices.API and then ActivityRecognition.API is
			/// judged on the second alone.
			/// </summary>
			public Builder AddApi(Api api) { client.api = api; return this; }
			public Builder AddConnectionCallbacks(IConnectionCallbacks callbacks) { client.callbacks = callbacks; return this; }
			public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) { client.failedListener = listener; return this; }
			public GoogleApiClient Build() => client;
		}
	}
}

namespace Android.Gms.Location
{
	using Android.Locations;

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
	}

	public class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;

		/// <summary>
		/// Android stores each of these settings, but in this stub the setters discard their
		/// arguments, so priority, intervals and displacement have no effect on how or when updates
		/// are delivered.
		/// </summary>
		public LocationRequest SetPriority(int priority) => this;
		public LocationRequest SetInterval(long millis) => this;
		public LocationRequest SetFastestInterval(long millis) => this;
		public LocationRequest SetMaxWaitTime(long millis) => this;
		public LocationRequest SetSmallestDisplacement(float meters) => this;
	}

	public class LocationServices
	{
		public static readonly Api API = new Api(phone => phone.LocationAvailable);
		public static readonly IFusedLocationProviderApi FusedLocationApi = new FusedLocationProvider();
	}

	public interface IFusedLocationProviderApi
	{
		void RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener);
		void RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener);
	}

	internal class FusedLocationProvider : IFusedLocationProviderApi
	{
		public void RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener)
		{
			if (!client.IsConnected) throw new InvalidOperationException("GoogleApiClient is not connected yet.");
			var updates = Phone.Current.LocationUpdates;
			if (!updates.Contains(listener)) updates.Add(listener);
		}

		public void RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener)
		{
			Phone.Current.LocationUpdates.Remove(listener);
		}
	}

	public class ActivityRecognition
	{
		public static readonly Api API = new Api(phone => phone.ActivityRecognition);
		public static readonly IActivityRecognitionApi ActivityRecognitionApi = new ActivityRecognitionProvider();
	}

	public interface IActivityRecognitionApi
	{
		void RequestActivityUpdates(GoogleApiClient client, long detectionIntervalMillis, PendingIntent callbackIntent);
		void RemoveActivityUpdates(GoogleApiClient client, PendingIntent callbackIntent);
	}

	internal class ActivityRecognitionProvider : IActivityRecognitionApi
	{
		public void RequestActivityUpdates(GoogleApiClient client, long detectionIntervalMillis, PendingIntent callbackIntent)
		{
			CheckApi(client);
			if (!client.IsConnected) throw new InvalidOperationException("GoogleApiClient is not connected yet.");
			var updates = Phone.Current.ActivityUpdates;
			if (!updates.Contains(callbackIntent)) updates.Add(callbackIntent);
		}

		public void RemoveActivityUpdates(GoogleApiClient client, PendingIntent callbackIntent)
		{
			CheckApi(client);
			Phone.Current.ActivityUpdates.Remove(callbackIntent);
		}

		/// <summary>As Play services does, refuses a client built without the activity recognition API.</summary>
		private static void CheckApi(GoogleApiClient client)
		{
			if (client.api != ActivityRecognition.API) throw new ArgumentException("GoogleApiClient is not configured to use the ActivityRecognition API.");
		}
	}

	public class DetectedActivity : Java.Lang.Object
	{
		public const int InVehicle = 0;
		public const int OnBicycle = 1;
		public const int OnFoot = 2;
		public const int Still = 3;
		public const int Unknown = 4;
		public const int Tilting = 5;
		public const int Walking = 7;
		public const int Running = 8;

		public DetectedActivity(int type, int confidence) { Type = type; Confidence = confidence; }
		public int Type { get; }
		public int Confidence { get; }
	}

	public class ActivityRecognitionResult : Java.Lang.Object
	{
		internal const string Extra = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";

		public ActivityRecognitionResult(DetectedActivity mostProbable) { MostProbableActivity = mostProbable; }
		public DetectedActivity MostProbableActivity { get; }

		public static bool HasResult(Intent intent) => intent?.GetExtra(Extra) is ActivityRecognitionResult;
		public static ActivityRecognitionResult ExtractResult(Intent intent) => intent.GetExtra(Extra) as ActivityRecognitionResult;
	}
}

namespace Firebase.Analytics
{
	public class FirebaseAnalytics : Java.Lang.Object
	{
		/// <summary>
		/// Firebase hands back one shared instance, but this stub builds a new one on each call;
		/// the enabled flag lives on the phone, so every instance sees the same setting.
		/// </summary>
		public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();

		public void SetAnalyticsCollectionEnabled(bool enabled) { Phone.Current.AnalyticsEnabled = enabled; }

		public void LogEvent(string name, Bundle parameters)
		{
			var phone = Phone.Current;
			if (!phone.AnalyticsEnabled) return;
			// Firebase accepts a null parameter bundle, but this stub reads parameters.Values and
			// throws a NullReferenceException when no bundle is passed.
			phone.Record("analytics: " + name + string.Concat(parameters.Values.Select(p => " " + p.Key + "=" + p.Value)));
		}

		public class Param
		{
			public const string ContentType = "content_type";
			public const string ItemId = "item_id";
			public const string Value = "value";
		}

		public class Event
		{
			public const string SelectContent = "select_content";
		}
	}
}
