/*
 * Drives Home on a fresh phone. Each test sets phone conditions and stored preferences before
 * Boot, then reads views, preferences and logged events. The tests cover the language chosen on
 * the first launch and kept on later ones, the three error rows and the normal layout once all are
 * fixed, the info dialogs, the pause and off toggles, the speed-source probe, the drawer,
 * do-not-track, and which stored values Boot works out again. Relaunch restarts the app on the
 * same data to check what survives.
 */
using System.Linq;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Xunit;

namespace BravaTra.Droid.Tests
{
	public class HomeTest : AppTest
	{
		[Theory]
		[InlineData("nl-NL", "nl-NL", "nl")]
		[InlineData("nl-BE", "nl-BE", "nl")]
		[InlineData("fr-BE", "fr-BE", "fr")]
		[InlineData("fr-NL", "fr-FR", "fr")]
		[InlineData("fr-FR", "fr-FR", "fr")]
		[InlineData("en-US", null, "en")]
		[InlineData("de-DE", null, "de")]
		public void FirstLaunchPicksTheLanguageFromThePhonesLocale(string locale, string language, string shown)
		{
			// Dutch and French locales store a language and others store none. fr-NL stores fr-FR,
			// while en-US stores null and still shows en.
			Phone.Locale = locale;
			Phone.Boot();

			Assert.Equal(language, Prefs("settings").GetString("language", null));
			Assert.Equal(shown, Phone.Language);
			Assert.Equal(Phone.Res.String(BravaTra.Droid.Resource.String.error_text, shown), View<TextView>("error_body").Text);
		}

		[Fact]
		public void LaterLaunchKeepsWhatIsStoredAndShowsItsLanguage()
		{
			Phone.Locale = "nl-NL";
			Phone.Boot();
			// reply_type is changed after the first boot, so the relaunch has to keep it rather
			// than write the default again.
			Prefs("settings").Edit().PutString("reply_type", "generic").Commit();

			Relaunch();

			Assert.Equal("generic", Prefs("settings").GetString("reply_type", null));
			Assert.Equal("nl-NL", Prefs("settings").GetString("language", null));
			// The relaunched Phone has no Locale set, yet the stored nl-NL language still decides
			// the text, which stays in nl.
			Assert.Equal("en-US", Prefs("global").GetString("device_language", null));
			Assert.Equal(Phone.Res.String(BravaTra.Droid.Resource.String.error_text, "nl"), View<TextView>("error_body").Text);
		}

		[Fact]
		public void EachErrorRowOpensItsPlaceAndTheNormalLayoutShowsOnceAllAreFixed()
		{
			// With gps stored as the speed source and GPS off, all three rows start as warnings.
			Prefs("global").Edit().PutString("speed_service_type", "gps").Commit();
			Phone.Gps = false;
			Phone.Boot();
			// Rows 1, 2 and 3 are the notification, applications and GPS rows, as the later checks
			// on rows 1 and 3 show.
			Assert.All(new[] { 1, 2, 3 }, n => Assert.Contains("image=warning", View<ImageView>("state_image", n).Describe()));

			Phone.Tap("error_notification_layout");
			Assert.Equal("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS", Phone.SystemScreen);
			Phone.Set("notification_access", "on");
			Phone.Back();
			Assert.Contains("image=check_off", View<ImageView>("state_image", 1).Describe());

			Phone.Tap("error_gps_layout");
			Assert.Equal("android.settings.LOCATION_SOURCE_SETTINGS", Phone.SystemScreen);
			Phone.Set("gps", "on");
			Phone.Back();
			Assert.Contains("image=check_off", View<ImageView>("state_image", 3).Describe());
			// The applications row is still in error, so the error layout stays.
			Assert.Equal(ViewStates.Visible, View<View>("layout_state_error").Visibility);

			Phone.Tap("error_application_access_layout");
			Assert.Equal("Applications", Phone.Top.GetType().Name);
			// Turning on the second app's switch clears the last error.
			Phone.Tap("switch_onoff", 2);
			Phone.Back();

			Assert.Equal(ViewStates.Visible, View<View>("layout_state_normal").Visibility);
			// Any is used because the hidden error layout is read too, through FindViewById rather
			// than Find.
			Assert.Equal(ViewStates.Gone, Any("layout_state_error").Visibility);
		}

		[Fact]
		public void InfoButtonDialogGoesThereOrLogsTheDenial()
		{
			Phone.Boot();

			Phone.Tap("error_notification_info_button");
			Assert.True(Saw("analytics: error_dialog_notification"));
			// false presses the dialog's negative button, so only the denial is logged and no
			// system screen opens.
			Phone.DialogButton(false);
			Assert.True(Saw("analytics: error_dialog_notification_deny"));
			Assert.Null(Phone.SystemScreen);

			Phone.Tap("error_applications_info_button");
			Phone.DialogButton(true);
			Assert.Equal("Applications", Phone.Top.GetType().Name);
			Assert.True(Saw("analytics: error_dialog_applications_allow"));
		}

