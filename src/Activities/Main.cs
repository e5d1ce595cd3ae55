/*
 * Hosts the app's main screen. It logs creation, runs the AppCompatActivity base setup and then
 * sets the Main layout; unlike the other screens here, it calls base.OnCreate before
 * SetContentView and declares the launcher icon.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Support.V7.Widget;
using BravaTra.Droid.Utils;
using Android.Provider;
using Android.Support.V7.App;
using Android.Net;

namespace BravaTra.Droid.Activities
{
	[Activity(Label = "@string/app_name", Icon = "@drawable/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Main")]
	public class Main : AppCompatActivity
	{
		private static readonly string TAG = typeof(Main).FullName;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Log.Debug(TAG, "OnCreate");
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.Main);
		}
	}
}
