// Stand-in for VacuumShaders Curved World's CurvedWorld_GlobalController: holds the global bend settings,
// pushes them to the shaders each frame, and works out on the CPU where the bend moves a world point.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
	public class CurvedWorld_GlobalController : MonoBehaviour
	{
		/// <summary>
		/// The active controller.
		/// </summary>
		public static CurvedWorld_GlobalController @get { get; private set; }

		/// <summary>
		/// The point the world bends away from (the world origin when none is set).
		/// </summary>
		public Transform pivotPoint;

		/// <summary>
		/// Sideways (x) and vertical (y) bend per squared unit of distance ahead of the pivot, in thousandths.
		/// </summary>
		public float _V_CW_X_Bend_Size_GLOBAL = 0f;
		public float _V_CW_Y_Bend_Size_GLOBAL = 0f;

		/// <summary>
		/// Distance ahead of the pivot before the bend starts.
		/// </summary>
		public float _V_CW_Camera_Bend_Offset_GLOBAL = 0f;

		public bool bIsDisabled = false;

		protected void Awake()
		{
			@get = this;
		}

		protected void OnDestroy()
		{
			if (@get == this)
			{
				@get = null;
			}
		}

		protected void Update()
		{
			bool lBend = !bIsDisabled && enabled;
			Shader.SetGlobalVector("_V_CW_PivotPoint_Position", PivotPosition);
			Shader.SetGlobalFloat("_V_CW_X_Bend_Size_GLOBAL", lBend ? _V_CW_X_Bend_Size_GLOBAL : 0f);
			Shader.SetGlobalFloat("_V_CW_Y_Bend_Size_GLOBAL", lBend ? _V_CW_Y_Bend_Size_GLOBAL : 0f);
			Shader.SetGlobalFloat("_V_CW_Camera_Bend_Offset_GLOBAL", _V_CW_Camera_Bend_Offset_GLOBAL);
		}

		Vector3 PivotPosition
		{
			get { return pivotPoint != null ? pivotPoint.position : Vector3.zero; }
		}

		/// <summary>
		/// Where the bend draws a world point: past the offset, each unit of distance d ahead (along z) of the pivot moves it
		/// by bend size * d * d / 1000 sideways and up.
		/// </summary>
		public Vector3 GetBendPoint(Vector3 worldPos)
		{
			if (bIsDisabled || !enabled)
			{
				return worldPos;
			}
			float lDistance = Mathf.Max(0f, worldPos.z - PivotPosition.z - _V_CW_Camera_Bend_Offset_GLOBAL);
			float lSquare = lDistance * lDistance * 0.001f;
			worldPos.x += _V_CW_X_Bend_Size_GLOBAL * lSquare;
			worldPos.y += _V_CW_Y_Bend_Size_GLOBAL * lSquare;
			return worldPos;
		}
	}
}
