/*
 * Shows the fullscreen onboarding screen. It sets its layout before the base setup, then records
 * an onboarding-shown analytics event each time the activity is created.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using BravaTra.Droid.Constants;
using BravaTra.Droid.Utils;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Fullscreen")]
	public class Onboarding : AbstractFullscreen
	{

		protected override void OnCreate (Bundle savedInstanceState)
		{
			SetContentView (Resource.Layout.Onboarding);
			base.OnCreate (savedInstanceState);

			AnalyticsUtil.OnboardingShowEvent();
		}
	}
}
