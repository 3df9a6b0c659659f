/*
 * Extends the curved-world global controller to push a second fog, a camera bend offset, wind
 * displacement and a fog gradient into global shader state. Start caches a property id and pushes
 * the initial values. After performance detection it decides whether the high-quality keyword
 * should be on and registers a debug toggle to flip it. LateUpdate then sends changed values each
 * frame and rescales the fog gradient from the main camera's height.
 */
using System;
using UnityEngine;
using VacuumShaders.CurvedWorld;

public class HugoCurvedWorldController : CurvedWorld_GlobalController
{
	public const bool SkyGradientEnabled = true;

	[HideInInspector]
	public Color _Fog_2_Color_GLOBAL;

	[HideInInspector]
	public float _Fog_2_Density_GLOBAL;

	[HideInInspector]
	public float _Fog_2_Start_GLOBAL;

	[HideInInspector]
	public float _Fog_2_End_GLOBAL;

	[SerializeField]
	public float _V_CW_Camera_Bend_Offset_GLOBAL2;

	private int V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID;

	private float _V_CW_Camera_Bend_Offset_current2;

	[HideInInspector]
	public Vector3 WindDisplacement = Vector3.zero;

	public Texture2D FogGradientTexture;

	[Range(-1f, 1f)]
	public float FogGradientOffset;

	public float FogGradientOffsetCameraYScale;

	[SerializeField]
	private CameraController p_MainCamera;

	public bool HighQualityShader;

	[SerializeField]
	private PerformanceThresholdData highQualityThreshold;

	[SerializeField]
	private float camHeightT;

	[SerializeField]
	private float fogGradientScale;

	private int toggleId_CurvedWorldHighQuality = -1;

	public float camMinHeight = 5f;

	public float camMaxHeight = 20f;

	public float fogGradientMin = 0.5f;

	public float fogGradientMax = 1f;

	/// <summary>
	/// Re-exposes the base singleton as this subclass; the explicit cast throws if that instance is
	/// a different type.
	/// </summary>
	new public static HugoCurvedWorldController @get
	{
		get
		{
			return (HugoCurvedWorldController)CurvedWorld_GlobalController.@get;
		}
	}

	private void Start()
	{
		// The cached id must exist before UpdateShaderValues uses it for the bend offset.
		LoadIDs();
		UpdateShaderValues();
		HighQualityShader = false;
		if (Application.isPlaying)
		{
			// Quality stays off until detection finishes; below the threshold it stays off,
			// otherwise it is turned on.
			SingletonMonoBehaviour<PerformanceDetector>.Instance.onDetectionComplete += delegate
			{
				if (highQualityThreshold.IsBelowThreshold())
				{
					HighQualityShader = false;
				}
				else
				{
					HighQualityShader = true;
				}
				toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, HighQualityShader ? "HiQual Shader: On" : "HiQual Shader: Off", HighQualityShader, MoonBugToggleHighQuality);
			};
		}
	}

	private void MoonBugToggleHighQuality(bool pEnabled)
	{
		HighQualityShader = pEnabled;
		// Removing and re-adding the toggle refreshes its On/Off label.
		if (toggleId_CurvedWorldHighQuality != -1)
		{
			MoonBug.RemoveToggle(toggleId_CurvedWorldHighQuality);
		}
		toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, HighQualityShader ? "HiQual Shader: On" : "HiQual Shader: Off", HighQualityShader, MoonBugToggleHighQuality);
	}

	private void LoadIDs()
	{
		V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID = Shader.PropertyToID("_V_CW_Camera_Bend_Offset_GLOBAL2");
	}

	public void UpdateShaderValues()
	{
		Shader.SetGlobalColor("HCW_FOG2_COLOR", _Fog_2_Color_GLOBAL);
		Shader.SetGlobalFloat("HCW_FOG2_DENSITY", _Fog_2_Density_GLOBAL);
		Shader.SetGlobalFloat("HCW_FOG2_START", _Fog_2_Start_GLOBAL);
		Shader.SetGlobalFloat("HCW_FOG2_END", _Fog_2_End_GLOBAL);
		Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_Camera_Bend_Offset_GLOBAL2);
	}

	public void LateUpdate()
	{
		// The bend offset is only sent when the field changed since the last push.
		if (_V_CW_Camera_Bend_Offset_GLOBAL2 != _V_CW_Camera_Bend_Offset_current2)
		{
			_V_CW_Camera_Bend_Offset_current2 = _V_CW_Camera_Bend_Offset_GLOBAL2;
			Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_Camera_Bend_Offset_current2);
		}
		// Compares against the live global keyword so Enable/Disable run only on a mismatch.
		if (HighQualityShader != Shader.IsKeywordEnabled("V_CW_HIGH_QUALITY"))
		{
			if (HighQualityShader)
			{
				Shader.EnableKeyword("V_CW_HIGH_QUALITY");
			}
			else
			{
				Shader.DisableKeyword("V_CW_HIGH_QUALITY");
			}
		}
		Shader.SetGlobalVector("WindDisplacement", WindDisplacement);
		Shader.SetGlobalTexture("CW_GLOBAL_FOGGRADIENT_TEXTURE", FogGradientTexture);
		// Example with defaults: camera y 12.5 gives (12.5 - 5) / 20 = 0.375, lerped to a scale of
		// 0.6875; y at or below 5 clamps to 0.5.
		camHeightT = (p_MainCamera.mainCamera.transform.position.y - camMinHeight) / camMaxHeight;
		fogGradientScale = UnityEngine.Mathf.Lerp(fogGradientMin, fogGradientMax, UnityEngine.Mathf.Clamp01(camHeightT));
		Shader.SetGlobalFloat("CW_GLOBAL_FOGGRADIENT_SCALE", fogGradientScale);
	}
}
