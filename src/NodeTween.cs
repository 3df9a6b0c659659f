/*
 * Tweens the transform's local position, Euler rotation or scale from one vector to another, with
 * separate settings for opening and closing. Open or Close copies its settings into the working
 * fields, applies the start value at once and enables the component. Update then waits out the
 * delay, interpolates linearly, snaps to the end value and disables the component again. When the
 * close settings ask for it, Update also deactivates the object.
 */
using UnityEngine;

public class NodeTween : MonoBehaviour {

	public enum eNodeTweenType
	{
		Position,
		Rotation,
		Scale,
	}
	
	public eNodeTweenType m_NodeTweenType;
	
	[Header( "~ Open ~" )]
	public Vector3 m_Open_From;
	public Vector3 m_Open_To;
	public float m_Open_Delay;
	public float m_Open_Time;
	public AnimationCurve m_Open_Curve;
	
	[Header( "~ Close ~" )]
	public Vector3 m_Close_From;
	public Vector3 m_Close_To;
	public float m_Close_Delay;
	public float m_Close_Time;
	public AnimationCurve m_Close_Curve;
	public bool m_Close_Deactivate;
	
	private Vector3 m_From;
	private Vector3 m_To;
	private Vector3 m_Result;
	private float m_CompleteTime = 0;
	private float m_CurrentTime = 0;
	private float m_DelayTime = 0;
	private bool m_Deactivate = false;

	void Awake()
	{
		// Update runs only between an Open or Close call and the end of that tween.
		this.enabled = false;
	}
	
	void Update ()
	{
		m_DelayTime -= Time.deltaTime; 
		if( m_DelayTime <= 0 )
		{
			m_DelayTime = 0;
			m_CurrentTime += Time.deltaTime;
			// The fraction is the time so far divided by the duration. For example, with a
			// duration of 0.5, after 0.25 seconds the value is halfway; Lerp clamps the fraction
			// at 1.
			m_Result = Vector3.Lerp( m_From, m_To, ( 1.0f / m_CompleteTime ) * m_CurrentTime );
			if( m_CurrentTime >= m_CompleteTime )
			{
				// The end value is set exactly, so any overshoot in the last frame's fraction has
				// no effect.
				m_Result = m_To;
				this.enabled = false;
				if( m_Deactivate )
					this.gameObject.SetActive( false );
			}
			DoResult();
		}
	}
	
	public void Open()
	{
		m_Result = m_From = m_Open_From;
		m_To = m_Open_To;
		m_CurrentTime = 0;
		m_CompleteTime = m_Open_Time;
		m_DelayTime = m_Open_Delay;
		m_Deactivate = false;
		this.enabled = true;
		DoResult();
	}
	
	public void Close()
	{
		m_Result = m_From = m_Close_From;
		m_To = m_Close_To;
		m_CurrentTime = 0;
		m_CompleteTime = m_Close_Time;
		m_DelayTime = m_Close_Delay;
		m_Deactivate = m_Close_Deactivate;
		this.enabled = true;
		DoResult();
	}
	
	private void DoResult()
	{
		switch( m_NodeTweenType )
		{
		case eNodeTweenType.Position:
			this.transform.localPosition = m_Result;
			break;
			
		case eNodeTweenType.Rotation:
			this.transform.localRotation = Quaternion.Euler( m_Result );
			break;
			
		case eNodeTweenType.Scale:
			this.transform.localScale = m_Result;
			break;
		}
	}
}
