// Stand-in for the Unity engine: Resources (reads a folder of text/JSON assets; art that is not there is a
// blank placeholder) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private byte[] m_Bytes;
		private string m_Text;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text; m_Bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return m_Text ?? (m_Text = Encoding.UTF8.GetString(m_Bytes)); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		private static string s_Root;
		private static Dictionary<string, List<string>> s_Index;
		private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		private static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };
		private static readonly Dictionary<string, Type> s_ArtExt = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".png", typeof(Texture2D) }, { ".jpg", typeof(Texture2D) }, { ".jpeg", typeof(Texture2D) }, { ".tga", typeof(Texture2D) }, { ".psd", typeof(Texture2D) },
			{ ".bmp", typeof(Texture2D) }, { ".gif", typeof(Texture2D) }, { ".exr", typeof(Texture2D) }, { ".tif", typeof(Texture2D) },
			{ ".mat", typeof(Material) }, { ".mesh", typeof(Mesh) }, { ".wav", typeof(AudioClip) }, { ".ogg", typeof(AudioClip) }, { ".mp3", typeof(AudioClip) },
			{ ".aif", typeof(AudioClip) }, { ".anim", typeof(AnimationClip) }, { ".shader", typeof(Shader) }, { ".ttf", typeof(Font) }, { ".otf", typeof(Font) },
			{ ".fontsettings", typeof(Font) }, { ".fbx", typeof(GameObject) }, { ".obj", typeof(GameObject) }, { ".blend", typeof(GameObject) }, { ".prefab", typeof(GameObject) },
		};

		/// <summary>Art types that load as a blank placeholder when no file is there.</summary>
		private static readonly Type[] s_PlaceholderTypes =
		{
			typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Mesh), typeof(AudioClip), typeof(AnimationClip), typeof(Shader), typeof(Font), typeof(Sprite), typeof(GameObject),
		};

		internal static string Root
		{
			get
			{
				if (s_Root == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
					s_Root = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : (FindUp(AppContext.BaseDirectory) ?? FindUp(Directory.GetCurrentDirectory()) ?? "");
				}
				return s_Root;
			}
			set
			{
				s_Root = value == null ? null : Path.GetFullPath(value);
				s_Index = null;
				s_Cache.Clear();
			}
		}

		private static string FindUp(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, "src", "Resources");
				if (Directory.Exists(p)) return p;
			}
			return null;
		}

		/// <summary>Asset path without extension (as Resources.Load takes it) to its files.</summary>
		private static Dictionary<string, List<string>> Index
		{
			get
			{
				if (s_Index != null) return s_Index;
				Dictionary<string, List<string>> index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
				string root = Root;
				if (root.Length > 0 && Directory.Exists(root))
				{
					foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
					{
						if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
						string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
						string key = StripExtension(rel);
						List<string> l;
						if (!index.TryGetValue(key, out l)) index[key] = l = new List<string>();
						l.Add(file);
					}
				}
				return s_Index = index;
			}
		}

		private static string StripExtension(string rel)
		{
			string lower = rel.ToLowerInvariant();
			if (lower.EndsWith(".prefab.json")) return rel.Substring(0, rel.Length - 12);
			if (lower.EndsWith(".asset.json")) return rel.Substring(0, rel.Length - 11);
			int slash = rel.LastIndexOf('/');
			int dot = rel.LastIndexOf('.');
			return dot > slash + 0 && dot > 0 ? rel.Substring(0, dot) : rel;
		}

		private static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }

		private static Object LoadFile(string file, string path)
		{
			string key = "file:" + file;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached) return cached;
			string name = Path.GetFileName(path);
			string lower = file.ToLowerInvariant();
			Object o = null;
			if (lower.EndsWith(".prefab.json")) o = Json.LoadPrefab(File.ReadAllText(file), name);
			else if (lower.EndsWith(".asset.json")) o = Json.LoadScriptableObject(File.ReadAllText(file), name);
			else
			{
				string ext = Path.GetExtension(file);
				Type art;
				if (Array.IndexOf(s_TextExt, ext.ToLowerInvariant()) >= 0) o = new TextAsset(File.ReadAllBytes(file));
				else if (s_ArtExt.TryGetValue(ext, out art))
				{
					// Only textures take the file's image bytes, and only .wav audio takes its
					// samples. Materials, meshes, models, fonts, shaders, animation clips and
					// other audio stay blank placeholders that hold none of the file's content,
					// unlike Unity, which loads the imported asset.
					o = Placeholder(art, name);
					if (o is Texture2D) ((Texture2D)o).LoadImage(File.ReadAllBytes(file));
					else if (o is AudioClip && ext.ToLowerInvariant() == ".wav") ((AudioClip)o).ReadWav(File.ReadAllBytes(file));
				}
			}
			if (o != null)
			{
				o.name = name;
				s_Cache[key] = o;
			}
			return o;
		}

		internal static Object Placeholder(Type type, string name)
		{
			Object o;
			if (type == typeof(GameObject))
			{
				bool prev = Engine.s_BuildingPrefab;
				Engine.s_BuildingPrefab = true;
				try { o = new GameObject(name); }
				finally { Engine.s_BuildingPrefab = prev; }
			}
			else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(2, 2);
			else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
			else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		private static Object Convert(Object o, Type type)
		{
			if (o == null || type.IsInstanceOfType(o)) return o;
			GameObject go = o as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			if (o is Texture2D && type == typeof(Sprite))
			{
				Texture2D t = (Texture2D)o;
				Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
				s.name = t.name;
				return s;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			path = Normalize(path);
			List<string> files;
			if (Index.TryGetValue(path, out files))
			{
				foreach (string f in files)
				{
					Object o = Convert(LoadFile(f, path), systemTypeInstance);
					if (o != null) return o;
				}
			}
			// A path with no matching file, or none convertible to the requested type, still gives
			// an object for the art types in s_PlaceholderTypes. That object is a blank one named
			// after the last path segment and cached per type and path, so a repeated Load returns
			// the same instance. Unity returns null for any missing asset.
			if (Array.IndexOf(s_PlaceholderTypes, systemTypeInstance) < 0) return null;
			string key = "placeholder:" + systemTypeInstance.Name + ":" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached) return cached;
			Object p = Placeholder(systemTypeInstance, Path.GetFileName(path));
			s_Cache[key] = p;
			return p;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload == null) return;
			// Only drops the object from this stub's cache, so the next Load of that path builds a
			// fresh instance; Unity frees the asset's memory instead.
			foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(s_Cache))
			{
				if (ReferenceEquals(kv.Value, assetToUnload)) s_Cache.Remove(kv.Key);
			}
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
