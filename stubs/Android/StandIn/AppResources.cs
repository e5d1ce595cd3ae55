// Stand-in for the Android resource system: finds the app's resources by the ids of its
// Resource class (Resource.designer.cs) and reads them from the Resources folder, per language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
	public class AppResources
	{
		public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
		{
			{ "Animation", "anim" }, { "Array", "array" }, { "Color", "color" }, { "Drawable", "drawable" }, { "Id", "id" },
			{ "Layout", "layout" }, { "Menu", "menu" }, { "Raw", "raw" }, { "String", "string" }, { "Style", "style" },
		};

		private readonly string dir;
		private readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
		private readonly Dictionary<(string, string), int> byName = new Dictionary<(string, string), int>();
		private readonly Dictionary<string, Dictionary<string, XElement>> values = new Dictionary<string, Dictionary<string, XElement>>();

		public AppResources(Type resourceClass, string dir)
		{
			this.dir = dir;
			foreach (var nested in resourceClass.GetNestedTypes())
			{
				if (!Kinds.TryGetValue(nested.Name, out var kind)) continue;
				foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
				{
					var id = (int)field.GetRawConstantValue();
					var name = kind == "style" ? field.Name.Replace('_', '.') : field.Name;
					byId[id] = (kind, name);
					byName[(kind, name)] = id;
				}
			}
			foreach (var folder in Directory.GetDirectories(dir, "values*"))
			{
				var table = values[Path.GetFileName(folder)] = new Dictionary<string, XElement>();
				foreach (var file in Directory.GetFiles(folder, "*.xml"))
					foreach (var e in XDocument.Load(file).Root.Elements())
						table[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e;
			}
		}

		public (string Kind, string Name) Find(int id)
		{
			if (!byId.TryGetValue(id, out var found)) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return found;
		}

		public string Name(int id) => Find(id).Name;

		public int Id(string kind, string name)
		{
			if (!byName.TryGetValue((kind, name), out var id)) throw new NotFoundException("No " + kind + " resource named " + name);
			return id;
		}

		/// <summary>Resolves "@kind/name" or "@+id/name" to its id.</summary>
		public int Reference(string reference)
		{
			var parts = reference.TrimStart('@', '+').Split('/');
			return Id(parts[0], parts[1]);
		}

		public string File(int id)
		{
			var (kind, name) = Find(id);
			var folder = Path.Combine(dir, kind);
			var file = Directory.Exists(folder)
				? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				: null;
			if (file == null) throw new NotFoundException("File res/" + kind + "/" + name + " not found");
			return file;
		}

		private XElement Value(string kind, string name, string language)
		{
			// Only the bare language folder and the default folder are tried, so Android's region
			// and other qualifiers, such as values-en-rUS or values-night, are never picked.
			foreach (var folder in new[] { "values-" + language, "values" })
				if (values.TryGetValue(folder, out var table) && table.TryGetValue(kind + "/" + name, out var e))
					return e;
			throw new NotFoundException("No " + kind + " resource named " + name);
		}

		public string String(int id, string language)
		{
			var (kind, name) = Find(id);
			return Unescape(Value("string", name, language).Value);
		}

		public string[] StringArray(int id, string language)
		{
			return Value("string-array", Find(id).Name, language).Elements("item").Select(i => Unescape(i.Value)).ToArray();
		}

		public int Color(int id)
		{
			var hex = Value("color", Find(id).Name, null).Value.Trim().TrimStart('#');
			// Only the six- and eight-digit forms come out as Android reads them; Android also
			// accepts #RGB and #ARGB.
			if (hex.Length == 6) hex = "FF" + hex;
			return unchecked((int)Convert.ToUInt32(hex, 16));
		}

		public bool HasStyle(string name) => byName.ContainsKey(("style", name)) && values["values"].ContainsKey("style/" + name);

		/// <summary>Text of an attribute: "@string/name" is looked up in the language, anything else is literal.</summary>
		public string Text(string value, string language)
		{
			if (value == null || !value.StartsWith("@string/")) return value;
			return String(Reference(value), language);
		}

		private static string Unescape(string s)
		{
			return s.Trim().Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
		}
	}

	public class NotFoundException : Exception
	{
		public NotFoundException(string message) : base(message) { }
	}
}