		[Fact]
		public void PauseAndOffToggleAreKeptAndDriveTheBackgroundService()
		{
			Phone.Set("notification_access", "on");
			Phone.Boot();
			// Granting notification access and enabling the second app first leaves the toggles as
			// the only state under test.
			Phone.Start("Applications");
			Phone.Tap("switch_onoff", 2);
			Phone.Back();

			Phone.Tap("away_pause_button");
			Assert.True(View<CheckableImageButton>("away_pause_button").Checked);
			Assert.True(Prefs("global").GetBoolean("user_autoreply_pause", false));
			// Pausing dims the logo to half alpha.
			Assert.Equal(0.5f, View<View>("animated_logo").Alpha);

			// Off clears pause, disables the pause button and stops the service.
			Phone.Tap("away_off_button");
			Assert.True(Prefs("global").GetBoolean("user_autoreply_off", false));
			Assert.False(Prefs("global").GetBoolean("user_autoreply_pause", true));
			Assert.False(View<View>("away_pause_button").Enabled);
			Assert.Equal(1f, View<View>("background_off").Alpha);
			Assert.True(Saw("service stopped: BackgroundService"));

			Relaunch();
			// The off state comes back from preferences after the relaunch, and tapping again
			// starts the service.
			Assert.True(View<CheckableImageButton>("away_off_button").Checked);
			Phone.Tap("away_off_button");
			Assert.True(Saw("service started: BackgroundService"));
			Assert.True(View<View>("away_pause_button").Enabled);
			Assert.Equal(0f, View<View>("background_off").Alpha);
		}

		[Theory]
		[InlineData(true, true, "activity_recognition", "sensor")]
		[InlineData(false, true, "gps", "gps")]
		[InlineData(false, false, null, null)]
		public void SpeedSourceIsProbedOnceAndRecorded(bool activityRecognition, bool location, string type, string value)
		{
			Phone.ActivityRecognition = activityRecognition;
			Phone.LocationAvailable = location;
			Phone.Boot();

			Assert.Equal(type, Prefs("global").GetString("speed_service_type", null));
			Assert.Equal(value != null, Saw("analytics: speed_tracking item_id=speed value=" + value));
			Assert.Equal(type == "activity_recognition" ? ViewStates.Gone : ViewStates.Visible, Any("error_gps_layout").Visibility);
			Assert.Equal(ViewStates.Visible, View<View>("layout_state_error").Visibility);

			// The second launch flips availability. A stored type is kept, while a null one is
			// probed again and becomes activity_recognition.
			Phone.ActivityRecognition = !activityRecognition;
			Phone.LocationAvailable = true;
			Relaunch();
			Assert.Equal(type ?? "activity_recognition", Prefs("global").GetString("speed_service_type", null));
		}

		[Fact]
		public void DrawerOpensEachScreenAndBackLeavesHomeAlive()
		{
			Phone.Boot();
			var home = Phone.Top;

			foreach (var (item, screen) in new[] { ("drawer_settings", "Settings"), ("drawer_apps", "Applications"), ("drawer_replies", "Replies"), ("drawer_privacy", "Privacy"), ("drawer_about", "About"), ("drawer_feedback", "SendFeedback") })
			{
				Phone.Menu("home");
				Assert.True(Saw("analytics: drawer_open"));
				Phone.Menu(item);
				Assert.Equal(screen, Phone.Top.GetType().Name);
				Phone.Back();
			}

			Phone.Back();
			// Back from Home sends the app to the background without finishing it. The same
			// activity stays on top and no app_close is logged.
			Assert.True(Phone.InBackground);
			Assert.Same(home, Phone.Top);
			Assert.False(Saw("analytics: app_close"));
		}

		[Fact]
		public void NoAnalyticsReachFirebaseWhileDoNotTrackIsSet()
		{
			Phone.Boot();
			Assert.True(Saw("analytics: app_open"));
			Prefs("settings").Edit().PutBoolean("do_not_track", true).Commit();
			// Events are cleared so that only the ones after the relaunch, which reads
			// do_not_track, are checked.
			Forget();

			Relaunch();
			Phone.Menu("home");

			Assert.DoesNotContain(Phone.Events, e => e.StartsWith("analytics:"));
		}

		[Theory]
		[InlineData("com.whatsapp", null, false)]
		[InlineData("org.telegram.messenger", null, true)]
		[InlineData("org.telegram.messenger", "org.telegram.messenger", false)]
		public void ApplicationErrorClearsOnlyForAListedOrDefaultSmsApp(string package, string defaultSms, bool error)
		{
			// A listed app such as com.whatsapp clears the error. org.telegram.messenger clears it
			// only when it is the default SMS app.
			Prefs("active_applications").Edit().PutBoolean(package, true).Commit();
			Phone.DefaultSms = defaultSms;
			Phone.Boot();

			// The default !error makes the assertion pass only for a stored value.
			Assert.Equal(error, Prefs("global").GetBoolean("error_applications", !error));
			Assert.Contains(error ? "image=warning" : "image=check_off", View<ImageView>("state_image", 2).Describe());
		}

		[Theory]
		[InlineData(true, false, ViewStates.Gone)]
		[InlineData(false, true, ViewStates.Visible)]
		public void GpsRowFollowsTheSpeedSourceWhateverIsStored(bool activityRecognition, bool error, ViewStates row)
		{
			// error_gps is stored as true with GPS off. Boot works it out again: with activity
			// recognition it becomes false and the row is hidden, and with gps it stays true and
			// the row shows.
			Prefs("global").Edit().PutString("speed_service_type", activityRecognition ? "activity_recognition" : "gps").PutBoolean("error_gps", true).Commit();
			Phone.Gps = false;
			Phone.Boot();

			Assert.Equal(error, Prefs("global").GetBoolean("error_gps", !error));
			Assert.Equal(row, Any("error_gps_layout").Visibility);
		}
	}
}
