/*
 * Shows the About screen. It sets the About layout before running the base setup, then calls
 * RestoreLanguage and logs a screen-open analytics event.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using BravaTra.Droid.Utils;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/section_about", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other")]
	public class About : AbstractBackNavigation
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			SetContentView(Resource.Layout.About);
			base.OnCreate(savedInstanceState);

			RestoreLanguage();
			AnalyticsUtil.ScreenOpenEvent(AnalyticsUtil.SCREEN_ABOUT);
		}
	}
}
