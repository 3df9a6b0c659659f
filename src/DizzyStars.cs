using UnityEngine;

/// <summary>
/// The stars that circle the character's head while it is dazed: they spin in while dizzy and are
/// hidden and set back when it ends.
/// </summary>
public class DizzyStars : MonoBehaviour
{
	public GameObject m_Stars;
	public float m_SpinSpeed = 360f;	//Degrees a second.

	private bool m_Dizzy = false;
	private float m_Angle = 0f;

	public void StartDizzy()
	{
		m_Dizzy = true;
		m_Stars.SetActive(true);
	}

	public void StopDizzy()
	{
		m_Dizzy = false;
		m_Stars.SetActive(false);
	}

	public void ResetDizzy()
	{
		StopDizzy();
		m_Angle = 0f;
		m_Stars.transform.localRotation = Quaternion.identity;
	}

	void Update()
	{
		if (!m_Dizzy)
			return;
		m_Angle = (m_Angle + m_SpinSpeed * Time.deltaTime) % 360f;
		m_Stars.transform.localRotation = Quaternion.Euler(0f, m_Angle, 0f);
	}
}
