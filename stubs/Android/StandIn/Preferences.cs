// Stand-in for Android's SharedPreferences: one XML file each in the phone's data folder, in
// Android's own format. Nothing changes before Commit; Clear is applied first; listeners hear
// each changed key on the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace StandIn
{
	/// <summary>
	/// Keeps one preferences file as a map in memory and on disk. Edit hands out an editor that
	/// gathers puts, removals and a clear until Commit passes them to Apply, which changes the map
	/// under its lock, rewrites the file and tells listeners of each changed key.
	/// </summary>
	public class Preferences : ISharedPreferences
	{
		private readonly Phone phone;
		private readonly string file;
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

		public Preferences(Phone phone, string file)
		{
			this.phone = phone;
			this.file = file;
			if (!File.Exists(file)) return;
			foreach (var e in XDocument.Load(file).Root.Elements())
			{
				var name = (string)e.Attribute("name");
				var value = (string)e.Attribute("value");
				switch (e.Name.LocalName)
				{
					case "string": values[name] = e.Value; break;
					case "boolean": values[name] = bool.Parse(value); break;
					case "int": values[name] = int.Parse(value); break;
					case "long": values[name] = long.Parse(value); break;
					case "float": values[name] = float.Parse(value, CultureInfo.InvariantCulture); break;
				}
			}
		}

		private T Get<T>(string key, T defValue)
		{
			lock (values) return values.TryGetValue(key, out var value) ? (T)value : defValue;
		}

		public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }
		public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
		{
			// Listeners are held by strong reference in this stub, unlike Android, which keeps
			// only weak references, so a listener nothing else refers to can be collected there
			// and stop hearing changes.
			lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener);
		}

		public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
		{
			lock (listeners) listeners.Remove(listener);
		}

		private void Apply(bool clear, Dictionary<string, object> changes)
		{
			var changed = new List<string>();
			lock (values)
			{
				if (clear) values.Clear();
				foreach (var change in changes)
				{
					if (change.Value == null ? !values.Remove(change.Key) : values.TryGetValue(change.Key, out var old) && old.Equals(change.Value))
						continue;
					if (change.Value != null) values[change.Key] = change.Value;
					changed.Add(change.Key);
				}
				Save();
			}
			if (changed.Count == 0) return;
			Action notify = () =>
			{
				foreach (var key in changed)
					foreach (var listener in listeners.ToList())
						listener.OnSharedPreferenceChanged(this, key);
			};
			if (phone.Main.IsCurrent) notify(); else phone.Main.Post(notify);
		}

		private void Save()
		{
			var map = new XElement("map", values.Select(p => p.Value is string s
				? new XElement("string", new XAttribute("name", p.Key), s)
				: new XElement(Kind(p.Value), new XAttribute("name", p.Key), new XAttribute("value", Convert.ToString(p.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(file + ".new");
			File.Move(file + ".new", file, true);
		}

		private static string Kind(object value) => value is bool ? "boolean" : value is int ? "int" : value is long ? "long" : "float";

		private class Editor : ISharedPreferencesEditor
		{
			private readonly Preferences prefs;
			private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			private bool clear;

			public Editor(Preferences prefs) { this.prefs = prefs; }

			private ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);
			public ISharedPreferencesEditor Clear() { clear = true; return this; }

			public bool Commit()
			{
				prefs.Apply(clear, changes);
				clear = false;
				changes.Clear();
				return true;
			}
		}
	}
}
