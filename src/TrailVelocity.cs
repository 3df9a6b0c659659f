/*
 * Keeps a trail particle system on the trolley and sets its start speed by game state. In the main
 * menu it copies the trolley's position and rotation and uses m_Offset as speed. In the intro it
 * holds a world-aligned rotation. In the endless run it follows position only, with speed set to
 * the character's velocity plus m_Offset, for example 12 + 3 = 15. Other states change nothing.
 */
using UnityEngine;

public class TrailVelocity : MonoBehaviour
{
	public bool m_Parient;

	public bool m_UpdateVelocity;

	public float m_Offset;

	private ParticleSystem m_ParticleSystem;

	private Transform m_Transform;

	private void Awake()
	{
		this.m_Transform = base.GetComponent<Transform>();
		this.m_Transform.rotation = Quaternion.identity;
		this.m_ParticleSystem = base.GetComponent<ParticleSystem>();
	}

	private void LateUpdate()
	{
		switch (SingletonMonoBehaviour<GameController>.Instance.state)
		{
		case GameController.State.MainMenu:
			if (this.m_Parient && FFEndlessRunnerBase<HugoController>.Instance.TrolleyTransform != null)
			{
				this.m_Transform.rotation = FFEndlessRunnerBase<HugoController>.Instance.TrolleyTransform.rotation;
				this.m_Transform.position = FFEndlessRunnerBase<HugoController>.Instance.TrolleyTransform.position;
			}
			if (this.m_UpdateVelocity)
			{
				this.m_ParticleSystem.startSpeed = this.m_Offset;
			}
			break;
		case GameController.State.Intro:
			this.m_Transform.rotation = Quaternion.identity;
			break;
		case GameController.State.Endless:
			if (this.m_Parient)
			{
				this.m_Transform.position = FFEndlessRunnerBase<HugoController>.Instance.TrolleyTransform.position;
			}
			if (this.m_UpdateVelocity)
			{
				this.m_ParticleSystem.startSpeed = FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocity + this.m_Offset;
			}
			break;
		}
	}
}
