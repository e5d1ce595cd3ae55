/*
 * Turns speed readings into a trip state machine that shows a status notification, plays audio
 * cues and can mute the notification and ring streams while a trip is under way. Readings come
 * either from intents that carry a detected activity and its confidence, or from fused location
 * updates. Each reading goes through the Speed setter into SpeedAboveThreshold, which requires
 * several readings in a row before it changes State. The State setter stores the value and calls
 * the matching OnTrip* handler, and those handlers keep trip timestamps and the pause flag in the
 * "global" preferences. When speed rises with no trip running, two Wi-Fi scans about 18 s apart
 * decide between starting a trip and marking public transport. Two timers feed back into the same
 * path: one drops the speed to 0 after 2 minutes without a fast reading, and the other completes
 * the trip after 180 s of waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using AndroidMedia = Android.Media;

using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;

using Java.Lang;

using BravaTra.Droid;
using BravaTra.Droid.Activities;
using BravaTra.Droid.Net;
using BravaTra.Droid.Services;
using BravaTra.Droid.Utils;

namespace com.quavilor.galdebex.services
{
	/// <summary>
	/// Not exported, so it is started only from inside the app, including by the notification
	/// action PendingIntents built in ShowNotification, which carry EXTRA_STATE values.
	/// </summary>
	[Service(Name = "com.quavilor.galdebex.services.BackgroundService", Exported = false)]
	[IntentFilter(new string[] { "com.quavilor.galdebex.services.BackgroundService" })]
	public class BackgroundService :  Service, ISharedPreferencesOnSharedPreferenceChangeListener, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, ILocationListener
	{
		private static readonly string TAG = typeof(BackgroundService).FullName;
		// Static and fetched lazily by MuteAudio and UnmuteAudio, so it is shared by every
		// instance of the service.
		private static AndroidMedia.AudioManager am;

		// EXTRA_STATE carries one of the STATE_* values below. The trip states are routed into the
		// State setter, and the two debug values force a speed reading.
		public const string EXTRA_STATE = "extra_state";
		public const string STATE_TRIP_START = "trip_start";
		public const string STATE_TRIP_PUBLIC_TRANSPORT = "trip_public_transport";
		public const string STATE_TRIP_PAUSE = "trip_pause";
		public const string STATE_TRIP_WAIT = "trip_wait";
		public const string STATE_TRIP_CONTINUE = "trip_continue";
		public const string STATE_TRIP_COMPLETE = "trip_complete";
		public const string STATE_DEBUG_SPEED_BELOW = "debug_speed_below";
		public const string STATE_DEBUG_SPEED_ABOVE = "debug_speed_above";

		// Only STILL, ON_FOOT, BICYCLE and VEHICLE are handled in OnStartCommand. Any other
		// activity leaves the speed untouched.
		public const string EXTRA_ACTIVITY = "extra_activity";
		public const string EXTRA_ACTIVITY_CONFIDENCE = "extra_activity_confidence";

		public const string ACTIVITY_STILL = "activity_still";
		public const string ACTIVITY_TILTING = "activity_tilting";
		public const string ACTIVITY_ON_FOOT = "activity_on_foot";
		public const string ACTIVITY_WALKING = "activity_walking";
		public const string ACTIVITY_RUNNING = "activity_running";
		public const string ACTIVITY_BICYCLE = "activity_bicycle";
		public const string ACTIVITY_VEHICLE = "activity_vehicle";
		public const string ACTIVITY_UNKNOWN = "activity_unknown";

		// SPEED_THRESHOLD is in km/h. LOCATION_UPDATE_TIME, WAIT_TIMEOUT and
		// PUBLIC_TRANSPORT_RECHECK are in seconds and are multiplied by 1000 where they are used.
		// LOCATION_DISTANCE_MOVED is in metres. M_TO_KMH converts Location.Speed from m/s to km/h.
		const int SPEED_THRESHOLD = 10;
		const int LOCATION_UPDATE_TIME = 60;
		const int LOCATION_DISTANCE_MOVED = 10;
		const int WAIT_TIMEOUT = 180;
		const int PUBLIC_TRANSPORT_RECHECK = 15;
		const int NOTIFICATION_ID = 112072;
		const float M_TO_KMH = 3.6f;

		// Counts consecutive readings on the side of the threshold that differs from the last
		// committed value. SpeedAboveThreshold uses these counts to decide when a crossing becomes
		// real.
		private int SpeedBelowThresholdCount = 0;
		private int SpeedAboveThresholdCount = 0;

		// Set by OnTripStart and cleared by MarkTripAsComplete. ShowNotification does nothing
		// while this is false, unless the state is public transport.
		private bool TripActive = false;


		// Re-armed for 2 minutes on each above-threshold reading. If no such reading arrives in
		// that time, OnUpdateSpeedTimeout forces the speed to 0.
		private Timer AboveSpeedThresholdUpdatesTimer;
		// Armed by OnTripWait and cleared by the start, continue and complete paths. When it fires
		// after WAIT_TIMEOUT seconds, the trip is completed.
		private Timer WaitTimeoutTimer;

		// True while a Wi-Fi scan for public transport is pending. OnTripStart, OnTripWait and
		// OnTripContinue stop early while it is set. PublicTransportNetworkFound counts matching
		// scans, from 0 to 1, before it is reset.
		private bool CheckingPublicTransport = false;
		private int PublicTransportNetworkFound = 0;

		private WifiSniffer wifi;

		private GoogleApiClient apiClient;
		private LocationRequest locationRequest;

		private SpeedTrackUtil speedTrackUtil;

		// Null means no trip. Writes go through the State setter, except in OnTripPublicTransport,
		// which writes this field directly.
		private string _state;
		private int _speed;

		private bool _speedAboveThreshold;

		public BackgroundService() {}

		private NotificationManager notificationManager;

		private BackgroundServiceBinder binder;

		// Returns NotSticky when autostart is off. Otherwise it returns Sticky, so a restart by
		// the system arrives with a null intent and only sets up the speed source.
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			if (!ServicesUtil.ShouldAutostart)
			{
				Log.Debug(TAG, "background service could not start");
				return StartCommandResult.NotSticky;
			}

			base.OnStartCommand(intent, flags, startId);

			if (intent != null)
			{
				// The debug values force a reading and return at once, which skips the activity
				// handling, the state handling and the preference listener registration. A value
				// of 11 is one above the threshold.
				switch (intent.GetStringExtra(EXTRA_STATE)) {
					case STATE_DEBUG_SPEED_BELOW:
						Speed = 0;
						return StartCommandResult.Sticky;
					case STATE_DEBUG_SPEED_ABOVE:
						Speed = (SPEED_THRESHOLD + 1);
						return StartCommandResult.Sticky;
				}

				string activity = intent.GetStringExtra(EXTRA_ACTIVITY);
				// A missing confidence reads as -1.
				int confidence = intent.GetIntExtra(EXTRA_ACTIVITY_CONFIDENCE, -1);

				// STILL and ON_FOOT count as a 0 km/h reading. BICYCLE and VEHICLE pick an audio
				// cue and then map their confidence to a speed in OnActivitySpeedChange.
				switch (activity)
				{
					case ACTIVITY_STILL:
						// Still
						AudioUtil.PlayAudio(Resource.Raw.still);
						Speed = 0;
						break;
					case ACTIVITY_ON_FOOT:
						// Walking/On foot
						AudioUtil.PlayAudio(Resource.Raw.walking);
						Speed = 0;
						break;
					case ACTIVITY_BICYCLE:
						// Cue choice only; the speed decision is made separately in
						// OnActivitySpeedChange.
						if (confidence >= 100)
							AudioUtil.PlayAudio(Resource.Raw.cycling100);
						else if (confidence >= 95)
							AudioUtil.PlayAudio(Resource.Raw.cycling95);
						else if (confidence >= 90)
							AudioUtil.PlayAudio(Resource.Raw.cycling90);
						else if (confidence >= 85)
							AudioUtil.PlayAudio(Resource.Raw.cycling85);
						else if (confidence >= 80)
							AudioUtil.PlayAudio(Resource.Raw.cycling80);
						else if (confidence >= 75)
							AudioUtil.PlayAudio(Resource.Raw.cycling75);
						else if (confidence >= 60)
							AudioUtil.PlayAudio(Resource.Raw.cycling60);
						else if (confidence == 0)
							AudioUtil.PlayAudio(Resource.Raw.cycling0);
						else
							AudioUtil.PlayAudio(Resource.Raw.walking);

						// The bicycle flag lowers the cut-off to 50. For example, a confidence of
						// 55 gives Speed 11 here, while a vehicle at 55 gives a reading only in
						// the wait or continue states.
						OnActivitySpeedChange(confidence, true);
						break;
					case ACTIVITY_VEHICLE:
						// A confidence of -1 (the extra is missing), or anything from 1 to 74,
						// falls through to the driving60 cue.
						if (confidence >= 100)
							AudioUtil.PlayAudio(Resource.Raw.driving100);
						else if (confidence >= 95)
							AudioUtil.PlayAudio(Resource.Raw.driving95);
						else if (confidence >= 90)
							AudioUtil.PlayAudio(Resource.Raw.driving90);
						else if (confidence >= 85)
							AudioUtil.PlayAudio(Resource.Raw.driving85);
						else if (confidence >= 80)
							AudioUtil.PlayAudio(Resource.Raw.driving80);
						else if (confidence >= 75)
							AudioUtil.PlayAudio(Resource.Raw.driving75);
						else if (confidence == 0)
							AudioUtil.PlayAudio(Resource.Raw.driving0);
						else if (confidence < 75)
							AudioUtil.PlayAudio(Resource.Raw.driving60);
						// A vehicle confidence of 75 or more always counts as a reading above the
						// threshold.
						OnActivitySpeedChange(confidence);
						break;
				}

				// Trip states go to the State setter. Any other value, including none at all for
				// an activity-only intent, calls SetupSpeedProvider, which returns at once once
				// apiClient is set.
				var new_state = intent.GetStringExtra(EXTRA_STATE);

				switch (new_state)
				{
					case STATE_TRIP_PUBLIC_TRANSPORT:
					case STATE_TRIP_START:
					case STATE_TRIP_WAIT:
					case STATE_TRIP_CONTINUE:
					case STATE_TRIP_COMPLETE:
					case STATE_TRIP_PAUSE:
						State = new_state;
						break;
					default:
						SetupSpeedProvider();
						break;
				}

				if (new_state == STATE_DEBUG_SPEED_BELOW)
				{
					Speed = 0;
				}
				if (new_state == STATE_DEBUG_SPEED_ABOVE)
				{
					Speed = SPEED_THRESHOLD + 1;
				}
			} else
			{
				SetupSpeedProvider();
			}

			// The listener is registered on both preference files, so OnSharedPreferenceChanged
			// receives keys from "global" and from "settings".
			var settingsAudio = Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			var settings = Android.App.Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			settingsAudio.RegisterOnSharedPreferenceChangeListener(this);
			settings.RegisterOnSharedPreferenceChangeListener(this);

			return StartCommandResult.Sticky;
		}

		// Maps a confidence to a two-valued reading: 11 (above the threshold) or 0. Bicycle at 50
		// or more, or any activity at 75 or more, gives 11, and 0 gives 0. Other values give a
		// reading only in the wait or continue states, using a cut-off of 50. Otherwise no reading
		// is made at all; for example, a vehicle at 60 with no trip running changes nothing.
		private void OnActivitySpeedChange(int Confidence, bool bicycle = false)
		{
			if (bicycle && Confidence >= 50)
				Speed = 11;
			else if (Confidence >= 75)
				Speed = 11;
			else if (Confidence == 0)
				Speed = 0;
			else {
				switch (State) {
					case BackgroundService.STATE_TRIP_WAIT:
					case BackgroundService.STATE_TRIP_CONTINUE:
						//Confidence check
						if (Confidence >= 50)
							Speed = 11;
						else
							Speed = 0;
						break;
				}
			}
		}

		// The interval is 120000 ms. Change resets the countdown on every call, so each
		// above-threshold reading pushes the deadline 2 minutes further away.
		private void UpdateSpeedTimer()
		{
			const int Interval = 2 * 60 * 1000;
			if (this.AboveSpeedThresholdUpdatesTimer == null)
			{
				this.AboveSpeedThresholdUpdatesTimer = new Timer(new TimerCallback(this.OnUpdateSpeedTimeout), null, Interval, Interval);
			}
			this.AboveSpeedThresholdUpdatesTimer.Change(Interval, Interval);
		}

		// Runs on a thread-pool thread. Disposing the timer makes the next above-threshold reading
		// create a new one. While above is committed, the first 0 reading only counts, the second
		// commits below and moves an active trip to wait, and the third matches the committed
		// value and clears the above counter.
		private void OnUpdateSpeedTimeout(object state)
		{
			if (this.AboveSpeedThresholdUpdatesTimer != null)
			{
				this.AboveSpeedThresholdUpdatesTimer.Dispose();
				this.AboveSpeedThresholdUpdatesTimer = null;
			}
			this.Speed = 0;

			Speed = 0;
			Speed = 0;
			Speed = 0;
		}

		// When autostart is off, the service stops itself before playing the startup cue.
		public override void OnCreate()
		{
			if (!ServicesUtil.ShouldAutostart)
			{
				this.StopSelf();
				return;
			}

			AudioUtil.PlayAudio(Resource.Raw.startsup);
			
			base.OnCreate();
		}

		// Creates a new binder on every bind. Each binder hands in-process clients this service
		// instance directly.
		public override IBinder OnBind(Intent intent)
		{
			binder = new BackgroundServiceBinder(this);
			return binder;
		}

		public override void OnRebind(Intent intent)
		{
			base.OnRebind(intent);
		}

		public override bool OnUnbind(Intent intent)
		{
			return base.OnUnbind(intent);
		}

		// Unregisters the preference listeners, plays the shutdown cue and disposes both timers.
		// Location updates are removed only when the GPS source was used. The restart broadcast is
		// sent last, and only if autostart is still on.
		public override void OnDestroy()
		{
			var settingsAudio = Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			var settings = Android.App.Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);

			settingsAudio.UnregisterOnSharedPreferenceChangeListener(this);
			settings.UnregisterOnSharedPreferenceChangeListener(this);

			AudioUtil.PlayAudio(Resource.Raw.shuttingdown);

			// A completed trip's notification stays visible after shutdown. Any other trip
			// notification is cancelled, which also unmutes audio.
			if (State != null && State != BackgroundService.STATE_TRIP_COMPLETE)
			{
				HideNotification();
			}

			if (AboveSpeedThresholdUpdatesTimer != null)
			{
				AboveSpeedThresholdUpdatesTimer.Dispose();
				AboveSpeedThresholdUpdatesTimer = null;
			}
			ClearWaitTimeout();

			if (apiClient != null)
			{
				// With activity recognition, apiClient is the client taken from speedTrackUtil,
				// and here it is only disposed.
				if (speedTrackUtil.ServiceType == "gps")
				{
					if (apiClient.IsConnected)
					{
						LocationServices.FusedLocationApi.RemoveLocationUpdates(apiClient, this);
						apiClient.Disconnect();
					}
					locationRequest.Dispose();
					locationRequest = null;
				}

				apiClient.Dispose();
				apiClient = null;
			}

			base.OnDestroy();
			if (ServicesUtil.ShouldAutostart)
			{
				// Sends a broadcast with this restart action, so that a receiver listening for it
				// can start the service again.
				Intent broadcastIntent = new Android.Content.Intent("com.quavilor.fendador.services.BackgroundServiceRestart");
				this.SendBroadcast(broadcastIntent);
			}
		}

		public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
		{
			switch (key) {
				// When the status setting is turned off, the notification is removed at once.
				// Turning it on shows nothing until the next state change.
				case "show_status":
					if (!sharedPreferences.GetBoolean(key, false))
					{
						HideNotification();
					}
					break;
				// Mutes only in the start, wait and continue states. Turning the setting off
				// forces an unmute, because the stored value is already false by then.
				case "mute_audio":
					if (sharedPreferences.GetBoolean(key, false))
					{
						switch (State) {
							case BackgroundService.STATE_TRIP_WAIT:
							case BackgroundService.STATE_TRIP_START:
							case BackgroundService.STATE_TRIP_CONTINUE:
								MuteAudio();
								break;
						}
					} else
					{
						UnmuteAudio(true);
					}
					break;
				// Clearing pause resumes the trip unless it has completed.
				case "user_autoreply_pause":
					if (sharedPreferences.GetBoolean(key, false))
					{
						State = STATE_TRIP_PAUSE;
					} else if (State != STATE_TRIP_COMPLETE)
					{
						State = BackgroundService.STATE_TRIP_CONTINUE;
					}
					break;
				case "user_autoreply_off":
					if (sharedPreferences.GetBoolean(key, false) && State != BackgroundService.STATE_TRIP_COMPLETE)
					{
						HideNotification();
					}
					// Runs whether the flag was set or cleared. The notification is hidden only
					// when the flag is on and the trip has not completed.
					MarkTripAsComplete();
					break;
			}
		}

		// State already holds the new value when this runs. The public transport check catches the
		// case where the sticky State setter refused the change. Otherwise it records the start
		// time in Unix seconds, clears the previous stop time and duration, and tells ReplyService
		// to clear its recipients.
		private void OnTripStart()
		{
			ClearWaitTimeout();

			if (CheckingPublicTransport)
			{
				return;
			}
			if (State == STATE_TRIP_PUBLIC_TRANSPORT)
			{
				return;
			}

			var settings = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			var editor = settings.Edit();
			editor.PutLong("trip_timestamp_start", DateUtil.ToUnixTime(DateTime.Now));
			editor.Remove("trip_timestamp_stop");
			editor.Remove("trip_timestamp_duration");
			editor.PutBoolean("trip_active", true);
			editor.Commit();

			TripActive = true;

			var clearRecipientsIntent = new Intent(Application.Context, typeof(ReplyService));
			clearRecipientsIntent.PutExtra("action", "action_clear_recipients");
			Application.Context.StartService(clearRecipientsIntent);

			AnalyticsUtil.LogEvent(AnalyticsUtil.EVENT_TRIP_START);

			ShowNotification();
		}

		// Cancels any pending public transport check but leaves the wait timer running, so a
		// paused trip can still time out into completion.
		private void OnTripPause()
		{
			CheckingPublicTransport = false;
			PublicTransportNetworkFound = 0;

			UpdatePauseState(true);

			ShowNotification();
		}

		// The timer is armed before the early returns, so a wait while in public transport still
		// completes after 180 s. That is what finally ends the public transport state.
		private void OnTripWait()
		{
			UpdateWaitTimeout();
			if (CheckingPublicTransport)
			{
				return;
			}
			if (State == STATE_TRIP_PUBLIC_TRANSPORT)
			{
				return;
			}

			ShowNotification();
		}

		private void OnTripContinue()
		{
			ClearWaitTimeout();
			if (CheckingPublicTransport)
			{
				return;
			}
			if (State == STATE_TRIP_PUBLIC_TRANSPORT)
			{
				return;
			}

			UpdatePauseState(false);

			ShowNotification();
		}

		// During a transport check or in public transport, the trip is reset without analytics or
		// a notification. Assigning null gets past the sticky public transport value and calls no
		// handler.
		private void OnTripComplete()
		{
			if (CheckingPublicTransport || State == STATE_TRIP_PUBLIC_TRANSPORT)
			{
				CheckingPublicTransport = false;
				PublicTransportNetworkFound = 0;
				State = null;
				ClearWaitTimeout();
				return;
			}

			UpdatePauseState(false);

			AnalyticsUtil.LogEvent(AnalyticsUtil.EVENT_TRIP_COMPLETE);

			ShowNotification();

			MarkTripAsComplete();
		}

		// Logs pause or resume only when the stored flag actually changes, but always writes it.
		private void UpdatePauseState(bool state)
		{
			var sharedPrefs = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			if (state != sharedPrefs.GetBoolean("user_autoreply_pause", false))
			{
				if (state)
				{
					AnalyticsUtil.LogEvent(AnalyticsUtil.EVENT_TRIP_PAUSE);
				} else
				{
					AnalyticsUtil.LogEvent(AnalyticsUtil.EVENT_TRIP_RESUME);
				}
			}
			var editor = sharedPrefs.Edit();
			editor.PutBoolean("user_autoreply_pause", state);
			editor.Commit();
		}

		private void OnTripPublicTransport()
		{
			// ShowNotification sees the public transport state here, plays its cue and removes any
			// status notification. MarkTripAsComplete then stores null. Writing the field directly
			// keeps the setter from dispatching this handler again.
			AnalyticsUtil.LogEvent(AnalyticsUtil.EVENT_TRIP_PUBLIC_TRANSPORT);

			ShowNotification();

			MarkTripAsComplete();
			// MarkTripAsComplete clears the state; public transport stays until the wait timeout
			// completes it.
			_state = STATE_TRIP_PUBLIC_TRANSPORT;
		}

		// Callers do not await this method, so everything up to the delay runs at once and the
		// autoreply check runs about 2 s later. If no start time is stored, it reads as 0, and the
		// duration then equals the stop timestamp.
		private async Task MarkTripAsComplete()
		{
			var sharedPrefs = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			var startTimestamp = sharedPrefs.GetLong("trip_timestamp_start", 0);
			var stopTimestamp = DateUtil.ToUnixTime(DateTime.Now);
			var duration = stopTimestamp - startTimestamp;

			var editor = sharedPrefs.Edit();
			editor.Remove("trip_timestamp_start");
			editor.PutLong("trip_timestamp_stop", stopTimestamp);
			editor.PutLong("trip_timestamp_duration", duration);
			editor.PutBoolean("trip_active", false);
			editor.Commit();

			if (AboveSpeedThresholdUpdatesTimer != null)
			{
				AboveSpeedThresholdUpdatesTimer.Dispose();
				AboveSpeedThresholdUpdatesTimer = null;
			}

			TripActive = false;

			// The setter accepts null even over public transport and runs no handler for it. The
			// counters and the committed flag are reset, so the next trip begins debouncing from
			// below.
			State = null;
			SpeedAboveThresholdCount = 0;
			SpeedBelowThresholdCount = 0;
			_speedAboveThreshold = false;

			if (AboveSpeedThresholdUpdatesTimer != null)
			{
				AboveSpeedThresholdUpdatesTimer.Dispose();
				AboveSpeedThresholdUpdatesTimer = null;
			}

			var clearRecipientsIntent = new Intent(Application.Context, typeof(ReplyService));
			clearRecipientsIntent.PutExtra("action", "action_clear_recipients");
			Application.Context.StartService(clearRecipientsIntent);

			await Task.Delay(2000);

			var settingsGlobal = Application.Context.ApplicationContext.GetSharedPreferences("settings", FileCreationMode.Private);
			if (settingsGlobal.GetBoolean("autoreply", true) == false)
			{
				// With the autoreply setting off, the trip end also sets the off flag in "global"
				// and stops the service.
				editor.PutBoolean("user_autoreply_off", true);
				editor.Commit();
				StopSelf();
			}
		}

		// Replaces any running timer. The callback disposes the timer, so in practice it fires
		// once, 180000 ms after the last wait.
		private void UpdateWaitTimeout()
		{
			ClearWaitTimeout();
			WaitTimeoutTimer = new Timer(OnWaitTimeoutComplete, null, WAIT_TIMEOUT * 1000, WAIT_TIMEOUT * 1000);
		}

		private void ClearWaitTimeout() {
			if (WaitTimeoutTimer != null) {
				WaitTimeoutTimer.Dispose();
				WaitTimeoutTimer = null;
			}
		}

		// Runs on a thread-pool thread and pushes the trip through the complete handler.
		private void OnWaitTimeoutComplete(object state) {
			ClearWaitTimeout();
			State = STATE_TRIP_COMPLETE;
		}

		// The sniffer is created and subscribed only when none exists. With Wi-Fi off, the check
		// counts as finding nothing, which starts a normal trip.
		private void CheckPublicTransportNearby() {
			CheckingPublicTransport = true;

			if (wifi == null) {
				wifi = new WifiSniffer ();
				wifi.OnWifiNetworksFound += OnWifiNetworksFound;
			}

			if (!wifi.WifiEnabled) {
				WifiFound (false);
				return;
			}

			wifi.GetWifiNetworks ();
		}

		// Each SSID is lower-cased and has its spaces removed before it is compared with the
		// single listed name. The loop stops at the first match.
		private void OnWifiNetworksFound(object sender, EventArgs e) {
			List<string> networks = ((WifiSniffer)sender).WiFiNetworks;
			string net = null;
			string result = null;

			for (int i = 0, len = networks.Count; i < len; i++) {
				net = networks[i].ToLowerInvariant ().Replace(" ", string.Empty).Trim ();
				switch (net) {
					case "wifiindetrein":
						result = net;
						break;
				}
				if (result != null) {
					break;
				}
			}

			if (result != null) {
				WifiFound (true, net);
			} else {
				WifiFound (false);
			}
		}

		// Waits 15 s, and then, only if the check is still pending, plays a cue and scans again 3
		// s later. That makes about 18 s between the two scans.
		private async Task RecheckPublicTransport() {
			await Task.Delay(PUBLIC_TRANSPORT_RECHECK * 1000);
			if(CheckingPublicTransport) {
				AudioUtil.PlayAudio(Resource.Raw.public_transport_check);
				await Task.Delay(3000);
				CheckPublicTransportNearby ();
			}
		}

		// The first hit disposes the sniffer and schedules a second scan, and a second hit sets
		// public transport. A miss at either scan starts a normal trip. For example, a hit
		// followed by a miss starts the trip about 18 s after the first detection.
		private void WifiFound(bool Found, string Ssid = null) {
			if (Found) {
				PublicTransportNetworkFound++;
				wifi.Dispose();
				wifi = null;
				if (PublicTransportNetworkFound == 1) {
					RecheckPublicTransport ();
				} else {
					CheckingPublicTransport = false;
					PublicTransportNetworkFound = 0;
					State = STATE_TRIP_PUBLIC_TRANSPORT;
				}
				return;
			} else {
				CheckingPublicTransport = false;
				PublicTransportNetworkFound = 0;
				State = STATE_TRIP_START;
			}
		}

		// Without Play services there is no speed source. RetrieveSpeedCheckResult picks the
		// source. "gps" builds a local client with the location API and connects it, and
		// OnConnected then requests updates. Every other value starts the SpeedTrackUtil service.
		private void SetupSpeedProvider()
		{
			if (!GooglePlayServicesInstalled)
			{
				return;
			}

			if (apiClient != null)
			{
				return;
			}

			this.speedTrackUtil = new SpeedTrackUtil();
			this.speedTrackUtil.ServiceType = this.speedTrackUtil.RetrieveSpeedCheckResult();

			switch (this.speedTrackUtil.ServiceType)
			{
				case "activity_recognition":
					this.speedTrackUtil.OnSpeedServiceConnection += OnSpeedServiceConnection;
					this.speedTrackUtil.OnSpeedServiceConnectionFailed += OnSpeedServiceConnectionFailed;
					this.speedTrackUtil.StartService();
					break;
				case "gps":
					this.apiClient = new GoogleApiClient.Builder(this)
						.AddConnectionCallbacks(this)
						.AddOnConnectionFailedListener(this)
						.AddApi(LocationServices.API)
						.Build();

					this.locationRequest = new LocationRequest();
					this.apiClient.Connect();
					break;
				default:
					this.speedTrackUtil.OnSpeedServiceConnection += OnSpeedServiceConnection;
					this.speedTrackUtil.OnSpeedServiceConnectionFailed += OnSpeedServiceConnectionFailed;
					this.speedTrackUtil.StartService();
					break;
			}
		}

		// Taking the client from speedTrackUtil makes later SetupSpeedProvider calls return early
		// and lets OnDestroy dispose it.
		private void OnSpeedServiceConnection(object sender, EventArgs e) {
			switch (this.speedTrackUtil.ServiceType) {
				case "activity_recognition":
					this.apiClient = this.speedTrackUtil.googleApiClient;
					break;
				case "gps":
					break;
				default:
					break;
			}
		}

		private void OnSpeedServiceConnectionFailed(object sender, EventArgs e) {

		}

		public void OnLocationChanged(Location location)
		{
			// Location.Speed is in m/s and the cast truncates. For example, 3 m/s is 10.8 and
			// becomes 10, which is not above the threshold, while 3.1 m/s is 11.16 and becomes 11,
			// which is above.
			Speed = (int)(location.Speed * M_TO_KMH);
		}

		public void OnConnected(Bundle connectionHint)
		{
			// Only the GPS path builds a request, and OnDestroy clears it.
			if (locationRequest == null) {
				return;
			}

			// Asks for high-accuracy fixes no more and no less often than every 60 s, delivered
			// within 60 s, and only after at least 10 m of movement.
			this.locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
			this.locationRequest.SetInterval(LOCATION_UPDATE_TIME * 1000);
			this.locationRequest.SetFastestInterval(LOCATION_UPDATE_TIME * 1000);
			this.locationRequest.SetMaxWaitTime(LOCATION_UPDATE_TIME * 1000);
			this.locationRequest.SetSmallestDisplacement(LOCATION_DISTANCE_MOVED);

			LocationServices.FusedLocationApi.RequestLocationUpdates(this.apiClient, this.locationRequest, this);
		}

		public void OnDisconnected()
		{

		}

		public void OnConnectionFailed(ConnectionResult result)
		{

		}

		public void OnConnectionSuspended(int cause)
		{

		}

		// Does nothing unless the "mute_audio" setting is on. On API 23 and later, the
		// notification and ring streams are muted through AdjustStreamVolume. Earlier versions use
		// SetStreamMute on any stream that is not already muted.
		private void MuteAudio()
		{
			if (am == null)
			{
				am = (AndroidMedia.AudioManager)this.ApplicationContext.GetSystemService(Context.AudioService);
			}

			var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			if (!settings.GetBoolean("mute_audio", false))
			{
				return;
			}

#pragma warning disable 0618 // This logic is outdated, but is still functional for now.
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				am.AdjustStreamVolume(AndroidMedia.Stream.Notification, AndroidMedia.Adjust.Mute, AndroidMedia.VolumeNotificationFlags.Vibrate);
				am.AdjustStreamVolume(AndroidMedia.Stream.Ring, AndroidMedia.Adjust.Mute, AndroidMedia.VolumeNotificationFlags.Vibrate);
			} else
			{
				if (!am.IsStreamMute(AndroidMedia.Stream.Notification))
				{
					am.SetStreamMute(AndroidMedia.Stream.Notification, true);
				}
				if (!am.IsStreamMute(AndroidMedia.Stream.Ring))
				{
					am.SetStreamMute(AndroidMedia.Stream.Ring, true);
				}
			}
#pragma warning restore 0618
		}

		// Without forced, it unmutes only while the mute setting is on. The forced call comes from
		// the preference handler after the setting has been switched off.
		private void UnmuteAudio(bool forced = false)
		{
			var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);

			if (!forced && !settings.GetBoolean("mute_audio", false))
			{
				return;
			}

			if (am == null)
			{
				am = (AndroidMedia.AudioManager)this.ApplicationContext.GetSystemService(Context.AudioService);
			}


#pragma warning disable 0618 // This logic is outdated, but is still functional for now.
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				am.AdjustStreamVolume(AndroidMedia.Stream.Notification, AndroidMedia.Adjust.Unmute, AndroidMedia.VolumeNotificationFlags.Vibrate);
				am.AdjustStreamVolume(AndroidMedia.Stream.Ring, AndroidMedia.Adjust.Unmute, AndroidMedia.VolumeNotificationFlags.Vibrate);
			} else
			{
				if (am.IsStreamMute(AndroidMedia.Stream.Notification))
				{
					am.SetStreamMute(AndroidMedia.Stream.Notification, false);
				}
				if (am.IsStreamMute(AndroidMedia.Stream.Ring))
				{
					am.SetStreamMute(AndroidMedia.Stream.Ring, false);
				}
			}
#pragma warning restore 0618
		}

		// Shows nothing unless a trip was started or public transport was detected. The audio cue
		// plays even when the status notification is turned off.
		private void ShowNotification()
		{
			if (!TripActive && State != STATE_TRIP_PUBLIC_TRANSPORT)
			{
				return;
			}

			if (notificationManager == null)
			{
				notificationManager = (NotificationManager)GetSystemService(NotificationService);
			}

			int icon = Resource.Drawable.ic_notification;
			var sharedPrefs = Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
			var paused = sharedPrefs.GetBoolean("user_autoreply_pause", false);

			var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			var autoreply_show_notification = settings.GetBoolean("show_status", false);
			bool ongoing = true;
			// This default title remains only for states that no switch case below handles.
			string title = GetText(Resource.String.notification_status_collecting_speed_samples);
			string subtitle = null;
			int color = -1;
			int tone = 0;

			var main = new Intent(this, typeof(Home));
			// Tapping the notification opens Home.
			var mainPending = PendingIntent.GetActivity(Application.Context, NOTIFICATION_ID, main, PendingIntentFlags.OneShot);

			NotificationCompat.Action action = null;

			switch (this.State) {
				case BackgroundService.STATE_TRIP_START:
					// On API 24 and later the status goes into the title. Earlier versions put it
					// in the content text and tint the notification.
					if ((int)Build.VERSION.SdkInt >= 24) {
						title = GetText(Resource.String.notification_status_start);
					} else {
						subtitle = GetText(Resource.String.notification_status_start);
						color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.greenToolbarTint);
					}
					tone = Resource.Raw.activity;

					// Every action PendingIntent targets this service with the same request code
					// and UpdateCurrent, so each rebuild replaces the extras of the one pending
					// intent. Tapping an action re-enters OnStartCommand with the new EXTRA_STATE.
					var pauseIntent = new Intent(this, typeof(BackgroundService));
					pauseIntent.PutExtra(EXTRA_STATE, STATE_TRIP_PAUSE);
					var pausePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, pauseIntent, PendingIntentFlags.UpdateCurrent);
					action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_pause, GetText(Resource.String.notification_action_pause), pausePending).Build();

					// Unmutes at once and mutes again 2 s later, but only if the state is still
					// start by then.
					DelayedMuteAudio();
					break;
				case BackgroundService.STATE_TRIP_WAIT:
					tone = Resource.Raw.waiting;

					var waitIntent = new Intent(this, typeof(BackgroundService));
					// The stored pause flag decides whether waiting offers resume, leading to
					// continue, or pause.
					if (paused)
					{
						if ((int)Build.VERSION.SdkInt >= 24) {
							title = GetText(Resource.String.notification_status_pause);
						} else {
							subtitle = GetText(Resource.String.notification_status_pause);
							color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.redToolbarTint);
						}
						waitIntent.PutExtra(EXTRA_STATE, STATE_TRIP_CONTINUE);
						pausePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, waitIntent, PendingIntentFlags.UpdateCurrent);
						action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_forward, GetText(Resource.String.notification_action_resume), pausePending).Build();
					} else
					{
						if ((int)Build.VERSION.SdkInt >= 24) {
							title = GetText(Resource.String.notification_status_start);
						} else {
							subtitle = GetText(Resource.String.notification_status_start);
							color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.greenToolbarTint);
						}
						waitIntent.PutExtra(EXTRA_STATE, STATE_TRIP_PAUSE);
						pausePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, waitIntent, PendingIntentFlags.UpdateCurrent);
						action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_pause, GetText(Resource.String.notification_action_pause), pausePending).Build();
					}
					break;
				case BackgroundService.STATE_TRIP_CONTINUE:
					tone = Resource.Raw.driving;

					var continueIntent = new Intent(this, typeof(BackgroundService));
					if (paused)
					{
						if ((int)Build.VERSION.SdkInt >= 24) {
							title = GetText(Resource.String.notification_status_pause);
						} else {
							subtitle = GetText(Resource.String.notification_status_pause);
							color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.redToolbarTint);
						}
						continueIntent.PutExtra(EXTRA_STATE, STATE_TRIP_CONTINUE);
						pausePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, continueIntent, PendingIntentFlags.UpdateCurrent);
						action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_forward, GetText(Resource.String.notification_action_resume), pausePending).Build();
					} else
					{
						if ((int)Build.VERSION.SdkInt >= 24) {
							title = GetText(Resource.String.notification_status_start);
						} else {
							subtitle = GetText(Resource.String.notification_status_start);
							color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.greenToolbarTint);
						}
						continueIntent.PutExtra(EXTRA_STATE, STATE_TRIP_PAUSE);
						pausePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, continueIntent, PendingIntentFlags.UpdateCurrent);
						action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_pause, GetText(Resource.String.notification_action_pause), pausePending).Build();
					}
					break;
				case BackgroundService.STATE_TRIP_PAUSE:
					if ((int)Build.VERSION.SdkInt >= 24) {
						title = GetText(Resource.String.notification_status_pause);
					} else {
						subtitle = GetText(Resource.String.notification_status_pause);
						color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.redToolbarTint);
					}
					icon = Resource.Drawable.ic_stat_user_paused;

					var resumeIntent = new Intent(this, typeof(BackgroundService));
					resumeIntent.PutExtra(EXTRA_STATE, STATE_TRIP_CONTINUE);
					var resumePending = PendingIntent.GetService(Application.Context, NOTIFICATION_ID, resumeIntent, PendingIntentFlags.UpdateCurrent);
					action = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stat_user_forward, GetText(Resource.String.notification_action_resume), resumePending).Build();

					ongoing = false;
					tone = Resource.Raw.pausing;
					UnmuteAudio();
					break;
				// Public transport gets only its cue. The notification is removed and no tone
				// plays.
				case BackgroundService.STATE_TRIP_PUBLIC_TRANSPORT:
					AudioUtil.PlayAudio(Resource.Raw.public_transport);
					HideNotification();
					return;
				case BackgroundService.STATE_TRIP_COMPLETE:
					if ((int)Build.VERSION.SdkInt >= 24) {
						title = GetText(Resource.String.notification_status_complete);
					} else {
						subtitle = GetText(Resource.String.notification_status_complete);
						color = ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.orangeToolbarTint);
					}
					icon = Resource.Drawable.ic_stat_user_paused;
					ongoing = false;
					tone = Resource.Raw.completed_trip;
					UnmuteAudio();
					break;
				default:
					break;
			}

			// With the status setting off, no notification is posted, but the tone below still
			// plays.
			if (autoreply_show_notification)
			{
				NotificationCompat.Builder mBuilder =
					new NotificationCompat.Builder(this.ApplicationContext)
					.SetWhen(JavaSystem.CurrentTimeMillis())
					.SetShowWhen(true)
					.SetPriority((int)NotificationPriority.Max)
					.SetContentTitle(title)
					.SetAutoCancel(false)
					.SetVisibility((int)NotificationVisibility.Public)
					.SetSmallIcon(icon)
					.SetDefaults(0)
					.SetContentIntent(mainPending)
					.SetOngoing(ongoing)
					.SetCategory(Notification.CategoryService)
					.SetLocalOnly(true);

				if (color != -1)
					mBuilder.SetColor(color);

				if (subtitle != null)
					mBuilder.SetContentText(subtitle);

				if (action != null)
					mBuilder.AddAction(action);
				
				notificationManager.Notify(NOTIFICATION_ID, mBuilder.Build());
				Log.Debug(TAG, "ShowNotification : " + State + ", title : " + title);
			}

			if (tone != 0)
			{
				AudioUtil.PlayAudio(tone);
			}
		}

		// Also unmutes, but only while the mute setting is on, because the call is not forced.
		private void HideNotification()
		{
			if (notificationManager == null)
			{
				notificationManager = (NotificationManager)GetSystemService(NotificationService);
			}

			UnmuteAudio();

			notificationManager.Cancel(NOTIFICATION_ID);
		}

		private async Task DelayedMuteAudio()
		{
			UnmuteAudio();
			await Task.Delay(2000);
			if (State == BackgroundService.STATE_TRIP_START)
			{
				MuteAudio();
			}
		}

		// Every assignment counts as a reading, even when it repeats the same value. The 2-minute
		// timer is re-armed only for readings above the threshold.
		private int Speed {
			get {
				return _speed;
			}
			set {
				_speed = value;
				SpeedAboveThreshold = (_speed > SPEED_THRESHOLD);
				if (_speed > 0 && SpeedAboveThreshold)
				{
					UpdateSpeedTimer();
				}
			}
		}

		// Commits a crossing only after enough readings in a row: 3 above, or just 1 while
		// waiting, and 2 below. A reading that matches the committed value resets the opposite
		// counter. For example, coming from below, the first two above readings only count and the
		// third commits and changes State.
		private bool SpeedAboveThreshold {
			get {
				return _speedAboveThreshold;
			}
			set {
				if (_speedAboveThreshold == value)
				{
					if (value)
					{
						SpeedBelowThresholdCount = 0;
					} else
					{
						SpeedAboveThresholdCount = 0;
					}
					return;
				}
				if (value)
				{
					SpeedAboveThresholdCount++;
					SpeedBelowThresholdCount = 0;
					if (SpeedAboveThresholdCount < 3 && State != STATE_TRIP_WAIT)
					{
						return;
					}
				} else
				{
					SpeedBelowThresholdCount++;
					SpeedAboveThresholdCount = 0;
					if (SpeedBelowThresholdCount < 2)
					{
						return;
					}
				}
				_speedAboveThreshold = value;
				if (_speedAboveThreshold)
				{
					// Start and continue stay as they are. Wait, pause and public transport go to
					// continue, although in public transport the setter keeps that value and
					// OnTripContinue returns early. Null, which is also the state after a
					// completed trip, triggers the Wi-Fi check.
					switch (State)
					{
						case STATE_TRIP_START:
							break;
						case STATE_TRIP_CONTINUE:
							break;
						case STATE_TRIP_WAIT:
						case STATE_TRIP_PUBLIC_TRANSPORT:
                        case STATE_TRIP_PAUSE:
							State = STATE_TRIP_CONTINUE;
							break;
						case null:
							AudioUtil.PlayAudio(Resource.Raw.public_transport_detection);
							CheckPublicTransportNearby();
							break;
					}
				} else
				{
					// Any active state goes to wait, which arms the 180 s completion timer. In
					// public transport the value stays, but the timer is still armed.
					switch (State)
					{
						case STATE_TRIP_START:
						case STATE_TRIP_PAUSE:
						case STATE_TRIP_CONTINUE:
						case STATE_TRIP_PUBLIC_TRANSPORT:
							State = STATE_TRIP_WAIT;
							break;
						default:
							break;
					}
				}
			}
		}

		// Asks GoogleApiAvailability on each read, and only a Success result counts as installed.
		private bool GooglePlayServicesInstalled {
			get {
				GoogleApiAvailability availability = GoogleApiAvailability.Instance;
				int resultCode = availability.IsGooglePlayServicesAvailable(this);
				if (resultCode == ConnectionResult.Success)
				{
					return true;
				}
				return false;
			}
		}

		// Once the state is public transport, only null can replace it. The matching handler still
		// runs for every non-null value, even when the stored value does not change, and the
		// handlers check the sticky value themselves.
		private string State {
			get {
				return _state;
			}
			set {
				if (_state != STATE_TRIP_PUBLIC_TRANSPORT || value == null) { //Detection of public transit can only be turned off when user doesn't drive anymore
					_state = value;
				}
				switch (value)
				{
					case STATE_TRIP_PUBLIC_TRANSPORT: OnTripPublicTransport(); break;
					case STATE_TRIP_START: OnTripStart(); break;
					case STATE_TRIP_PAUSE: OnTripPause(); break;
					case STATE_TRIP_CONTINUE: OnTripContinue(); break;
					case STATE_TRIP_COMPLETE: OnTripComplete(); break;
					case STATE_TRIP_WAIT: OnTripWait(); break;
				}
			}
		}
	}

	/// <summary>
	/// Hands bound clients the service instance itself, so callers must run in the same process.
	/// </summary>
	public class BackgroundServiceBinder : Binder
	{
		private readonly com.quavilor.galdebex.services.BackgroundService service;

		public BackgroundServiceBinder(com.quavilor.galdebex.services.BackgroundService service)
		{
			this.service = service;
		}

		public com.quavilor.galdebex.services.BackgroundService GetBackgroundService()
		{
			return service;
		}
	}
}
