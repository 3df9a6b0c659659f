// Stand-in for the Unity engine (UnityEngine assembly): attributes, enums and small shared types.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Declares Unity's attributes, enums and small types so that code naming them compiles. The
	/// attributes keep their arguments, but no code in this file acts on them. Several enums carry
	/// only a few of Unity's members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MultilineAttribute : PropertyAttribute
	{
		public readonly int lines;
		public MultilineAttribute() { lines = 3; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;
		/// <summary>
		/// Only the one-type constructor exists here, so m_Type1 and m_Type2 stay null, while Unity
		/// also has constructors taking two or three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public enum Space { World = 0, Self = 1 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

	public enum HideFlags { None = 0 }

	public enum RuntimePlatform
	{
		OSXEditor = 0, Android = 11,
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	public enum ScreenOrientation { Unknown = 0 }

	public enum TextureFormat
	{
		RGBA32 = 4, ARGB32 = 5, RGB565 = 7,
	}

	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

	/// <summary>
	/// Empty here, while Unity's TextAnchor has nine values, from UpperLeft to LowerRight.
	/// </summary>
	public enum TextAnchor { }

	public enum FontStyle { Normal = 0 }

	public enum LightType { Point = 2 }

	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	public enum PlayMode { StopSameLayer = 0 }

	public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

	/// <summary>Sleep timeout constants (a static class with int constants, as in Unity).</summary>
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		private string m_oldName;
		public FormerlySerializedAsAttribute(string oldName) { m_oldName = oldName; }
		public string oldName { get { return m_oldName; } }
	}
}

namespace UnityEngine.EventSystems
{
	/// <summary>Stand-in for Unity's EventSystems namespace: one type, so the namespace a using names exists.</summary>
	public interface IEventSystemHandler { }
}

namespace UnityEngine.Analytics
{
	/// <summary>Stand-in for Unity Analytics: nothing is called, the namespace a using names exists.</summary>
	public static class Analytics
	{
	}
}
