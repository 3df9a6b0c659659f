// Stand-in for the Unity engine: Instantiate's deep clone with Unity's serialization rules, JsonUtility,
// and the JSON prefab / ScriptableObject format that Resources reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static Object Instantiate(Object original)
		{
			if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).gameObject;
			if (src == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.CopyEngineState(original);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject) Engine.ScriptableObjectCreated((ScriptableObject)copy);
				return copy;
			}
			List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(src, null, map, comps);
			foreach (KeyValuePair<Component, Component> kv in comps)
			{
				if (kv.Key is Behaviour) ((Behaviour)kv.Value).m_Enabled = ((Behaviour)kv.Key).m_Enabled;
				CopyFields(kv.Key, kv.Value, map);
				kv.Value.CopyEngineState(kv.Key);
			}
			root.name = src.name + "(Clone)";
			Transform t = root.transform;
			t.position = src.transform.position;
			t.rotation = src.transform.rotation;
			root.SetActive(src.m_ActiveSelf);
			return (Object)map[original];
		}

		private static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> comps)
		{
			GameObject dst = new GameObject(src.name);
			if (parent == null) dst.m_ActiveSelf = false;
			else
			{
				dst.transform.SetParent(parent.transform, false);
				dst.m_ActiveSelf = src.m_ActiveSelf;
			}
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.hideFlags = src.hideFlags;
			Transform st = src.transform, dt = dst.transform;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			map[src] = dst;
			map[st] = dt;
			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component d = dst.AddComponent(c.GetType(), false);
				map[c] = d;
				comps.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform child in st.m_Children.ToArray())
			{
				if (!child.m_Destroyed) CloneTree(child.gameObject, dst, map, comps);
			}
			return dst;
		}

		/// <summary>Copies the fields Unity would serialize (engine classes: all fields not marked NonSerialized).</summary>
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (f.DeclaringType.Assembly != s_Engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = t.GetGenericArguments()[0];
				return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);
			}
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
			if (t.Assembly == s_Engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
			string an = t.Assembly.GetName().Name;
			if (an.StartsWith("System") || an == "mscorlib" || an == "netstandard") return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			// A null reference stays null in the clone here, whereas Unity's serializer gives a
			// null field of a serializable plain class a new default instance when it copies.
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			Object o = v as Object;
			if (o != null)
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : v;
			}
			if (depth > 10) return null;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (v is IList && t.IsGenericType)
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) r.Add(CopyValue(e, map, depth + 1));
				return r;
			}
			if (t.IsValueType && (t.Assembly == s_Engine || t.IsPrimitive)) return v;
			if (!IsSerializableType(t)) return t.IsValueType ? v : null;
			object copy = Activator.CreateInstance(t, true);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}

	internal struct JsonContext
	{
		public GameObject root;
	}

	internal static class Json
	{
		private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> s_Members = new Dictionary<Type, Dictionary<string, MemberInfo>>();

		internal static JsonElement Parse(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				return doc.RootElement.Clone();
			}
		}

		private static MemberInfo FindMember(Type type, string key)
		{
			Dictionary<string, MemberInfo> byKey;
			lock (s_Members)
			{
				if (!s_Members.TryGetValue(type, out byKey)) s_Members[type] = byKey = new Dictionary<string, MemberInfo>();
				MemberInfo found;
				if (byKey.TryGetValue(key, out found)) return found;
			}
			MemberInfo m = null;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(flags))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (f.Name == key) { m = f; break; }
					foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
					{
						if (a.oldName == key) m = f;
					}
					if (m != null) break;
				}
				if (m != null) break;
				PropertyInfo p = t.GetProperty(key, flags);
				if (p != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0) m = p;
			}
			lock (s_Members) byKey[key] = m;
			return m;
		}

		/// <summary>Sets the members of target named by the keys of a JSON object.</summary>
		internal static void Apply(JsonElement obj, object target, JsonContext ctx)
		{
			if (obj.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON object expected for " + target.GetType().Name);
			Type type = target.GetType();
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				MemberInfo m = FindMember(type, p.Name);
				if (m == null)
				{
					if (p.Name != "type") Debug.LogWarning("JSON: " + type.Name + " has no field or property '" + p.Name + "'");
					continue;
				}
				FieldInfo f = m as FieldInfo;
				PropertyInfo pi = m as PropertyInfo;
				Type mt = f != null ? f.FieldType : pi.PropertyType;
				object existing = f != null ? f.GetValue(target) : (pi.GetGetMethod(true) != null ? pi.GetValue(target) : null);
				object value = Convert(p.Value, mt, ctx, existing, type.Name + "." + p.Name);
				if (f != null) f.SetValue(target, value);
				else pi.SetValue(target, value);
			}
		}

		private static float[] Floats(JsonElement e)
		{
			List<float> l = new List<float>();
			foreach (JsonElement x in e.EnumerateArray()) l.Add(x.GetSingle());
			return l.ToArray();
		}

		private static float At(float[] f, int i, float def) { return i < f.Length ? f[i] : def; }

		internal static object Convert(JsonElement e, Type type, JsonContext ctx, object existing, string where)
		{
			if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			Type nullable = Nullable.GetUnderlyingType(type);
			if (nullable != null) type = nullable;
			if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (type == typeof(bool))
			{
				if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) return e.GetBoolean();
				if (e.ValueKind == JsonValueKind.Number) return e.GetDouble() != 0;
				return bool.Parse(e.GetString());
			}
			if (type.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, e.GetInt64());
				return Enum.Parse(type, e.GetString(), true);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (e.ValueKind == JsonValueKind.String) return System.Convert.ChangeType(e.GetString(), type, CultureInfo.InvariantCulture);
				if (type == typeof(long) || type == typeof(ulong) || type == typeof(int) || type == typeof(uint) || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte))
				{
					long l;
					if (e.TryGetInt64(out l)) return System.Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
				}
				return System.Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
			}
			if (e.ValueKind == JsonValueKind.Array && type.Assembly == typeof(Object).Assembly && type.IsValueType)
			{
				float[] f = Floats(e);
				if (type == typeof(Vector2)) return new Vector2(At(f, 0, 0), At(f, 1, 0));
				if (type == typeof(Vector3)) return new Vector3(At(f, 0, 0), At(f, 1, 0), At(f, 2, 0));
				if (type == typeof(Vector4)) return new Vector4(At(f, 0, 0), At(f, 1, 0), At(f, 2, 0), At(f, 3, 0));
				if (type == typeof(Quaternion)) return f.Length >= 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.Euler(At(f, 0, 0), At(f, 1, 0), At(f, 2, 0));
				if (type == typeof(Color)) return new Color(At(f, 0, 0), At(f, 1, 0), At(f, 2, 0), At(f, 3, 1));
				if (type == typeof(Color32)) return new Color32((byte)At(f, 0, 0), (byte)At(f, 1, 0), (byte)At(f, 2, 0), (byte)At(f, 3, 255));
				if (type == typeof(Rect)) return new Rect(At(f, 0, 0), At(f, 1, 0), At(f, 2, 0), At(f, 3, 0));
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				JsonElement r;
				if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("ref", out r)) return Ref(r.GetString(), type, ctx, where);
				if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("asset", out r))
				{
					Object a = Resources.Load(r.GetString(), type);
					if (a == null) Debug.LogWarning("JSON: " + where + ": no asset '" + r.GetString() + "'");
					return a;
				}
				Debug.LogWarning("JSON: " + where + ": a Unity object is given as {\"ref\": path} or {\"asset\": path}");
				return existing;
			}
			if (type.IsArray && e.ValueKind == JsonValueKind.Array)
			{
				Type et = type.GetElementType();
				Array a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) a.SetValue(Convert(x, et, ctx, null, where + "[" + i + "]"), i++);
				return a;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && e.ValueKind == JsonValueKind.Array)
			{
				Type et = type.GetGenericArguments()[0];
				IList l = (IList)Activator.CreateInstance(type);
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) l.Add(Convert(x, et, ctx, null, where + "[" + i++ + "]"));
				return l;
			}
			if (type == typeof(object))
			{
				switch (e.ValueKind)
				{
					case JsonValueKind.String: return e.GetString();
					case JsonValueKind.Number: return e.GetDouble();
					case JsonValueKind.True: return true;
					case JsonValueKind.False: return false;
					default: return e.GetRawText();
				}
			}
			if (e.ValueKind == JsonValueKind.Object && !type.IsAbstract && !type.IsInterface)
			{
				object inst = existing != null && existing.GetType() == type ? existing : Activator.CreateInstance(type, true);
				Apply(e, inst, ctx);
				return inst;
			}
			Debug.LogWarning("JSON: " + where + ": cannot read " + e.ValueKind + " as " + type.Name);
			return existing;
		}

		private static object Ref(string path, Type type, JsonContext ctx, string where)
		{
			Transform t = ctx.root == null ? null : (string.IsNullOrEmpty(path) ? ctx.root.transform : ctx.root.transform.Find(path));
			if (t == null)
			{
				Debug.LogWarning("JSON: " + where + ": no object at '" + path + "'");
				return null;
			}
			if (type == typeof(GameObject)) return t.gameObject;
			if (type == typeof(Transform) || type == typeof(Component) || type == typeof(Object)) return type == typeof(Object) ? (object)t.gameObject : t;
			Component c = t.gameObject.GetComponent(type);
			if (c == null) Debug.LogWarning("JSON: " + where + ": no " + type.Name + " at '" + path + "'");
			return c;
		}

		/// <summary>Builds a prefab (not in the scene) from its JSON description.</summary>
		internal static GameObject LoadPrefab(string json, string name)
		{
			JsonElement e = Parse(json);
			List<KeyValuePair<Component, JsonElement>> comps = new List<KeyValuePair<Component, JsonElement>>();
			bool prev = Engine.s_BuildingPrefab;
			Engine.s_BuildingPrefab = true;
			GameObject root;
			try { root = Build(e, null, comps, name); }
			finally { Engine.s_BuildingPrefab = prev; }
			JsonContext ctx = new JsonContext { root = root };
			foreach (KeyValuePair<Component, JsonElement> kv in comps) Apply(kv.Value, kv.Key, ctx);
			return root;
		}

		private static GameObject Build(JsonElement e, GameObject parent, List<KeyValuePair<Component, JsonElement>> comps, string defaultName)
		{
			JsonElement v;
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			if (e.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
			if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			JsonContext none = new JsonContext();
			if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), none, null, "position");
			if (e.TryGetProperty("rotation", out v)) go.transform.localRotation = (Quaternion)Convert(v, typeof(Quaternion), none, null, "rotation");
			if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), none, null, "scale");
			List<Component> claimed = new List<Component>();
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement c in v.EnumerateArray())
				{
					string typeName = c.GetProperty("type").GetString();
					Type t = Engine.FindType(typeName, typeof(Component));
					if (t == null)
					{
						Debug.LogWarning("Prefab " + go.name + ": unknown component type '" + typeName + "'");
						continue;
					}
					Component comp = null;
					foreach (Component have in go.m_Components)
					{
						if (have.GetType() == t && !claimed.Contains(have) && (t == typeof(Transform) || have != go.transform)) { comp = have; break; }
					}
					if (comp == null) comp = go.AddComponent(t);
					claimed.Add(comp);
					comps.Add(new KeyValuePair<Component, JsonElement>(comp, c));
				}
			}
			if (e.TryGetProperty("children", out v))
			{
				foreach (JsonElement c in v.EnumerateArray()) Build(c, go, comps, "GameObject");
			}
			return go;
		}

		/// <summary>Builds a ScriptableObject asset: {"type": "Namespace.Class", ...fields}.</summary>
		internal static ScriptableObject LoadScriptableObject(string json, string name)
		{
			JsonElement e = Parse(json);
			JsonElement tn;
			Type t = e.TryGetProperty("type", out tn) ? Engine.FindType(tn.GetString(), typeof(ScriptableObject)) : null;
			if (t == null)
			{
				Debug.LogError("Asset " + name + ": unknown ScriptableObject type");
				return null;
			}
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(t, true);
			so.name = name;
			Apply(e, so, new JsonContext());
			Engine.ScriptableObjectCreated(so);
			return so;
		}
	}

	public static class JsonUtility
	{
		/// <summary>Fills the fields (and settable properties) of objectToOverwrite from a JSON object.</summary>
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			GameObject root = objectToOverwrite is Component ? ((Component)objectToOverwrite).transform.root.gameObject : objectToOverwrite as GameObject;
			// Unlike Unity's JsonUtility, this stub also sets private fields without
			// SerializeField and settable properties, and logs a warning for each unknown key
			// except one named type, where Unity ignores it silently. It also reads Unity object
			// fields only as {"ref": path} inside the target's root hierarchy or {"asset": path}
			// through Resources.Load. It accepts comments and trailing commas in the text.
			Json.Apply(Json.Parse(json), objectToOverwrite, new JsonContext { root = root });
		}
	}
}
