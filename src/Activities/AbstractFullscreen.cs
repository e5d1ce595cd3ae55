using Android.OS;
using Android.Views;
using Android.Support.V7.App;

namespace BravaTra.Droid.Activities
{
	/// <summary>
	/// Base of the screens shown full screen, without status bar.
	/// </summary>
	public abstract class AbstractFullscreen : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
		}
	}
}
