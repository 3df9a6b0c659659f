/*
 * Owns the registered camera behaviours and each frame copies the active one's pose and field of
 * view to the main camera, or blends between outgoing and incoming behaviours during a switch.
 * Start registers child behaviours by name and activates the default one. BeginUse starts a
 * switch, and LateUpdate advances it and ends the old behaviour once the weight reaches 1.
 * Curved-world bend values come from the behaviour, or else from TrackCurveAnimator, and are
 * written to HugoCurvedWorldController, interpolated during a switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : SingletonMonoBehaviour<CameraController>
{
    public Transform focusTransform;

	public string defaultBehaviour;

	private CameraBehaviour m_LastBehaviour;
  [SerializeField]
  private CameraBehaviour m_CurrentBehaviour;

	private Dictionary<string, CameraBehaviour> m_CameraBehaviours;

	public Camera mainCamera;

	public Transform    mainCameraTransform;
	
	[Obsolete("Replaced by mainCameraSkyPlane")]
	public SkyQuad      mainCameraSkyQuad;
	
	public GameObject   mainCameraSkyGradient;
	
	public AnimationCurve m_EaseTween;

    public TrackCurveAnimator trackCurveAnimator;

	public HugoCurvedWorldController CurvedWorldController
	{
		get;
		private set;
	}

	public bool InTransition
	{
		get;
		private set;
	}

	private float m_AspectScale;
	/// <summary>
	/// Blend progress from 0 (all outgoing) to 1 (all current); it is also used to blend
	/// curved-world state.
	/// </summary>
	private float m_TransitionWeight = 1.0f;
	private float m_TransitionTime = 1.0f;

	public float AspectScale
	{
		get { return m_AspectScale; }
	}

    public CameraBehaviour CurrentBehaviour
    {
        get { return m_CurrentBehaviour; }
    }

	public bool CurveWorld
	{
		get { return CurvedWorldController.bIsDisabled; }
		set { CurvedWorldController.bIsDisabled = value; }
	}

	void Start()
	{
		this.mainCameraSkyGradient.gameObject.SetActive(true);
		// Called without arguments, this skips inactive children, so only active behaviours are
		// registered.
		CameraBehaviour[] lBehaviours   = this.GetComponentsInChildren<CameraBehaviour>();
		m_CameraBehaviours              = new Dictionary<string, CameraBehaviour>();
        CurvedWorldController           = GetComponent<HugoCurvedWorldController>();

		foreach (CameraBehaviour b in lBehaviours)
		{
			// The key is the text after the first underscore in the GameObject name, so
			// "Camera_Follow" registers as "Follow". A name with no underscore throws, and so does
			// a repeated key.
			m_CameraBehaviours.Add(b.name.Split(new char[] { '_' })[1], b);
			b.controller = this;
			b.Reset();
		}
		BeginUse(defaultBehaviour, false);
		m_AspectScale = 1.5f;

        trackCurveAnimator = GetComponent<TrackCurveAnimator>();
	}

    private CurvedWorldState GetTrackCurvedWorldState()
    {
        // The XZ bend feeds the X bend size and the GLOBAL2 offset; the YZ bend feeds the Y bend
        // size and the GLOBAL offset.
        TrackCurveAnimator.BendState lXZState   = trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.xz);
        TrackCurveAnimator.BendState lYZState   = trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.yz);
        return new CurvedWorldState
        {
            _V_CW_X_Bend_Size_GLOBAL = lXZState.bend,
            _V_CW_Camera_Bend_Offset_GLOBAL2 = lXZState.zOffset,
            _V_CW_Y_Bend_Size_GLOBAL= lYZState.bend,
            _V_CW_Camera_Bend_Offset_GLOBAL = lYZState.zOffset
        };
    }

	private void LateUpdate()
	{
		// Null after ClearCameraBehaviour, which leaves the main camera untouched.
		if (m_CurrentBehaviour == null)
			return;

        m_CurrentBehaviour.InternalUpdate();
        m_CurrentBehaviour.InterpolateUpdateResults();

        CurvedWorldState? lCWState1 = null;
        CurvedWorldState? lCWState2 = m_CurrentBehaviour.GetCurvedWorldState();

        // A behaviour that returns no state falls back to the track's bend.
        if (!lCWState2.HasValue)
        {
            lCWState2 = GetTrackCurvedWorldState();
        }

		if (!InTransition)
		{
			mainCameraTransform.localPosition 	= m_CurrentBehaviour.m_Transform.localPosition;
			mainCameraTransform.localRotation 	= m_CurrentBehaviour.m_Transform.localRotation;
			mainCamera.fieldOfView 			    = m_CurrentBehaviour.fieldOfView;
		}
		else
		{
			m_LastBehaviour.InternalUpdate();
            m_LastBehaviour.InterpolateUpdateResults();

            lCWState1   = m_LastBehaviour.GetCurvedWorldState();

			// The weight grows by frame time over m_TransitionTime: 0.5 s at 60 fps adds about
			// 0.033 per frame and finishes in about 15 frames. A zero or negative time finishes at
			// once.
			if (m_TransitionTime > 0f)
				m_TransitionWeight += (Time.deltaTime / m_TransitionTime);
			else
				m_TransitionWeight = 1;

			// The old behaviour is ended here but still read below on this frame, where weight 1
			// puts the result fully on the current behaviour.
			if (m_TransitionWeight >= 1)
			{
				InTransition               = false;
				m_TransitionWeight          = 1;
				EndUse(m_LastBehaviour);
			}

			mainCameraTransform.localPosition = Vector3.Lerp(m_LastBehaviour.m_Transform.localPosition, m_CurrentBehaviour.m_Transform.localPosition, m_EaseTween.Evaluate(m_TransitionWeight));
			mainCameraTransform.localRotation = Quaternion.Lerp(m_LastBehaviour.m_Transform.localRotation, m_CurrentBehaviour.m_Transform.localRotation, m_EaseTween.Evaluate(m_TransitionWeight));
			// FOV blends linearly on the raw weight, while position and rotation go through
			// m_EaseTween.
			mainCamera.fieldOfView            = m_LastBehaviour.fieldOfView * (1 - m_TransitionWeight) + m_CurrentBehaviour.fieldOfView * m_TransitionWeight;
		}

        // lCWState1 stays null outside a switch and when the outgoing behaviour supplies no state,
        // so the current state is then applied without blending.
        if(!lCWState1.HasValue)
        {
            lCWState2.Value.Apply(HugoCurvedWorldController.get);
        }
        else
        {
            CurvedWorldState.Lerp(lCWState1.Value, lCWState2.Value, m_TransitionWeight).Apply(HugoCurvedWorldController.get);
        }
	}

	public void BeginUse(string name, bool transition = true)
	{
		var lBehaviour = GetBehaviour(name);
		if (lBehaviour == null)
		{
			Debug.LogError("Unknown Camera Behaviour: " + name);
		}

		BeginUse(lBehaviour, transition);
	}

    public void BeginUse(string name, float lTransition)
    {
        var lBehaviour = GetBehaviour(name);
        if (lBehaviour == null)
        {
            Debug.LogError("Unknown Camera Behaviour: " + name);
        }

        BeginUse(lBehaviour, true);
        // Set after BeginUse, so it replaces the duration copied from the behaviour's
        // transitionTime.
        m_TransitionTime = lTransition;
    }

	public void BeginUse(CameraBehaviour lBehaviour, bool lTransition = true)
	{
		// A null or already-current behaviour is ignored, so an unknown name only logs.
		if (lBehaviour != null && lBehaviour != m_CurrentBehaviour)
		{
			// Interrupting a switch ends the previous outgoing behaviour, because m_LastBehaviour
			// is about to be replaced.
			if (InTransition && m_LastBehaviour != null)
			{
				m_LastBehaviour.EndUse();
			}
			
			lBehaviour.BeginUse();
			// Updating once now gives the new behaviour a valid pose before the first blended
			// frame.
			lBehaviour.InternalUpdate();
			
			m_LastBehaviour 	    = m_CurrentBehaviour;
			m_CurrentBehaviour  	= lBehaviour;
			InTransition        	= (lTransition && m_LastBehaviour != null); 
            m_TransitionTime = m_CurrentBehaviour.transitionTime;
            m_TransitionWeight = 0;

            // Weight 1 means no blend: no transition was asked for, there is nothing to blend
            // from, or the duration is not positive.
            if (!lTransition || m_LastBehaviour == null || m_CurrentBehaviour.transitionTime <= 0f)
			{
				m_TransitionWeight = 1;   
			}
		}
	}
	
    private void EndUse(CameraBehaviour behaviour)
    {
		behaviour.EndUse();
	}
	
    public CameraBehaviour GetBehaviour(string name)
    {
		if (m_CameraBehaviours != null && m_CameraBehaviours.ContainsKey(name))
        {
			return m_CameraBehaviours[name];
		}

		return null;
	}

	public void ClearCameraBehaviour()
	{
		this.m_CurrentBehaviour     = null;
        this.m_LastBehaviour        = null;
	}

  public struct CurvedWorldState
  {
    public float _V_CW_X_Bend_Size_GLOBAL;
    public float _V_CW_Y_Bend_Size_GLOBAL;
    public float _V_CW_Camera_Bend_Offset_GLOBAL2;
    public float _V_CW_Camera_Bend_Offset_GLOBAL;

    /// <summary>
    /// Blends each component linearly; Mathf.Lerp clamps lNorm to 0..1, so 0 returns lStart and 1
    /// returns lTarget.
    /// </summary>
    public static CurvedWorldState Lerp(CurvedWorldState lStart, CurvedWorldState lTarget, float lNorm)
    {
        return new CurvedWorldState
        {
            _V_CW_X_Bend_Size_GLOBAL            = Mathf.Lerp(lStart._V_CW_X_Bend_Size_GLOBAL, lTarget._V_CW_X_Bend_Size_GLOBAL, lNorm),
            _V_CW_Y_Bend_Size_GLOBAL            = Mathf.Lerp(lStart._V_CW_Y_Bend_Size_GLOBAL, lTarget._V_CW_Y_Bend_Size_GLOBAL, lNorm),
            _V_CW_Camera_Bend_Offset_GLOBAL     = Mathf.Lerp(lStart._V_CW_Camera_Bend_Offset_GLOBAL, lTarget._V_CW_Camera_Bend_Offset_GLOBAL, lNorm),
            _V_CW_Camera_Bend_Offset_GLOBAL2    = Mathf.Lerp(lStart._V_CW_Camera_Bend_Offset_GLOBAL2, lTarget._V_CW_Camera_Bend_Offset_GLOBAL2, lNorm),
        };
    }

    public void Apply(HugoCurvedWorldController lTarget)
    {
        lTarget._V_CW_X_Bend_Size_GLOBAL = _V_CW_X_Bend_Size_GLOBAL;
        lTarget._V_CW_Camera_Bend_Offset_GLOBAL2 = _V_CW_Camera_Bend_Offset_GLOBAL2;
        lTarget._V_CW_Y_Bend_Size_GLOBAL = _V_CW_Y_Bend_Size_GLOBAL;
        lTarget._V_CW_Camera_Bend_Offset_GLOBAL = _V_CW_Camera_Bend_Offset_GLOBAL;
    }
  }
}
