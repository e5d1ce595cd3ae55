// Stand-in for Mono.Android's Android.Views, Android.Views.Animations, Android.Widget and
// Android.Text namespaces: views built from the app's layouts, their events and what they show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views.Animations;
using StandIn;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum SoftInput { AdjustResize = 16 }

	[Flags]
	public enum WindowManagerFlags { Fullscreen = 1024 }

	public class Window : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; private set; }
		public bool Fullscreen => Flags.HasFlag(WindowManagerFlags.Fullscreen);
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { Flags = (Flags & ~mask) | (flags & mask); }
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		public View(Context context) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; } = NoId;
		public ViewGroup Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public float Alpha { get; set; } = 1f;
		public bool Enabled { get; set; } = true;
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams();
		public Animation Animation { get; private set; }

		private EventHandler click;
		public event EventHandler Click { add { click += value; } remove { click -= value; } }
		public bool HasOnClickListeners => click != null;
		public virtual bool Clickable => click != null;

		public virtual void PerformClick() => click?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// A view of another type gives null here through as, unlike Xamarin.Android's
		/// FindViewById&lt;T&gt;, which throws InvalidCastException.
		/// </summary>
		public T FindViewById<T>(int id) where T : View => Find(id) as T;

		internal virtual View Find(int id) => Id == id ? this : null;

		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
		/// <summary>
		/// Only remembers the animation so that Describe can show it; Android also plays it on the
		/// view.
		/// </summary>
		public void StartAnimation(Animation animation) { Animation = animation; }
		public void ClearAnimation() { Animation = null; }

		/// <summary>What the phone's screen shows of this view, besides its id and type.</summary>
		public virtual string Describe()
		{
			return (Enabled ? "" : " disabled") + (Alpha != 1f ? " alpha=" + Alpha.ToString(CultureInfo.InvariantCulture) : "")
				+ (Animation != null ? " animation=" + Animation.Name : "");
		}

		/// <summary>Reads the attributes that the stand-in knows from a layout element.</summary>
		internal virtual void Inflate(XElement element, AppResources res, string language)
		{
			var id = Attr(element, "id");
			if (id != null) Id = res.Reference(id);
			switch (Attr(element, "visibility"))
			{
				case "gone": Visibility = ViewStates.Gone; break;
				case "invisible": Visibility = ViewStates.Invisible; break;
			}
		}

		internal static string Attr(XElement element, string name) => (string)element.Attribute(AppResources.AndroidNs + name);
	}

	public class ViewPropertyAnimator : Java.Lang.Object
	{
		private readonly View view;
		internal ViewPropertyAnimator(View view) { this.view = view; }
		/// <summary>
		/// The duration is ignored and Alpha sets the value at once, where Android fades the view
		/// to it over the duration.
		/// </summary>
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
	}

	public class ViewGroup : View
	{
		public ViewGroup(Context context) : base(context) { }

		public readonly List<View> Children = new List<View>();

		/// <summary>
		/// A child that already has a parent is added anyway, where Android refuses it with
		/// IllegalStateException.
		/// </summary>
		public void AddView(View child) { child.Parent = this; Children.Add(child); }
		/// <summary>
		/// The removed children keep their Parent here, while Android clears it on removal.
		/// </summary>
		public void RemoveAllViews() { Children.Clear(); }

		internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object { }
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private readonly Context context;
		public LayoutInflater(Context context) { this.context = context; }

		public View Inflate(int resource, ViewGroup root)
		{
			var res = Phone.Current.Res;
			var view = Create(XDocument.Load(res.File(resource)).Root, res, Phone.Current.Language);
			// With a root, the inflated view is added to it and returned, while Android's
			// two-argument Inflate returns the root instead.
			root?.AddView(view);
			return view;
		}

		private View Create(XElement element, AppResources res, string language)
		{
			var tag = element.Name.LocalName;
			var name = tag.Contains('.')
				? string.Join(".", tag.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)))
				: new[] { "Android.Widget.", "Android.Views." }.Select(n => n + tag).First(n => typeof(View).Assembly.GetType(n) != null);
			var type = typeof(View).Assembly.GetType(name) ?? throw new InvalidOperationException("Binary XML: error inflating class " + tag);
			var view = (View)Activator.CreateInstance(type, context);
			view.Inflate(element, res, language);
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Create(child, res, language));
			return view;
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string TitleFormatted { get; }
	}

	public interface IMenu
	{
		IList<IMenuItem> Items { get; }
		void Clear();
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
		public int ItemId { get; }
		public string TitleFormatted { get; }
	}

	public class Menu : Java.Lang.Object, IMenu
	{
		public IList<IMenuItem> Items { get; } = new List<IMenuItem>();
		public void Clear() => Items.Clear();
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		internal Animation(string name) { Name = name; }
		public string Name { get; }
	}

	public class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id)
		{
			var res = Phone.Current.Res;
			// The file is loaded only to check that it exists and parses; the animation keeps just
			// its name and none of its settings.
			XDocument.Load(res.File(id));
			return new Animation(res.Name(id));
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		private string text;
		/// <summary>
		/// The duration is ignored, and Show writes an event line instead of showing anything on
		/// screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show() => Phone.Current.Record("toast: " + text);
	}

	public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
	public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
	public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }
	public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }

		private string text = "";
		public string Hint { get; set; }
		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text
		{
			get => text;
			set { text = value ?? ""; TextChanged?.Invoke(this, new TextChangedEventArgs(text)); }
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => new Java.Lang.String(text);
			set => Text = value?.ToString();
		}

		public override string Describe() => (text.Length > 0 ? " '" + text + "'" : Hint != null ? " hint '" + Hint + "'" : "") + base.Describe();

		internal override void Inflate(XElement element, AppResources res, string language)
		{
			base.Inflate(element, res, language);
			text = res.Text(Attr(element, "text"), language) ?? "";
			Hint = res.Text(Attr(element, "hint"), language);
		}
	}

	public class EditText : TextView { public EditText(Context context) : base(context) { } }

	public class Button : TextView { public Button(Context context) : base(context) { } }

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }

		private bool isChecked;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public virtual void Toggle() => Checked = !Checked;
		public override bool Clickable => true;

		public override void PerformClick()
		{
			Toggle();
			base.PerformClick();
		}

		public override string Describe() => (Checked ? " [x]" : " [ ]") + base.Describe();

		internal override void Inflate(XElement element, AppResources res, string language)
		{
			base.Inflate(element, res, language);
			isChecked = Attr(element, "checked") == "true";
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }

		// A tap checks a radio button in its group; it never unchecks it.
		public override void Toggle()
		{
			if (Checked) return;
			if (Parent is RadioGroup group) group.Check(Id); else Checked = true;
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public int CheckedRadioButtonId { get; private set; } = NoId;

		public void Check(int id)
		{
			if (id == CheckedRadioButtonId) return;
			CheckedRadioButtonId = id;
			foreach (var button in Children.OfType<RadioButton>())
				button.Checked = button.Id == id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}

		public void ClearCheck() => Check(NoId);

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
			public int CheckedId { get; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		private string image;

		public void SetImageResource(int resId)
		{
			var res = Phone.Current.Res;
			res.File(resId);
			image = res.Name(resId);
		}

		public void SetImageDrawable(Drawable drawable) { image = drawable?.Name; }

		public override string Describe() => (image != null ? " image=" + image : "") + base.Describe();

		internal override void Inflate(XElement element, AppResources res, string language)
		{
			base.Inflate(element, res, language);
			var src = Attr(element, "src");
			if (src != null) SetImageResource(res.Reference(src));
		}
	}

	public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }
}

namespace Android.Text
{
	/// <summary>
	/// Only the text is carried, while Android's event args also give Start, BeforeCount and
	/// AfterCount.
	/// </summary>
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text) { Text = text; }
		public IEnumerable<char> Text { get; }
	}

	public interface ISpanned : Java.Lang.ICharSequence { }

	public enum FromHtmlOptions { ModeLegacy = 0 }

	public class Html
	{
		public interface IImageGetter { }
		public interface ITagHandler { }

		public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy, null, null);

		/// <summary>Renders the HTML as the text it shows: tags dropped, paragraphs and line breaks kept.</summary>
		public static ISpanned FromHtml(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler)
		{
			var text = Regex.Replace(source ?? "", @"\s+", " ");
			text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"</?(p|div|h\d)[^>]*>", "\n\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]+>", "");
			text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, @" *\n *", "\n"));
			// The result is plain text with no spans, so bold, links and other styles are lost,
			// unlike Android.
			return new Spanned(Regex.Replace(text, @"\n{3,}", "\n\n").Trim());
		}

		private class Spanned : Java.Lang.String, ISpanned
		{
			public Spanned(string text) : base(text) { }
		}
	}
}
