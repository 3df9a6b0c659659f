/*
 * Borrows a pooled window frame from FFWindowManager when enabled, sets its layer, depth,
 * backgrounds and size, and keeps it following this object's transform; disabling hands the frame
 * back. In play mode, OpenWindow and CloseWindow move this transform between m_StartPosition and a
 * captured resting position while fading the frame's Background widget, stepped by unscaled time
 * in LateUpdate. m_AnimateState is the animation in progress, m_CurrentAnimateState the last one
 * that finished, and m_AnimateTime the seconds left. ResetToStart must run before the first
 * OpenWindow so the resting position is captured.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FFWindow : MonoBehaviour 
{
	public int Width {
		get {
			return m_Width;
		}

		set {
			m_Width = value;
			UpdateWindow();
		}
	}

	public int Height {
		get {
			return m_Height;
		}

		set {
			m_Height = value;
			UpdateWindow();
		}
	}

	/// <summary>
	/// True while seconds remain; when an animation ends m_AnimateTime is zero or below and stays
	/// there until the next open or close.
	/// </summary>
	public bool IsAnimating {
		get {
			return m_AnimateTime > 0.0f;
		}
	}

    public bool m_Fullscreen    = false;
	public bool m_FullscreenWidth    = false;
	public bool m_FullscreenHeight    = false;
    public int 	m_Width         = 0;
    public int 	m_Height        = 0;
	public int 	m_FullScreenPaddingX = 0;
	public int	m_FullScreenPaddingY = 0;
	public Color m_Colour;
    public bool m_TintBackground = false;
	public bool m_BlurBackground = false;
    public int  m_Depth        = 0;
    public bool m_UIForegroundLayer = false;
	public bool m_Animate = false;
	public bool m_Manual = false;

	public bool m_UpdateWidget = false;
    
    [SerializeField]
    [HideInInspector]
    private Transform m_Transform;

    [HideInInspector]
    [SerializeField]
    private Transform m_WindowRootTransform;

    [HideInInspector]
    [SerializeField]
    private Transform m_WindowTransform;

	private bool m_FirstRun = false;
	private float m_AnimateTime = 0;
	private Vector3 m_AnimateEndPosition;
	public float m_Time = 0.5f;
	public Vector3 m_StartPosition = Vector3.zero;
	private eAnimationState m_AnimateState = eAnimationState.None;
	private eAnimationState m_CurrentAnimateState = eAnimationState.None;
	private string m_ClosePanel = string.Empty;
	private enum eAnimationState
	{
		None,
		In,
		Out,
	}

	private int m_TargetLayer;

	private UIWidget m_Widget;



	void Awake() 
	{
		m_TargetLayer = LayerMask.NameToLayer(m_UIForegroundLayer ? "UIFore" : "UI");
	}

	void OnEnable() 
	{
		if(FFWindowManager.Instance != null) 
		{
			m_Transform = transform;
		
			m_WindowRootTransform = FFWindowManager.Instance.PopWindow(m_Transform);

			if(m_WindowRootTransform != null) 
			{
				m_WindowRootTransform.gameObject.ForceLayer(m_TargetLayer);
				
				m_WindowRootTransform.GetComponent<UIPanel>().depth = m_Depth;
				
				// The pooled frame is expected to have children at these paths; their components
				// are used directly.
				m_Widget = m_WindowRootTransform.FindChild("Background").GetComponent<UIWidget>();
				
				m_WindowRootTransform.FindChild("Background/FadeBackground").gameObject.SetActive(m_TintBackground);

				m_WindowRootTransform.FindChild("Background/BlurredBackground").gameObject.SetActive(m_BlurBackground);

				m_WindowTransform = m_WindowRootTransform.FindChild("Texture Frame");

				UpdateWindow();
					
				RepositionDecal();

				m_AnimateState = eAnimationState.None;
				
				// Animation and alpha are only touched in play mode. A non-animated window shows
				// at full alpha at once; an animated one starts at m_StartPosition and, unless
				// m_Manual is set, starts opening immediately.
				if(Application.isPlaying) 
				{
					if(m_Animate) 
					{
						ResetToStart();
						
						if(m_Manual == false) 
						{
							OpenWindow();						
						}
					}
					else 
					{
						m_Widget.alpha = 1.0f;
					}
				}

				
				m_WindowRootTransform.gameObject.SetActive(true);
				
				m_FirstRun = true;
			}
		}
	}

	/// <summary>
	/// The resting position is read from the current local position only while m_FirstRun is false,
	/// which is before OnEnable first completes with a frame. Later enables reuse that first value.
	/// Marking the state Out lets OpenWindow run.
	/// </summary>
	public void ResetToStart() 
	{
	    if(m_Animate) {
			if(m_FirstRun == false) 
			{
				m_AnimateEndPosition = m_Transform.localPosition;
			}

			m_Transform.localPosition = m_StartPosition;
			m_CurrentAnimateState = eAnimationState.Out;
			
			m_FirstRun = true;
	    }
	}
    
    
    void RepositionDecal() {
        Transform   lTransform = m_WindowRootTransform.FindChild("Texture Frame/Texture Decal");

        UITexture   lDecal  = lTransform.GetComponent<UITexture>();
        Rect        lUVRect = lDecal.uvRect;
        
        lUVRect.x           = (float)Random.Range(0, 1024) / 1024.0f;
        lUVRect.y           = (float)Random.Range(0, 1024) / 1024.0f;
        // UV size is window size over texture size, so the decal keeps one texel per unit: a
        // 512-wide window on a 256-wide texture gives 2.0.
        lUVRect.width       = (float)m_Width / (float)lDecal.mainTexture.width;
        lUVRect.height      = (float)m_Height / (float)lDecal.mainTexture.height;
        lDecal.uvRect       = lUVRect;
        
        lDecal.color        = m_Colour;
        
    }
	
	void OnDisable() 
	{
		if(m_WindowRootTransform != null) 
		{
			FFWindowManager.Instance.PushWindow(m_WindowRootTransform);
			
			m_WindowRootTransform = null;
			m_WindowTransform = null;
		}
	}

	public void OpenWindow() 
	{
		// With nothing running, an already open window returns early without sound. Mid-animation
		// the remaining time is mirrored so the reverse starts from the same point: with m_Time
		// 0.5 and a close 0.2 s from done, m_AnimateTime becomes 0.3, so progress is 1 - 0.3/0.5 =
		// 0.4, matching the 0.4 alpha the close had reached.
		if(m_AnimateState == eAnimationState.None) 
		{
			if(m_CurrentAnimateState == eAnimationState.In) 
			{
				return;
			}

			m_AnimateTime = m_Time;
		}
		else 
		{
			m_AnimateTime = m_Time - m_AnimateTime;
		}

		m_AnimateState = eAnimationState.In;

		FFWindowManager.Instance.m_WindowAudioIn.PlayClip();
	}

	/// <summary>
	/// Same timing rules as OpenWindow; lPanel, if not null or empty, is hidden through
	/// UI.DisplayPanel once the closing animation completes.
	/// </summary>
	public void CloseWindow(string lPanel) 
	{
		m_ClosePanel = lPanel;
		if(m_AnimateState == eAnimationState.None) 
		{
            if(m_CurrentAnimateState == eAnimationState.Out) {
                return;
            }
            
			m_AnimateTime = m_Time;
		}
		else 
		{
			m_AnimateTime = m_Time - m_AnimateTime;
		}

		m_AnimateState = eAnimationState.Out;

		FFWindowManager.Instance.m_WindowAudioOut.PlayClip();
	}

	void UpdateWindow() 
	{
		if(m_WindowRootTransform != null) 
		{
			m_WindowRootTransform.position  = Vector3.zero;
			m_WindowTransform.position  = m_Transform.position;
			m_WindowTransform.rotation  = m_Transform.rotation;
			
			var     lUIWidget    = m_WindowTransform.GetComponent<UIWidget>();
			if(m_Fullscreen || m_FullscreenWidth || m_FullscreenHeight) 
			{
				if(m_Fullscreen || m_FullscreenWidth) 
				{
					// Fullscreen width scales an 800-unit height to the screen's aspect: on
					// 1920x1080, 800/1080*1920 is about 1422.2, rounded to 1422, plus
					// m_FullScreenPaddingX. It is written back to m_Width so the decal and
					// optional widget use it.
					lUIWidget.width              = Mathf.RoundToInt((800.0f / NGUITools.screenSize.y) * NGUITools.screenSize.x) + m_FullScreenPaddingX;
					m_Width = lUIWidget.width;
					
				}
				else 
				{
					lUIWidget.width             = m_Width;
				}
				
				if(m_Fullscreen || m_FullscreenHeight) 
				{
					lUIWidget.height             = 800 + m_FullScreenPaddingY;
					m_Height = lUIWidget.height;
				}
				else 
				{
					lUIWidget.height            = m_Height;
				}
			}
			else 
			{	
				lUIWidget.width             = m_Width;
				lUIWidget.height            = m_Height;
			}
			
			var         lBoxCollider    = m_WindowTransform.GetComponent<BoxCollider2D>();
			Vector2     lSize           = Vector2.zero;
			
			
			lSize.x             = lUIWidget.width;
			lSize.y             = lUIWidget.height;
			
			lBoxCollider.size   = lSize;
			
			if(m_UpdateWidget) 
			{
				lUIWidget = GetComponent<UIWidget>();
				
				if(lUIWidget != null) 
				{
					lUIWidget.width = m_Width;
					lUIWidget.height = m_Height;
				}
			}
			
			RepositionDecal();
		}
	}


	void LateUpdate()
    {
		if(Application.isPlaying) {
			switch(m_AnimateState) {
			case eAnimationState.In:
				m_AnimateTime -= Time.unscaledDeltaTime;
				
				// Progress runs from 0 to 1; on the last frame m_AnimateTime can be negative so it
				// passes 1, which Lerp clamps and the snap below corrects.
				float lValue = 1.0f - (m_AnimateTime * (1.0f / m_Time));
				
				if(m_Widget != null) 
				{
					m_Widget.alpha = Mathf.Lerp(0, 1, lValue);
				}
				
				m_Transform.localPosition = Vector3.Lerp(m_StartPosition, m_AnimateEndPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(lValue));
				
				if(m_AnimateTime <= 0.0f) {
					m_Transform.localPosition = m_AnimateEndPosition;
					
					m_CurrentAnimateState = m_AnimateState;
					m_AnimateState = eAnimationState.None;

					if(m_Widget != null) 
					{
						m_Widget.alpha = 1.0f;
					}
				}
				break;
				
			case eAnimationState.Out:
				m_AnimateTime -= Time.unscaledDeltaTime;
				
				lValue = 1.0f - (m_AnimateTime * (1.0f / m_Time));
				
				if(m_Widget != null) 
				{
					m_Widget.alpha = Mathf.Lerp(1, 0, lValue);
				}
				
				m_Transform.localPosition = Vector3.Lerp(m_AnimateEndPosition, m_StartPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(lValue));
				
				if(m_AnimateTime <= 0.0f) {
					m_Transform.localPosition = m_StartPosition;
					
					m_CurrentAnimateState = m_AnimateState;
					m_AnimateState = eAnimationState.None;

					if(string.IsNullOrEmpty(m_ClosePanel) == false) 
					{
						UI.Instance.DisplayPanel(m_ClosePanel, false);
					}
                    
                    
                    if(m_Widget != null) 
					{
						m_Widget.alpha = 0.0f;
					}
				}
				break;
			}
		}
		
		if(m_WindowRootTransform != null) {
			m_WindowTransform.position = m_Transform.position;
		}
		
	}
}
