using System;
using System.IO;
using System.Linq;
using Android.Content;
using BravaTra.Droid.Activities;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BravaTra.Droid.Tests
{
	/// <summary>A fresh stand-in phone with the app installed, for each test.</summary>
	public abstract class AppTest : IDisposable
	{
		private readonly string dataDir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
		protected Phone Phone;

		protected AppTest()
		{
			Phone = new Phone(dataDir, typeof(Home).Assembly);
		}

		/// <summary>Starts the app again in a new process, on the same data, as a later launch does.</summary>
		protected void Relaunch()
		{
			Phone.Shutdown();
			Phone = new Phone(dataDir, typeof(Home).Assembly);
			Phone.Boot();
		}

		protected ISharedPreferences Prefs(string name) => Phone.Preferences(name);

		protected T View<T>(string id, int n = 1) where T : Android.Views.View => (T)Phone.Find(id, n);

		/// <summary>The view with that id in the current activity, shown or not.</summary>
		protected Android.Views.View Any(string id) => Phone.Top.FindViewById<Android.Views.View>(Phone.Res.Id("id", id));

		protected bool Saw(string line) => Phone.Events.Contains(line);

		protected void Forget() { lock (Phone.Events) Phone.Events.Clear(); }

		public void Dispose()
		{
			Phone.Shutdown();
			Assert.Empty(Phone.Crashes);
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}
	}
}
