/*
 * Drives the app's settings screens on a simulated phone and checks what each tap leaves behind:
 * named preference stores, the background service starting or stopping, and analytics events that
 * are logged only when a screen is left. Small helpers read the application list labels, the
 * switch states and a sorted dump of a preference store, so assertions compare plain strings. Each
 * test boots the phone, then opens a screen by menu or by name. Locale, installed packages or
 * preferences are set before boot, or before the screen opens, when a case needs them.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using BravaTra.Droid.Utils;
using Xunit;
using R = BravaTra.Droid.Resource;

namespace BravaTra.Droid.Tests
{
	public class SettingsScreensTest : AppTest
	{
		/// <summary>
		/// Looks up a string resource in the given two-letter language, so titles and labels are
		/// compared against localized text rather than literals.
		/// </summary>
		private string Str(int id, string language) => Phone.Res.String(id, language);

		/// <summary>
		/// Returns the row labels in on-screen order. The application and switch_onoff indexes
		/// count a select-all row first, outside this list, so row k here is index k+1 for Tap and
		/// On.
		/// </summary>
		private string[] Rows() => ((ViewGroup)Any("applications_list")).Children.Select(r => r.FindViewById<TextView>(R.Id.application).Text).ToArray();

		/// <summary>
		/// State of the n-th switch, where 1 is select-all.
		/// </summary>
		private bool On(int n) => View<SwitchCompat>("switch_onoff", n).Checked;

		/// <summary>
		/// Dumps a store as key=value pairs sorted by key, e.g.
		/// "com.android.phone=False,com.whatsapp=True", so the whole store is checked in one
		/// comparison whatever the write order.
		/// </summary>
		private string Stored(string name) => string.Join(",", Prefs(name).All.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));

		/// <summary>
		/// Adds a package name with its label to the phone's installed packages; each test calls it
		/// before Boot.
		/// </summary>
		private void Install(string package, string label) => Phone.Packages.Add(new KeyValuePair<string, string>(package, label));

		// Applications

		[Fact]
		public void ApplicationsListsTheAppsAndEachTapIsStoredDrivesTheServiceAndIsLoggedOnLeaving()
		{
			// Phone and Messages are listed after these two apps without being added here.
			Install("com.facebook.orca", "Messenger");
			Install("com.whatsapp", "WhatsApp");
			Phone.Boot();
			Phone.Menu("home");
			Phone.Menu("drawer_apps");

			Assert.Equal(new[] { "Messenger", "WhatsApp", "Phone", "Messages" }, Rows());
			// Five switches for four rows: every app starts off, and so does select-all.
			Assert.All(new[] { 1, 2, 3, 4, 5 }, n => Assert.False(On(n)));

			// Tapping the label at index 3 (WhatsApp) toggles its switch. The store then holds
			// every listed package, with only com.whatsapp True, and error_applications turns
			// false.
			Phone.Tap("application", 3);
			Assert.True(On(3));
			Assert.Equal("com.android.phone=False,com.facebook.orca=False,com.google.android.apps.messaging=False,com.whatsapp=True", Stored("active_applications"));
			Assert.False(Prefs("global").GetBoolean("error_applications", true));
			Assert.True(Saw("service started: BackgroundService"));

			// Turning off the only active app sets error_applications back to true and stops the
			// service.
			Phone.Tap("switch_onoff", 3);
			Assert.False(On(3));
			Assert.False(Prefs("active_applications").GetBoolean("com.whatsapp", true));
			Assert.True(Prefs("global").GetBoolean("error_applications", false));
			Assert.True(Saw("service stopped: BackgroundService"));

			// Switch 2 is Messenger. On leaving, one event per app is logged with its final value,
			// and Messages is logged under the sms item.
			Phone.Tap("switch_onoff", 2);
			Phone.Back();
			Assert.Equal("Home", Phone.Top.GetType().Name);
			foreach (var (item, value) in new[] { ("facebook_messenger", "true"), ("whatsapp", "false"), ("phone", "false"), ("sms", "false") })
				Assert.True(Saw("analytics: setting item_id=application_" + item + " value=" + value), item);
		}

		[Fact]
		public void SelectAllFollowsTheRowsAndSetsThemAll()
		{
			Phone.Boot();
			Phone.Start("Applications");

			// With only Phone and Messages listed, select-all stays off after Phone alone is on;
			// turning Messages on through its label at index 3 checks it.
			Phone.Tap("switch_onoff", 2);
			Assert.False(On(1));
			Phone.Tap("application", 3);
			Assert.True(On(1));

			// Tapping select-all while it is on clears every row, and both keys are kept as False.
			Phone.Tap("switch_onoff", 1);
			Assert.False(On(2) || On(3));
			Assert.Equal("com.android.phone=False,com.google.android.apps.messaging=False", Stored("active_applications"));
			Assert.True(Prefs("global").GetBoolean("error_applications", false));
			Assert.True(Saw("service stopped: BackgroundService"));

			Phone.Tap("application", 1);
			Assert.True(On(1) && On(2) && On(3));
			Assert.Equal("com.android.phone=True,com.google.android.apps.messaging=True", Stored("active_applications"));
		}

		/// <summary>
		/// Columns: installed package=label pairs, the default SMS package (null for none) and the
		/// expected labels. One SMS app is listed last. Messages is chosen when installed, even
		/// over a default Telegram; otherwise the default SMS app is chosen if it is installed;
		/// otherwise there is none (the last case).
		/// </summary>
		[Theory]
		[InlineData("com.android.phone=Phone,com.google.android.apps.messaging=Messages", "com.google.android.apps.messaging", "Phone,Messages")]
		[InlineData("org.telegram.messenger=Telegram,com.android.phone=Phone,com.google.android.apps.messaging=Messages", "org.telegram.messenger", "Phone,Messages")]
		[InlineData("com.google.android.apps.messaging=Messages,com.android.phone=Phone,org.telegram.messenger=Telegram", "org.telegram.messenger", "Phone,Messages")]
		[InlineData("org.telegram.messenger=Telegram,com.android.phone=Phone", "org.telegram.messenger", "Phone,Telegram")]
		[InlineData("org.telegram.messenger=Telegram,com.android.phone=Phone", null, "Phone")]
		[InlineData("com.whatsapp=WhatsApp,org.telegram.messenger=Telegram", "com.android.mms", "WhatsApp")]
		public void OneSmsAppIsListedLastMessagesFirstAndOnlyItIsLoggedAsTheSmsSetting(string installed, string defaultSms, string rows)
		{
			// The default Phone and Messages entries are cleared, so only the case's packages are
			// installed.
			Phone.Packages.Clear();
			foreach (var p in installed.Split(',').Select(p => p.Split('=')))
				Install(p[0], p[1]);
			Phone.DefaultSms = defaultSms;
			Phone.Boot();
			Phone.Start("Applications");

			Assert.Equal(rows, string.Join(",", Rows()));
			// Switch count is the number of rows plus select-all, so this taps the last row: the
			// SMS app when one is listed, else Phone or WhatsApp.
			Phone.Tap("switch_onoff", rows.Split(',').Length + 1);
			Phone.Back();

			// Without an SMS row, no application_sms event is logged at all, not even false.
			var sms = rows.Contains("Messages") || rows.Contains("Telegram");
			Assert.Equal(sms, Saw("analytics: setting item_id=application_sms value=true"));
			Assert.DoesNotContain(Phone.Events, e => e.StartsWith("analytics: setting item_id=application_sms value=false"));
		}

		[Fact]
		public void StoredSwitchesComeBackAndAnAppGoneSinceHasItsKeyDroppedOnTheNextChange()
		{
			Install("com.whatsapp", "WhatsApp");
			Phone.Boot();
			Phone.Start("Applications");
			// Select-all turns on WhatsApp, Phone and Messages before WhatsApp is uninstalled.
			Phone.Tap("switch_onoff", 1);
			Phone.Back();
			Phone.Set("uninstall", "com.whatsapp");

			Phone.Start("Applications");
			// The reopened screen restores the switches from the store.
			Assert.True(On(1) && On(2) && On(3));
			Phone.Tap("switch_onoff", 2);

			// After the next change the store is rewritten with only the listed packages, so the
			// key for the uninstalled WhatsApp is gone.
			Assert.Equal("com.android.phone=False,com.google.android.apps.messaging=True", Stored("active_applications"));
		}

		// Settings

		[Fact]
		public void ChoosingFrenchShowsTheWholeScreenInFrenchStoresItRebuildsTheRepliesAndIsLoggedOnLeaving()
		{
			Phone.Boot();
			// A reply stack entry is seeded to show that a language change empties the stack.
			Prefs("replies_stack").Edit().PutString("42", "Vroom").Commit();
			Phone.Menu("home");
			Phone.Menu("drawer_settings");
			// With no stored language and the default locale, neither radio starts checked.
			Assert.False(View<RadioButton>("radioLanguageFr").Checked || View<RadioButton>("radioLanguageNl").Checked);

			// This one tap stores fr-FR, relabels the open screen in French and rebuilds
			// RepliesUtil.Replies from the French fun array. The analytics event waits until Back.
			Phone.Tap("radioLanguageFr");

			Assert.Equal("fr-FR", Prefs("settings").GetString("language", null));
			Assert.Equal(Str(R.String.settings_header, "fr"), Phone.Title(Phone.Top));
			Assert.Equal(Str(R.String.settings_language, "fr"), View<TextView>("settings_language").Text);
			Assert.Equal(Str(R.String.notifications_checkbox_mute_audio, "fr"), View<TextView>("muteAudio").Text);
			Assert.Equal(Str(R.String.auto_replies_checkbox, "fr"), View<TextView>("autoRepliesCheckbox1").Text);
			Assert.Equal(Phone.Res.StringArray(R.Array.replies_fun, "fr"), RepliesUtil.Replies.Select(r => r.Reply));
			Assert.Empty(Prefs("replies_stack").All);

			Phone.Back();
			Assert.True(Saw("analytics: setting item_id=language value=fr-FR"));
		}

		/// <summary>
		/// Columns: locale, seeded language, the language expected on screen, the radio to tap, and
		/// the stored result. A seeded language wins over the locale (en-US with fr-BE shows
		/// French). In these cases French is stored as fr-BE and Dutch as nl-NL, whatever the
		/// locale.
		/// </summary>
		[Theory]
		[InlineData("nl-BE", null, "nl", "radioLanguageFr", "fr-BE")]
		[InlineData("fr-NL", null, "fr", "radioLanguageNl", "nl-NL")]
		[InlineData("en-US", "fr-BE", "fr", "radioLanguageNl", "nl-NL")]
		[InlineData("fr-BE", "nl-NL", "nl", "radioLanguageFr", "fr-BE")]
		public void LanguageIsTheStoredOneElseGuessedFromTheLocaleAndIsStoredWithTheBelgianRegion(string locale, string stored, string shown, string choice, string expected)
		{
			// reply_type is seeded together with the optional language before boot.
			var settings = Prefs("settings").Edit().PutString("reply_type", "fun");
			if (stored != null) settings.PutString("language", stored);
			settings.Commit();
			Phone.Locale = locale;
			Phone.Boot();
			Phone.Start("Settings");

			Assert.True(View<RadioButton>(shown == "fr" ? "radioLanguageFr" : "radioLanguageNl").Checked);
			Assert.Equal(Str(R.String.settings_header, shown), Phone.Title(Phone.Top));
			// Opening the screen only displays the guess and writes nothing, so the first two
			// cases still read null.
			Assert.Equal(stored, Prefs("settings").GetString("language", null));

			Phone.Tap(choice);
			Assert.Equal(expected, Prefs("settings").GetString("language", null));
			// The label follows the first two letters of the stored tag, e.g. "fr" from "fr-BE".
			Assert.Equal(Str(R.String.settings_notifications, expected.Substring(0, 2)), View<TextView>("settings_notifications").Text);
		}

		/// <summary>
		/// Columns: checkbox id, settings key, analytics item.
		/// </summary>
		[Theory]
		[InlineData("muteAudio", "mute_audio", "notification_audio_mute")]
		[InlineData("showStatus", "show_status", "notification_status")]
		[InlineData("playSounds", "play_sounds", "notification_audio")]
		[InlineData("autoRepliesCheckbox1", "autoreply", "autoreply")]
		public void EachCheckboxStoresItsSettingAndOnlyAutoRepliesMovesTheService(string checkbox, string key, string item)
		{
			Phone.Boot();
			Phone.Start("Applications");
			// The Phone row is turned on so the service runs and the autoreply checkbox has
			// something to stop.
			Phone.Tap("switch_onoff", 2);
			Phone.Back();
			Phone.Start("Settings");
			// Drops the events recorded so far, so the service start above is not counted by the
			// Saw checks below.
			Forget();

			Phone.Tap(checkbox);
			// Each box starts checked, and one tap stores false. Only autoreply stops the service.
			Assert.False(Prefs("settings").GetBoolean(key, true));
			Assert.Equal(key == "autoreply", Saw("service stopped: BackgroundService"));
			Phone.Back();
			Assert.True(Saw("analytics: setting item_id=" + item + " value=false"));

			Phone.Start("Settings");
			// The reopened screen restores the stored state; the second tap stores true, and again
			// only autoreply restarts the service.
			Assert.False(View<CheckBox>(checkbox).Checked);
			Phone.Tap(checkbox);
			Assert.True(Prefs("settings").GetBoolean(key, false));
			Assert.Equal(key == "autoreply", Saw("service started: BackgroundService"));
		}

		// Replies

		[Fact]
		public void ChoosingGenericStoresItClearsTheStackAndRebuildsTheRepliesInTheLanguage()
		{
			// A Dutch locale makes the rebuilt replies come from the Dutch generic array.
			Phone.Locale = "nl-NL";
			Phone.Boot();
			Prefs("replies_stack").Edit().PutString("42", "Vroom").Commit();
			Phone.Menu("home");
			Phone.Menu("drawer_replies");
			// With no stored type, fun is preselected.
			Assert.True(View<RadioButton>("reply_fun").Checked);

			Phone.Tap("reply_generic");

			Assert.Equal("generic", Prefs("settings").GetString("reply_type", null));
			Assert.Empty(Prefs("replies_stack").All);
			Assert.Equal(Phone.Res.StringArray(R.Array.replies_generic, "nl"), RepliesUtil.Replies.Select(r => r.Reply));
			// The own-reply choice, its input and its play button stay hidden after the switch.
			Assert.All(new[] { "reply_own", "ownReplyInputLayout", "play_reply" }, id => Assert.Equal(ViewStates.Gone, Any(id).Visibility));
			Phone.Back();
			Assert.True(Saw("analytics: setting item_id=reply_category value=generic"));
		}

		/// <summary>
		/// A null or unknown type ("surprise") shows generic. A stored "own" checks reply_own even
		/// though that radio stays hidden.
		/// </summary>
		[Theory]
		[InlineData(null, "reply_generic")]
		[InlineData("generic", "reply_generic")]
		[InlineData("surprise", "reply_generic")]
		[InlineData("own", "reply_own")]
		public void RepliesShowsTheStoredTypeGenericWhenNoneOrUnknownAndKeepsOwnChoiceHidden(string stored, string shown)
		{
			Phone.Boot();
			Prefs("settings").Edit().PutString("reply_type", stored).Commit();
			Phone.Start("Replies");

			Assert.True(((RadioButton)Any(shown)).Checked);
			Assert.All(new[] { "reply_own", "ownReplyInputLayout", "play_reply" }, id => Assert.Equal(ViewStates.Gone, Any(id).Visibility));
		}

		// Privacy

		[Fact]
		public void PrivacyShowsThePolicyAsTextAndDoNotTrackStopsAndRestartsAnalytics()
		{
			Phone.Boot();
			Phone.Menu("home");
			Phone.Menu("drawer_privacy");
			var policy = View<TextView>("privacy_policy").Text;
			// The policy is rendered as plain text: it opens with its heading, and no markup is
			// left.
			Assert.StartsWith("Privacy policy\n\nBravaTra collects", policy);
			Assert.DoesNotContain("<", policy);

			// The do_not_track event for true is still logged when tracking turns off.
			Phone.Tap("checkbox_dnt");
			Assert.True(Saw("analytics: setting item_id=do_not_track value=true"));
			Assert.True(Prefs("settings").GetBoolean("do_not_track", false));
			Forget();
			Phone.Back();
			Phone.Start("Privacy");
			// While do_not_track is set, reopening Privacy logs no analytics.
			Assert.DoesNotContain(Phone.Events, e => e.StartsWith("analytics:"));

			Assert.True(View<CheckBox>("checkbox_dnt").Checked);
			Phone.Tap("checkbox_dnt");
			Assert.False(Prefs("settings").GetBoolean("do_not_track", true));
			// Turning it off logs false. After Back, the Home screen view is logged as home_error,
			// so analytics are sent again.
			Assert.True(Saw("analytics: setting item_id=do_not_track value=false"));
			Phone.Back();
			Assert.True(Saw("analytics: select_content content_type=screen item_id=home_error"));
		}

		// About, Onboarding, Main and the back-navigation screens

		[Theory]
		[InlineData("About", R.String.section_about, R.String.about_text)]
		[InlineData("Onboarding", R.String.app_name, R.String.onboarding_text)]
		[InlineData("Main", R.String.app_name, R.String.main_text)]
		public void InformationScreensOpenWithTitleAndLayoutAndBackReturnsHome(string screen, int title, int text)
		{
			// With the French locale and nothing stored, title and body are French. Only
			// Onboarding is fullscreen and logs its show event.
			Phone.Locale = "fr-FR";
			Phone.Boot();
			Phone.Start(screen);

			Assert.Equal(screen, Phone.Top.GetType().Name);
			Assert.Equal(Str(title, "fr"), Phone.Title(Phone.Top));
			Assert.Contains("TextView '" + Str(text, "fr") + "'", Phone.Screen());
			Assert.Equal(screen == "Onboarding", Phone.Top.Window.Fullscreen);
			Assert.Equal(screen == "Onboarding", Saw("analytics: onboarding item_id=show"));

			Phone.Back();
			Assert.Equal("Home", Phone.Top.GetType().Name);
		}

		[Theory]
		[InlineData("Applications", R.String.section_applications)]
		[InlineData("Settings", R.String.settings_header)]
		[InlineData("Replies", R.String.section_replies)]
		[InlineData("Privacy", R.String.section_privacy)]
		[InlineData("About", R.String.section_about)]
		public void BackNavigationScreensShowTheirTitleInTheStoredLanguageAndUpGoesBack(string screen, int title)
		{
			Phone.Locale = "fr-FR";
			Phone.Boot();
			// A stored nl-BE, written after boot, beats the French locale, so titles are Dutch.
			Prefs("settings").Edit().PutString("language", "nl-BE").Commit();
			Phone.Start(screen);

			Assert.Equal(Str(title, "nl"), Phone.Title(Phone.Top));

			// The home menu item acts as Up and returns to Home.
			Phone.Menu("home");
			Assert.Equal("Home", Phone.Top.GetType().Name);
		}
	}
}
