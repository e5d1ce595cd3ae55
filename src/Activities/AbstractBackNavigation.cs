using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Support.V7.App;

namespace BravaTra.Droid.Activities
{
	/// <summary>
	/// Base of the screens reached from the drawer. The subclass sets its layout before calling
	/// OnCreate, which makes the layout's toolbar the action bar with an Up button that goes back.
	/// </summary>
	public abstract class AbstractBackNavigation : AppCompatActivity
	{
		protected Android.Support.V7.Widget.Toolbar toolbar;
		protected string selectedLanguage;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					OnBackPressed();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected void RestoreLanguage()
		{
			var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
			selectedLanguage = settings.GetString("language", null);
			UpdateLocale(selectedLanguage);
		}

		/// <summary>
		/// Sets the locale through LocaleUtil, as Home does. A null value leaves the locale unchanged.
		/// </summary>
		protected void UpdateLocale(string lang)
		{
			if (lang == null)
				return;

			Utils.LocaleUtil.SetLocale(BaseContext, lang);

			UpdateUILanguage();
		}

		protected virtual void UpdateUILanguage()
		{
		}
	}
}
