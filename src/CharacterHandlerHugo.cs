// Character Handler Hugo

using UnityEngine;

/// <summary>
/// Adds footstep sounds, per-action sounds and a main-menu floor shadow that follows the shadow
/// bone.
/// </summary>
public class CharacterHandlerHugo : CharacterHandler
{
	[Header("- Footsteps -")]
	public float m_FoostepThreshold;
	public AudioPoolRandomClip m_FootSound;
	public Transform m_LeftFootBoneTransform;
	public Transform m_RightFootBoneTransform;

	[Header("~ Audio ~")]
	public AudioPoolRandomClip m_AudioJump;
	public AudioPoolRandomClip m_AudioLand;
	public AudioPoolRandomClip m_AudioSlam;
	public AudioPoolRandomClip m_AudioDuck;
	public AudioPoolRandomClip m_AudioDoubleJump;
	public AudioPoolRandomClip m_AudioLaneSwap;
	public AudioPoolRandomClip m_AudioGlance;
	public AudioPoolRandomClip m_AudioScream;
	public AudioPoolRandomClip m_AudioDeath;

	bool m_LeftFootDown = false;
	bool m_RightFootDown = false;
	Transform m_Floor;
    bool m_Opposite;
    public bool Opposite { get { return m_Opposite; } }
	
    public override void Start()
    {
        base.Start();
       // Footstep heights are measured against this "Floor" child of the runner instance.
       m_Floor = FFEndlessRunnerBase<HugoController>.Instance.transform.FindChild("Floor");
    }

    public void Init(string lCharacterName,bool lOpposit)
    {
        CharacterName=lCharacterName;
        m_Opposite=lOpposit;
        // Only a character not marked opposite subscribes to action callbacks, so an opposite copy
        // plays no action sounds.
        if (!m_Opposite)
        {
            FFEndlessRunnerBase<HugoController>.Instance.CharacterActionCallback += CharacterActionCallback;
        }
    }

	/// <summary>
	/// This hides the base OnDestroy instead of overriding it; Unity still calls it by name, so
	/// the base one is called from here. Removing a handler that was never added does nothing.
	/// </summary>
	public void OnDestroy()
	{
        FFEndlessRunnerBase<HugoController>.Instance.CharacterActionCallback -= CharacterActionCallback;
		base.OnDestroy();
	}

    public override void LateUpdate()
    {
        // Footsteps run only in the Boss state. In the main menu, the floor transform follows the
        // shadow bone in x and z and keeps the y set in ResetShadow.
        switch (GameController.Instance.state)
        {
            case GameController.State.Boss:
               DoFootsteps();
                break;

            case GameController.State.MainMenu:
               if(m_ShadowBoneTransform != null)
               {
                   m_ShadowPos.x = m_ShadowBoneTransform.position.x;
                   m_ShadowPos.z = m_ShadowBoneTransform.position.z;
                   FFEndlessRunnerBase<HugoController>.Instance.m_FloorTransform.position = m_ShadowPos;
               }
                break;
        }
		
		// The base update runs after the state handling, so face decoding and redraws continue in
		// every state.
		base.LateUpdate();
    }

    /// <summary>
    /// Each foot sounds once when it drops below the threshold and rearms only after rising to the
    /// threshold or above. With a threshold of 0.1, a foot at 0.05 plays once and stays silent
    /// until it reaches 0.1.
    /// </summary>
    void DoFootsteps()
	{
		if((m_LeftFootBoneTransform != null) && (m_RightFootBoneTransform != null) && (m_Floor != null))
		{
			if((m_LeftFootBoneTransform.position.y - m_Floor.position.y) < m_FoostepThreshold)
			{
				if(!m_LeftFootDown)
				{
					m_LeftFootDown = true;
					m_FootSound.PlayClip();
				}
			}
			else
			{
				m_LeftFootDown = false;
			}
			
			if((m_RightFootBoneTransform.position.y - m_Floor.position.y) < m_FoostepThreshold)
			{
				if(!m_RightFootDown)
				{
					m_RightFootDown = true;
					m_FootSound.PlayClip();
				}
			}
			else
			{
				m_RightFootDown = false;
			}
		}
	}

  
    void CharacterActionCallback(HugoController.eAction lAction)
    {
       if (!Opposite)
       {
           switch (lAction)
           {
               // Revive is the only listed action that plays no sound.
               case HugoController.eAction.Jumnp:
                   m_AudioJump.PlayClip();
                   break;
               case HugoController.eAction.DoubleJump:
                   m_AudioDoubleJump.PlayClip();
                   break;
               case HugoController.eAction.Land:
                   m_AudioLand.PlayClip();
                   break;
               case HugoController.eAction.Duck:
                   m_AudioDuck.PlayClip();
                   break;
               case HugoController.eAction.Slam:
                   m_AudioSlam.PlayClip();
                   break;
               case HugoController.eAction.LaneChange:
                   m_AudioLaneSwap.PlayClip();
                   break;
               case HugoController.eAction.Glance:
                   m_AudioGlance.PlayClip();
                   break;
               case HugoController.eAction.Scream:
                   m_AudioScream.PlayClip();
                   break;
               case HugoController.eAction.Death:
                   m_AudioDeath.PlayClip();
                   break;
               case HugoController.eAction.Revive:
                   break;
           }
       }
    }
}
