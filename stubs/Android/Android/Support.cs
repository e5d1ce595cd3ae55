// Stand-in for the Xamarin.Android.Support bindings (v4, v7 AppCompat, Design, Percent) and
// Com.Airbnb.Android.Lottie: the support activity and action bar, drawer, navigation view,
// toolbar, switches, text inputs, dialogs and compat helpers that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.App
{
	public class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			private readonly Notification notification = new Notification();

			public Builder(Context context) { }

			/// <summary>
			/// Android keeps these settings in the notification, but in this stub the setters that
			/// only return this discard their argument. Only the title, text, icon, ongoing flag,
			/// category and actions reach the notification.
			/// </summary>
			public Builder SetWhen(long when) => this;
			public Builder SetShowWhen(bool show) => this;
			public Builder SetPriority(int priority) => this;
			public Builder SetContentTitle(string title) { notification.Title = title; return this; }
			public Builder SetContentText(string text) { notification.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetVisibility(int visibility) => this;
			public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
			public Builder SetDefaults(int defaults) => this;
			public Builder SetContentIntent(PendingIntent intent) => this;
			public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }
			public Builder SetCategory(string category) { notification.Category = category; return this; }
			public Builder SetLocalOnly(bool localOnly) => this;
			public Builder SetColor(int color) => this;
			public Builder AddAction(Action action) { notification.Actions.Add(action); return this; }

			public Notification Build()
			{
				Phone.Current.Res.File(notification.Icon);
				return notification;
			}
		}

		public class Action : Java.Lang.Object
		{
			public string Title { get; private set; }
			public PendingIntent Intent { get; private set; }

			public class Builder : Java.Lang.Object
			{
				private readonly Action action;

				public Builder(int icon, string title, PendingIntent intent)
				{
					Phone.Current.Res.File(icon);
					action = new Action { Title = title, Intent = intent };
				}

				public Action Build() => action;
			}
		}
	}

	public class NotificationManagerCompat
	{
		/// <summary>The packages that the user gave notification access to.</summary>
		public static ICollection<string> GetEnabledListenerPackages(Context context)
		{
			var phone = Phone.Current;
			// The list holds the app's own package or nothing, never any other package that has
			// access, unlike Android.
			return phone.NotificationAccess ? new List<string> { phone.PackageName } : new List<string>();
		}
	}
}

namespace Android.Support.V4.Content
{
	public class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			var phone = Phone.Current;
			return phone.DeclaredPermissions.Contains(permission) && phone.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;
		}

		public static int GetColor(Context context, int id) => Phone.Current.Res.Color(id);
	}
}

namespace Android.Support.V4.View
{
	public class GravityCompat
	{
		public const int Start = 8388611;
	}
}

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context) { }

		public bool IsOpen { get; private set; }
		/// <summary>
		/// Android opens the drawer on the edge that the gravity names, but this stub ignores the
		/// gravity and keeps one open flag for the whole layout.
		/// </summary>
		public void OpenDrawer(int gravity) { IsOpen = true; }
		public void CloseDrawers() { IsOpen = false; }
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Activity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
		{
			SupportActionBar = new ActionBar(toolbar);
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		private readonly Android.Support.V7.Widget.Toolbar toolbar;
		internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { this.toolbar = toolbar; }

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { toolbar.HomeShown = showHomeAsUp; }
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetHomeAsUpIndicator(int resId) { Phone.Current.Res.File(resId); }
		/// <summary>
		/// Android fails on a resource id of 0, but this stub treats 0 as an empty title.
		/// </summary>
		public void SetTitle(int resId) { toolbar.Title = resId != 0 ? Phone.Current.Resources.GetText(resId) : ""; }
	}

	public class AlertDialog : Java.Lang.Object
	{
		private string title, message, positive, negative;
		private EventHandler<DialogClickEventArgs> onPositive, onNegative;

		internal void Press(bool positiveButton)
		{
			if (positiveButton) onPositive?.Invoke(this, new DialogClickEventArgs(-1));
			else onNegative?.Invoke(this, new DialogClickEventArgs(-2));
		}

		public override string ToString() => "dialog: '" + title + "' '" + message + "' [positive: " + positive + "] [negative: " + negative + "]";

		public class Builder : Java.Lang.Object
		{
			private readonly AlertDialog dialog = new AlertDialog();

			public Builder(Context context) { }

			public Builder SetTitle(string title) { dialog.title = title; return this; }
			public Builder SetMessage(string message) { dialog.message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.positive = text; dialog.onPositive = handler; return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.negative = text; dialog.onNegative = handler; return this; }

			public AlertDialog Show()
			{
				Phone.Current.Dialog = dialog;
				return dialog;
			}
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }

		public string Title { get; set; }
		internal bool HomeShown;

		public override string Describe() => (!string.IsNullOrEmpty(Title) ? " '" + Title + "'" : "") + (HomeShown ? " [home]" : "") + base.Describe();
	}

	public class SwitchCompat : CompoundButton { public SwitchCompat(Context context) : base(context) { } }
}

namespace Android.Support.Design.Widget
{
	public class NavigationView : FrameLayout
	{
		public NavigationView(Context context) : base(context) { }

		public IMenu Menu { get; } = new Android.Views.Menu();
		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		public void InflateMenu(int resId)
		{
			var res = Phone.Current.Res;
			// Android nests the items of a submenu under their parent item, but Descendants
			// flattens them into the top menu here, and only the id and title attributes are read.
			foreach (var item in XDocument.Load(res.File(resId)).Descendants("item"))
				Menu.Items.Add(new MenuItem(res.Reference(Attr(item, "id")), res.Text(Attr(item, "title"), Phone.Current.Language)));
		}

		internal void Select(int id)
		{
			var item = Menu.Items.FirstOrDefault(i => i.ItemId == id) ?? throw new InvalidOperationException("no such menu item");
			NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));
		}

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(IMenuItem item) { MenuItem = item; }
			public IMenuItem MenuItem { get; }
		}
	}

	public class CheckableImageButton : ImageButton
	{
		public CheckableImageButton(Context context) : base(context) { }

		public bool Checked { get; set; }

		public override string Describe() => (Checked ? " [x]" : " [ ]") + base.Describe();
	}

	public class TextInputLayout : LinearLayout { public TextInputLayout(Context context) : base(context) { } }
	public class TextInputEditText : EditText { public TextInputEditText(Context context) : base(context) { } }
}

namespace Android.Support.Percent
{
	public class PercentRelativeLayout : RelativeLayout { public PercentRelativeLayout(Context context) : base(context) { } }
}

namespace Com.Airbnb.Lottie
{
	public class LottieAnimationView : ImageView
	{
		public LottieAnimationView(Context context) : base(context) { }

		private string played;
		public void PlayAnimation() { played = "played"; }
		public void ReverseAnimation() { played = "reversed"; }

		public override string Describe() => (played != null ? " lottie=" + played : "") + base.Describe();
	}
}
