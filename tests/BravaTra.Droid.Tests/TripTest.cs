/*
 * Exercises trip detection in the background service on a simulated phone. Repeated activity,
 * location and Wi-Fi results drive a trip through start, waiting, driving, pause and completion.
 * Each step is checked through global flags and timestamps, audio and analytics events, muted
 * streams and the ongoing notification. Ready turns on the Phone app with notification access so
 * the service is running before results arrive. Report repeats one activity result, and TripState
 * sends a state straight to the service. Other tests cover the choice of speed source, settings
 * reaching the running service, the service stopping itself and restarting.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using com.quavilor.galdebex.services;
using Xunit;

namespace BravaTra.Droid.Tests
{
	public class TripTest : AppTest
	{
		/// <summary>A phone where the user switched on the phone app, so that BackgroundService runs.</summary>
		private void Ready()
		{
			// Notification access is set before Boot. Switch 2 is the Phone row, since index 1 is
			// select-all.
			Phone.NotificationAccess = true;
			Phone.Boot();
			Phone.Start("Applications");
			Phone.Tap("switch_onoff", 2);
			Phone.Back();
		}

		private void Report(string activity, int confidence, int times = 1)
		{
			// In these tests, three results in a row at enough confidence start a trip.
			for (var i = 0; i < times; i++) Phone.ReportActivity(activity, confidence);
		}

		private void TripState(string state)
		{
			// Starts the service with EXTRA_STATE set, inside Phone.Do, to move the trip, e.g.
			// straight to completion.
			Phone.Do(() => Application.Context.StartService(new Intent(Application.Context, typeof(BackgroundService)).PutExtra(BackgroundService.EXTRA_STATE, state)));
		}

		/// <summary>
		/// Rendered notification text, e.g. "'You are driving: auto-replies are on' ongoing
		/// [Pause]" or "no notifications".
		/// </summary>
		private string Notification => Phone.NotificationsText();

		[Fact]
		public void VehicleResultsStartATripThatWaitsContinuesAndCompletes()
		{
			Ready();
			// A stack entry is seeded to show that a trip start empties it.
			Prefs("replies_stack").Edit().PutBoolean("someone", true).Commit();

			Report("vehicle", 90, 3);
			Assert.True(Prefs("global").GetBoolean("trip_active", false));
			var start = Prefs("global").GetLong("trip_timestamp_start", 0);
			// The start timestamp is in Unix seconds, taken within the last 5 seconds.
			Assert.InRange(start, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			Assert.Empty(Prefs("replies_stack").All);
			Assert.True(Saw("analytics: trip_start") && Saw("audio: activity"));
			Assert.Contains("ongoing [Pause]", Notification);
			// Ring and Notification are muted only after the wait, not at the start.
			Phone.Wait(3);
			Assert.True(Saw("stream muted: Ring") && Saw("stream muted: Notification"));

			// Two still results put the trip into waiting, and one vehicle result brings it back
			// to driving.
			Report("still", 80, 2);
			Assert.True(Saw("audio: waiting"));
			Report("vehicle", 60);
			Assert.True(Saw("audio: driving"));

			TripState(BackgroundService.STATE_TRIP_COMPLETE);
			Assert.True(Saw("analytics: trip_complete") && Saw("audio: completed_trip") && Saw("stream unmuted: Ring"));
			Assert.DoesNotContain("ongoing", Notification);
			Assert.False(Prefs("global").GetBoolean("trip_active", true));
			var stop = Prefs("global").GetLong("trip_timestamp_stop", 0);
			Assert.InRange(stop - start, 0, 60);
			// Completion stores the stop time and duration = stop - start in seconds, ends the
			// ongoing notification and unmutes.
			Assert.Equal(stop - start, Prefs("global").GetLong("trip_timestamp_duration", -1));
		}

		[Fact]
		public void TripPausesAndResumesFromTheNotificationAndFromHome()
		{
			Ready();
			Report("vehicle", 90, 3);
			Phone.Wait(3);

			// Pausing from the notification unmutes Ring, sets user_autoreply_pause and relabels
			// the action to Resume.
			Phone.PressNotification("Pause");
			Assert.True(Saw("analytics: trip_pause") && Saw("stream unmuted: Ring"));
			Assert.Contains("[Resume]", Notification);
			Assert.True(Prefs("global").GetBoolean("user_autoreply_pause", false));

			Phone.PressNotification("Resume");
			Assert.True(Saw("analytics: trip_resume"));
			Assert.Contains("[Pause]", Notification);

			// Home's pause button toggles the same state as the notification.
			Phone.Tap("away_pause_button");
			Assert.Contains("[Resume]", Notification);
			Phone.Tap("away_pause_button");
			Assert.Contains("[Pause]", Notification);
		}

		/// <summary>
		/// Columns: Wi-Fi on, train SSID still seen on the second scan, expected public transport.
		/// Only Wi-Fi on with the SSID seen on both scans makes a public-transport trip, which
		/// skips trip_start, the notification and trip_active.
		/// </summary>
		[Theory]
		[InlineData(true, true, true)]
		[InlineData(false, true, false)]
		[InlineData(true, false, false)]
		public void TrainWifiOnTwoScansMakesAPublicTransportTrip(bool wifi, bool stillThereOnSecondScan, bool publicTransport)
		{
			Phone.Wifi = wifi;
			Phone.Ssids.Add("WiFi in de trein");
			Ready();

			Report("vehicle", 90, 3);
			if (!stillThereOnSecondScan) Phone.Ssids.Clear();
			// The 21-unit wait lets the second scan happen; with Wi-Fi off there is nothing to
			// wait for.
			if (wifi) Phone.Wait(21);

			Assert.Equal(publicTransport, Saw("analytics: trip_public_transport"));
			Assert.Equal(publicTransport, Saw("audio: public_transport"));
			Assert.Equal(!publicTransport, Saw("analytics: trip_start"));
			Assert.Equal(publicTransport ? "no notifications" : "'You are driving: auto-replies are on' ongoing [Pause]", Notification);
			Assert.Equal(!publicTransport, Prefs("global").GetBoolean("trip_active", false));

			Forget();
			// A second run of three vehicle results plays no public_transport_detection audio.
			Report("vehicle", 90, 3);
			Assert.False(Saw("audio: public_transport_detection"));
		}

		[Fact]
		public void EachWifiSnifferHearsTheScanItAskedFor()
		{
			Phone.Ssids.Add("WiFi in de trein");
			Phone.Boot();
			var sniffers = new[] { new BravaTra.Droid.Net.WifiSniffer(), new BravaTra.Droid.Net.WifiSniffer() };
			// Both sniffers ask for a scan before any result arrives, and each must receive it,
			// not only the last one.
			Phone.Do(() => { foreach (var sniffer in sniffers) sniffer.GetWifiNetworks(); });
			Assert.All(sniffers, sniffer => Assert.Equal(new[] { "WiFi in de trein" }, sniffer.WiFiNetworks));
		}

		[Fact]
		public void GpsSpeedDrivesTheTripWhereGpsIsTheStoredSource()
		{
			// With activity recognition unavailable from boot, gps is stored as the source. Three
			// location reports at 5 start a trip, and two at 0 make it wait.
			Phone.ActivityRecognition = false;
			Ready();
			Assert.Equal("gps", Prefs("global").GetString("speed_service_type", null));

			for (var i = 0; i < 3; i++) Phone.ReportLocation(5);
			Assert.True(Saw("analytics: trip_start"));
			Phone.ReportLocation(0);
			Phone.ReportLocation(0);
			Assert.True(Saw("audio: waiting"));
		}

		[Fact]
		public void ServiceFallsBackToGpsWhenActivityRecognitionIsLostAfterTheProbe()
		{
			Phone.NotificationAccess = true;
			Phone.Boot();
			// The boot probe stores activity_recognition. When it is lost before the service
			// starts, gps is stored at start.
			Assert.Equal("activity_recognition", Prefs("global").GetString("speed_service_type", null));
			Phone.ActivityRecognition = false;
			Phone.Start("Applications");
			Phone.Tap("switch_onoff", 2);

			Assert.Equal("gps", Prefs("global").GetString("speed_service_type", null));
		}

		[Fact]
		public void SoundAndStatusSettingsReachTheRunningService()
		{
			Ready();
			Report("vehicle", 90, 3);
			Phone.Wait(3);
			Phone.Start("Settings");

			// Unchecking mute unmutes Ring during the trip at once, and unchecking status removes
			// the notification.
			Phone.Tap("muteAudio");
			Assert.True(Saw("stream unmuted: Ring"));
			Phone.Tap("showStatus");
			Assert.Equal("no notifications", Notification);
		}

		[Fact]
		public void AutoreplyOffMakesTheServiceTurnItselfOffAfterTheTrip()
		{
			Ready();
			Report("vehicle", 90, 3);
			// autoreply is turned off mid-trip and the top screen is finished, so no screen is
			// open when the trip completes.
			Phone.Do(() => Prefs("settings").Edit().PutBoolean("autoreply", false).Commit());
			Phone.Do(() => Phone.Top.Finish());

			TripState(BackgroundService.STATE_TRIP_COMPLETE);
			Phone.Wait(3);

			// After completion and the wait, the service sets user_autoreply_off, stops, and
			// leaves no entry in Phone.Services.
			Assert.True(Prefs("global").GetBoolean("user_autoreply_off", false));
			Assert.True(Saw("service stopped: BackgroundService"));
			Assert.False(Phone.Services.ContainsKey(typeof(BackgroundService)));
		}

		[Fact]
		public void HomesOffButtonEndsTheTrip()
		{
			Ready();
			Report("vehicle", 90, 3);

			// Home's off button ends the trip, removes the notification and stops the service.
			Phone.Tap("away_off_button");

			Assert.False(Prefs("global").GetBoolean("trip_active", true));
			Assert.Equal("no notifications", Notification);
			Assert.True(Saw("service stopped: BackgroundService"));
		}

		[Fact]
		public void ServiceStoppedByThePhoneIsStartedAgainByItsRestartBroadcast()
		{
			Ready();
			Forget();

			Phone.StopService("BackgroundService");

			// The phone's stop is followed, in this order, by the shutting-down audio and a fresh
			// start.
			Assert.Equal(new[] { "service stopped: BackgroundService", "audio: shuttingdown", "service started: BackgroundService" }, Phone.Events.Take(3));
			Assert.True(Phone.Services.ContainsKey(typeof(BackgroundService)));
		}

		/// <summary>
		/// Per these cases, a trip starts at 75 or more for vehicle and at 50 or more for bicycle;
		/// one below either fails.
		/// </summary>
		[Theory]
		[InlineData("vehicle", 75, true)]
		[InlineData("vehicle", 74, false)]
		[InlineData("bicycle", 50, true)]
		[InlineData("bicycle", 49, false)]
		public void ConfidenceDecidesWhetherThreeResultsStartATrip(string activity, int confidence, bool start)
		{
			Ready();
			Report(activity, confidence, 3);
			Assert.Equal(start, Saw("analytics: trip_start"));
		}

		/// <summary>
		/// onfoot needs 50 and still needs 30 to produce audio; walking and tilting produce none
		/// even at 100.
		/// </summary>
		[Theory]
		[InlineData("onfoot", 50, "audio: walking")]
		[InlineData("onfoot", 49, null)]
		[InlineData("still", 30, "audio: still")]
		[InlineData("still", 29, null)]
		[InlineData("walking", 100, null)]
		[InlineData("tilting", 100, null)]
		public void OnlyConfidentFootAndStillResultsReachTheService(string activity, int confidence, string heard)
		{
			Ready();
			Forget();
			Report(activity, confidence);
			Assert.Equal(heard, Phone.Events.FirstOrDefault(e => e.StartsWith("audio:")));
		}

		[Fact]
		public void ContraryResultsResetTheCountsAndWaitNeedsOneResultToContinue()
		{
			Ready();
			// A still result between vehicle results resets the count, so only the third vehicle
			// result in a row starts the trip.
			Report("vehicle", 90, 2);
			Report("still", 80);
			Report("vehicle", 90, 2);
			Assert.False(Saw("analytics: trip_start"));
			Report("vehicle", 90);
			Assert.True(Saw("analytics: trip_start"));

			// In a trip, a vehicle result between stills resets their count; two stills in a row
			// mean waiting, and one vehicle result means driving again.
			Report("still", 80);
			Report("vehicle", 90);
			Report("still", 80);
			Assert.False(Saw("audio: waiting"));
			Report("still", 80);
			Assert.True(Saw("audio: waiting"));
			Report("vehicle", 90);
			Assert.True(Saw("audio: driving"));
		}
	}
}
