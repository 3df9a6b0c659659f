using System.Collections.Generic;
using UnityEngine;

public partial class HugoController
{
	/// <summary>
	/// Obstacle cast mask: layers 8 (obstacle triggers), 10 (track collision), 11 (obstacles),
	/// 14 (triggers) and 17 (respawn), the layers OnTriggerEnterInternal handles.
	/// </summary>
	private const int kObstacleLayerMask = ( 1 << 8 ) | ( 1 << 10 ) | ( 1 << 11 ) | ( 1 << 14 ) | ( 1 << 17 );

	/// <summary>
	/// Buffers the player's gestures, unless control is stopped: a side swipe switches lane, a swipe
	/// up jumps, a swipe down ducks on the ground or slams in the air, a double tap while running
	/// sets the double-tap flag. A buffered jump waits until a jump can start; a lane switch and a
	/// duck are used or dropped in the frame.
	/// </summary>
	void UpdateControllerInput()
	{
		if( m_ControlState != eControlState.Stopped )
		{
			if( m_InputController.WasActivated( InputController.State.SwipeLeft ) )
			{
				m_BufferedLaneSwitch = -1;
			}
			else if( m_InputController.WasActivated( InputController.State.SwipeRight ) )
			{
				m_BufferedLaneSwitch = 1;
			}

			if( m_InputController.WasActivated( InputController.State.SwipeUp ) )
			{
				m_BufferedJumping = true;
			}
			else if( m_InputController.WasActivated( InputController.State.SwipeDown ) )
			{
				m_BufferedDucking = true;
			}

			if( m_ControlState == eControlState.Running && m_InputController.WasActivated( InputController.State.DoubleTapped ) )
			{
				m_BufferedDoubleTap = true;
			}
		}

		if( MaySwitchLane )
		{
			UpdateController_LaneChange();
		}
		else
		{
			m_BufferedLaneSwitch = 0;
		}

		if( m_BufferedDucking )
		{
			m_BufferedDucking = false;
			m_BufferedJumping = false;
			SetDucking();
		}
		else if( m_BufferedJumping && SetJumping() )
		{
			m_BufferedJumping = false;
		}
	}

	/// <summary>
	/// Sweeps the collision capsule (root to stand point, or duck point while ducking) from where it
	/// was at the last fixed step to where it is now, plus the look-ahead, and reports what it
	/// touches: new colliders enter, colliders no longer touched exit.
	/// </summary>
	void UpdateCollisionObsticle()
	{
		m_TrackCollision = false;
		m_NewCollider.Clear();

		Vector3 lMove = m_HugoCollisionTransform.position - m_OldCollisionTransform;
		float lMoveDistance = lMove.magnitude;
		Vector3 lDirection = lMoveDistance > 0f ? lMove / lMoveDistance : Vector3.forward;
		Vector3 lBottom = m_CC_RootTransform.position - lMove;
		Vector3 lTop = ( GetDuckingState ? m_CC_DuckTransform : m_CC_StandTransform ).position - lMove;

		RaycastHit[] lHits = Physics.CapsuleCastAll( lBottom, lTop, m_CC_Radius, lDirection, lMoveDistance + m_CurrentControlSettings.m_CC_Distance, kObstacleLayerMask );

		CheckCollisions( lHits );
		CheckForColliderExit();

		// What was touched this frame is what the next frame compares against.
		List<Collider> lLast = m_LastCollider;
		m_LastCollider = m_NewCollider;
		m_NewCollider = lLast;
	}
}
