// Stand-in for the Unity engine: rendering types that only keep their state (renderers, meshes, materials,
// shaders, textures, sprites, fonts, text meshes, lights, trails), the Camera with real projection
// maths, and the immediate-mode GUI / Gizmos as no-op state holders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_Enabled = true;
		private Material[] m_Materials = new Material[0];
		[NonSerialized] private bool m_Instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// Always true in this stub, unlike Unity, where isVisible is true only while some camera
		/// sees the renderer.
		/// </summary>
		public bool isVisible { get { return true; } }
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; m_Instanced = true; }
		}
		private void Instance()
		{
			if (m_Instanced) return;
			m_Instanced = true;
			if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] == null) continue;
				Material m = new Material(m_Materials[i]);
				m.name = m_Materials[i].name + " (Instance)";
				m_Materials[i] = m;
			}
		}

		internal virtual Bounds LocalBounds()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
		}
		public Bounds bounds { get { return Physics.WorldBounds(transform, LocalBounds()); } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		private Transform[] m_Bones = new Transform[0];
		private Transform m_RootBone;
		private Mesh m_SharedMesh;
		private bool m_UpdateWhenOffscreen;

		public Transform[] bones { get { return (Transform[])m_Bones.Clone(); } set { m_Bones = value ?? new Transform[0]; } }
		public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }
		public bool updateWhenOffscreen { get { return m_UpdateWhenOffscreen; } set { m_UpdateWhenOffscreen = value; } }
		internal override Bounds LocalBounds() { return m_SharedMesh != null ? m_SharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); }
	}

	public class MeshFilter : Component
	{
		private Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public float weight0 { get; set; }
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private int[] m_Triangles = new int[0];
		private BoneWeight[] m_BoneWeights = new BoneWeight[0];
		private Matrix4x4[] m_BindPoses = new Matrix4x4[0];
		private Bounds m_Bounds;

		public Mesh() { }

		internal override void CopyEngineState(Object source)
		{
			Mesh m = (Mesh)source;
			m_Vertices = m.vertices; m_Normals = m.normals; m_UV = m.uv; m_UV2 = m.uv2;
			m_Colors = m.colors; m_BoneWeights = m.boneWeights; m_BindPoses = m.bindposes; m_Bounds = m.m_Bounds;
			m_Triangles = m.triangles;
		}

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); } }
		public BoneWeight[] boneWeights { get { return (BoneWeight[])m_BoneWeights.Clone(); } set { m_BoneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); } }
		public Matrix4x4[] bindposes { get { return (Matrix4x4[])m_BindPoses.Clone(); } set { m_BindPoses = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
		public int vertexCount { get { return m_Vertices.Length; } }
		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = m_UV2 = new Vector2[0];
			m_Colors = new Color[0]; m_BoneWeights = new BoneWeight[0]; m_Triangles = new int[0];
		}
	}

	public class Material : Object
	{
		[NonSerialized] private Dictionary<string, object> m_Props = new Dictionary<string, object>();
		[NonSerialized] private HashSet<string> m_Keywords = new HashSet<string>();
		private Shader m_Shader;

		public Material(Shader shader) { m_Shader = shader; m_Props["_Color"] = Color.white; }
		private Material() : this(Shader.Find("Standard")) { }
		public Material(Material source) { CopyEngineState(source); m_Shader = source.m_Shader; name = source.name; }

		internal override void CopyEngineState(Object source)
		{
			Material m = (Material)source;
			m_Props = new Dictionary<string, object>(m.m_Props);
			m_Keywords = new HashSet<string>(m.m_Keywords);
			renderQueue = m.renderQueue;
		}

		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		private T Get<T>(string name, T def) { object v; return m_Props.TryGetValue(name, out v) && v is T ? (T)v : def; }

		public void SetColor(string name, Color value) { m_Props[name] = value; }
		public Color GetColor(string name) { return Get(name, new Color(0f, 0f, 0f, 0f)); }
		public void SetFloat(string name, float value) { m_Props[name] = value; }
		public void SetTexture(string name, Texture value) { m_Props[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { m_Props[name + "_Offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_Offset", Vector2.zero); }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		private static readonly List<string> s_Names = new List<string>();
		private static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
		private static readonly HashSet<string> s_Keywords = new HashSet<string>();

		public Shader() { }

		public static Shader Find(string name)
		{
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
			return s;
		}
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id)) { id = s_Names.Count; s_Ids[name] = id; s_Names.Add(name); }
			return id;
		}
		internal static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : "#" + id; }

		public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
		public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
		public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
	}

	public sealed class ShaderVariantCollection : Object
	{
		public bool isWarmedUp { get; private set; }
		public void WarmUp() { isWarmedUp = true; }
	}

	public class Texture : Object
	{
		internal int m_Width, m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; this.format = format; }
		private Texture2D() : this(2, 2) { }

		public TextureFormat format { get; private set; }

		/// <summary>Takes the size of a PNG or JPEG image; the pixels stay blank.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) { m_Width = m_Height = 8; return false; }
			m_Width = w; m_Height = h;
			return true;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }

		public static RenderTexture active { get; set; }
		public int depth { get; set; }

		/// <summary>
		/// Always returns true and allocates nothing in this stub, unlike Unity, which creates the
		/// GPU resource; Release and DiscardContents below likewise do nothing.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents() { }
	}

	public sealed class Sprite : Object
	{
		private Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		}
	}

	public sealed class Font : Object
	{
		public Font() { }

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which adds the requested characters to the font
		/// texture.
		/// </summary>
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
	}

	public sealed class TextMesh : Component
	{
		private string m_Text = "";
		private Font m_Font;
		private int m_FontSize;
		private float m_CharacterSize = 1f;
		private TextAnchor m_Anchor;
		private TextAlignment m_Alignment;
		private Color m_Color = Color.white;

		public string text { get { return m_Text; } set { m_Text = value; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }
		public TextAnchor anchor { get { return m_Anchor; } set { m_Anchor = value; } }
		public TextAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public sealed class Light : Behaviour
	{
		private LightType m_Type = LightType.Point;

		public LightType type { get { return m_Type; } set { m_Type = value; } }
	}

	public sealed class TrailRenderer : Renderer
	{
		private float m_Time = 5f;

		public float time { get { return m_Time; } set { m_Time = value; } }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Clear removes every point of the trail.
		/// </summary>
		public void Clear() { }
	}

	public sealed class Camera : Behaviour
	{
		private float m_FieldOfView = 60f;
		private float m_Near = 0.3f;
		private float m_Depth;
		private int m_CullingMask = -1;
		private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		private RenderTexture m_TargetTexture;
		private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[NonSerialized] private float m_Aspect = -1f;

		public static Camera main
		{
			// Unlike Unity, which returns null when no enabled camera carries the MainCamera tag,
			// this stub falls back to the first enabled camera found.
			get
			{
				Camera first = null;
				foreach (Object o in Engine.FindObjects(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (!c.enabled) continue;
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				return first;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> l = new List<Camera>();
				foreach (Object o in Engine.FindObjects(typeof(Camera))) if (((Camera)o).enabled) l.Add((Camera)o);
				return l.ToArray();
			}
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		public Rect pixelRect { get { return new Rect(m_Rect.x * FullWidth, m_Rect.y * FullHeight, pixelWidth, pixelHeight); } }
		private int FullWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
		private int FullHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }
		public int pixelWidth { get { return Mathf.RoundToInt(FullWidth * m_Rect.width); } }
		public int pixelHeight { get { return Mathf.RoundToInt(FullHeight * m_Rect.height); } }
		public float aspect { get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); } set { m_Aspect = value; } }

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which ties the projection back to the camera
		/// settings; this stub keeps no matrix, and ViewportToLocal and WorldToViewportPoint below
		/// build the projection from fieldOfView and aspect on every call.
		/// </summary>
		public void ResetProjectionMatrix() { }
		public void ResetWorldToCameraMatrix() { }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Render draws the camera's view into its
		/// target.
		/// </summary>
		public void Render() { }
		// Camera space here: x right, y up, z forward (distance in front of the camera).
		private Vector3 ViewportToLocal(Vector3 v)
		{
			float halfH = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
			float halfW = halfH * aspect;
			return new Vector3((2f * v.x - 1f) * halfW, (2f * v.y - 1f) * halfH, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) { return transform.position + transform.rotation * ViewportToLocal(position); }
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
			float halfW = halfH * aspect;
			if (Mathf.Abs(halfH) < 1E-12f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(l.x / halfW * 0.5f + 0.5f, l.y / halfH * 0.5f + 0.5f, l.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / Mathf.Max(1f, r.width), (position.y - r.y) / Mathf.Max(1f, r.height), position.z);
		}
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_Near));
			return new Ray(origin, origin - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public class GUIStyle
	{
		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
		public string name { get; set; } = "";
	}

	/// <summary>Immediate-mode GUI: nothing is drawn and no control is ever pressed.</summary>
	public static class GUI
	{
		public static void DragWindow() { }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
		public static void Space(float pixels) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
	}

	/// <summary>Editor gizmos: nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
