/*
 * Boots a phone with no stored data and checks that Home opens in its error layout and that the
 * first launch stored its defaults.
 */
using Android.Views;
using Xunit;

namespace BravaTra.Droid.Tests
{
	public class BootTest : AppTest
	{
		[Fact]
		public void FreshPhoneOpensHomeInItsErrorLayoutWithTheFirstLaunchDefaults()
		{
			Phone.Boot();

			Assert.Equal("Home", Phone.Top.GetType().Name);
			Assert.Equal(ViewStates.Visible, View<View>("layout_state_error").Visibility);
			Assert.Throws<System.InvalidOperationException>(() => Phone.Find("layout_state_normal"));
			var global = Prefs("global");
			// Each default passed is the opposite of the expected value, so the assertion passes
			// only if the value was really stored.
			Assert.False(global.GetBoolean("user_autoreply_off", true));
			Assert.True(global.GetBoolean("error_applications", false));
			var settings = Prefs("settings");
			Assert.Equal("fun", settings.GetString("reply_type", null));
			Assert.True(settings.GetBoolean("mute_audio", false));
			Assert.False(settings.GetBoolean("do_not_track", true));
		}
	}
}
