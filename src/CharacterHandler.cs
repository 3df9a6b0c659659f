// Character Handler

using UnityEngine;

[System.Serializable]
public class TwitchInfo
{
	/// <summary>
	/// Name of the idle animation. TwitchInvoke starts a twitch only while this animation is
	/// playing, and queues it again after each twitch.
	/// </summary>
	public string m_IdleAnimation = string.Empty;
	/// <summary>
	/// m_MinTime and m_MaxTime bound the random pause that RandomTIme returns between twitch
	/// attempts.
	/// </summary>
	public float m_MinTime;
	public float m_MaxTime;
	public string[] m_TwitchList;

	public TwitchInfo() { }

	/// <summary>
	/// Picks a float with Random.Range between m_MinTime and m_MaxTime; with 2 and 5 it gives
	/// values such as 3.7.
	/// </summary>
	public float RandomTIme()
	{
		return Random.Range(m_MinTime, m_MaxTime);
	}
}

/// <summary>
/// Draws a character's face by rendering eye and mouth textures into a render texture that the face
/// material shows. The eye and mouth are chosen from the face bone's local scale. The class also
/// swaps outfit prefabs onto the existing rig and schedules idle twitch animations.
/// </summary>
public class CharacterHandler : MonoBehaviour
{
	public Texture2D m_Face;
	/// <summary>
	/// Indexed by the eye value decoded from the face bone's z scale. Index 0 is also forced while
	/// a blink lasts.
	/// </summary>
	public Texture2D[] m_EyeTexture;
	public Texture2D[] m_MouthTexture;
	public string m_UVRefrenceName = string.Empty;

	/// <summary>
	/// Range of blink durations in seconds; m_EyesOpenMin and m_EyesOpenMax bound the wait between
	/// blinks.
	/// </summary>
	public float m_EyesBlinkMin;
    public float m_EyesBlinkMax;
    public float m_EyesOpenMin;
    public float m_EyesOpenMax;

	public SkinnedMeshRenderer m_SkinnedMeshRenderer;
 
	[Header("- Bone Transforms -")]
	public Transform m_ShadowBoneTransform;
	public Transform m_FaceBoneTransform;
	public Transform m_HeadBoneTransform;
	public Transform m_MeshTransform;
	public Transform m_RootBoneTransform;
    public Transform HeadBoneTransform { get { return m_HeadBoneTransform; } }

	[Header("- Materials -")]
	public Material m_FaceMaterial;
	public Material m_BodyMaterial;
	public Material[] m_SegmentMaterial;

	[Header("- Animation -")]
	public AnimationManager m_AnimationManager;
	public ShuffleBag<string> m_OutfitTwitchAnimations = null;

    string m_Name = string.Empty;
    public string CharacterName { get { return m_Name; } set { m_Name = value; } }
    public AnimationManager CharacterAnimationManager { get { return m_AnimationManager; } set { m_AnimationManager = value; } }

	/// <summary>
	/// m_MouthIndex and m_EyeIndex hold a pending index, with -1 meaning none. The m_Current fields
	/// are what RenderAvatar draws, and the m_Old fields remember the last committed value.
	/// </summary>
	int m_MouthIndex = -1;
	int m_OldMouthIndex = -1;
	int m_CurrentMouthIndex = 0;

	int m_EyeIndex = -1;
	int m_OldEyeIndex = -1;
	int m_CurrentEyeIndex = 0;

    bool m_FaceChangeEnabled = true;

    bool m_Blink;
    
    float m_BlinkTimer;

    /// <summary>
    /// Set to request a redraw of the face texture in the next LateUpdate, which happens whenever a
    /// drawn index changes.
    /// </summary>
    bool m_RenderAvatar;
    bool m_StoreRenderAvatar;

	/// <summary>
	/// Face bone scale seen by the previous DetectFaceChange call, used to detect a change of 0.01
	/// or more on an axis.
	/// </summary>
	Vector3 m_OldFaceBoneScale = Vector3.zero;
	protected Vector3 m_ShadowPos = Vector3.zero;

    RenderTexture m_RenderTexture;
	GameObject m_UVRefrence;
    GameObject m_ClothingObject;

	/// <summary>
	/// Rig for outfit meshes. It is filled in Awake in the order of OutfitItem.bones and assigned
	/// to every skinned mesh in ChangeItem.
	/// </summary>
	Transform[] m_BoneList = null;

	TwitchInfo m_CurrentTwitch = null;

	#region Unity Callbacks

	public virtual void Awake()
	{
		OutfitItem outfitItem = GetComponent<OutfitItem>();

		if(outfitItem != null)
		{
			// Each outfit bone name is matched against the transforms under the root bone. The
			// first match by name wins, and a name with no match leaves a null slot.
			Transform[] boneList = m_RootBoneTransform.GetComponentsInChildren<Transform>();
			
			m_BoneList = new Transform[outfitItem.bones.Length];
			
			for(int i = 0; i < m_BoneList.Length; i++)
			{
				for(int j = 0; j < boneList.Length; j++)
				{
					if(boneList[j].name == outfitItem.bones[i])
					{
						m_BoneList[i] = boneList[j];
						break;
					}
				}
			}
		}
	}

	public virtual void Start()
	{
        // LOW quality gets a 256x256 face texture and the other listed levels get 512x512, each
        // with a 16-bit depth buffer.
        switch (PerformanceDetector.Instance.performanceLevel)
        {
            case PerformanceDetector.PerformanceLevel.HIGH:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;
            case PerformanceDetector.PerformanceLevel.MEDIUM:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;
            case PerformanceDetector.PerformanceLevel.LOW:
                m_RenderTexture = new RenderTexture(256, 256, 16);
                break;
            case PerformanceDetector.PerformanceLevel.UNKNOWN:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;
        }

		m_RenderTexture.Create();
        m_RenderTexture.name = "Avatar Render Texture";
		// The face material samples this texture, so whatever RenderAvatar draws into it is what
		// the face shows.
		m_FaceMaterial.mainTexture = m_RenderTexture;
        
        // Starting far from a normal bone scale makes the next comparison see a change and decode
        // eye and mouth from the current scale. For example, a z scale of 0.3 against 10 differs
        // by 9.7.
        m_OldFaceBoneScale = Vector3.one * 10;
        
        DetectFaceChange();
        
        m_RenderAvatar = true;
		
		// The blink timer starts at zero, so the DetectFaceChange call above toggles a blink on.
		// These lines restore the open-eyes state with a fresh random wait.
		m_Blink = false;
		m_BlinkTimer = Random.Range(m_EyesOpenMin, m_EyesOpenMax);
       
        m_OldMouthIndex = 0;
		ResetShadow();
		
		// If no reference object is found, RenderAvatar leaves the texture undrawn.
		m_UVRefrence = CharacterManager.Instance.FindUVRefrence(m_UVRefrenceName);
        m_AnimationManager.PreLoadAnimation(null);
	}

	public virtual void LateUpdate()
	{
		// Face decoding and the blink timer advance only while the face bone is active and the
		// mesh is on screen.
		if(m_FaceBoneTransform.gameObject.activeInHierarchy && (m_SkinnedMeshRenderer != null) && m_SkinnedMeshRenderer.isVisible)
		{
			DetectFaceChange();
		}
       
		// m_StoreRenderAvatar forces one render as well, and it is cleared after that single use.
		if(m_RenderAvatar || m_StoreRenderAvatar)
		{
			RenderAvatar();

			if(m_StoreRenderAvatar)
			{
				m_StoreRenderAvatar = false;
				StoreRenderTexture();
			}
		}
	}

	public virtual void OnDestroy()
	{
		// The texture was created with new in Start, so it is released and destroyed here.
		if(m_RenderTexture != null)
		{
			m_RenderTexture.Release();
			Destroy(m_RenderTexture);
			m_RenderTexture = null;
		}
	}
    
	/// <summary>
	/// Regaining focus forces the face texture to be drawn again.
	/// </summary>
	public virtual void OnApplicationFocus(bool lState)
	{
		if(lState == true)
		{
            m_RenderAvatar = true;
		}
	}

	/// <summary>
	/// A pause callback with lState true also requests a redraw.
	/// </summary>
	public virtual void OnApplicationPause(bool lState)
	{
		if(lState == true)
		{
            m_RenderAvatar = true;
		}
	}

	#endregion

	/// <summary>
	/// Decodes eye and mouth over two frames. In a frame where a scale axis moved by 0.01 or more,
	/// the decoded index is stored as pending. The next frame where that axis holds steady commits
	/// it to the current index and requests a redraw if it differs. A blink timer runs alongside
	/// this.
	/// </summary>
	public virtual void DetectFaceChange()
	{
		if(m_FaceBoneTransform != null)
		{
			m_BlinkTimer -= Time.deltaTime;

			if(m_BlinkTimer <= 0)
			{
				// Each time the timer runs out, the state flips between blinking and open, and the
				// new state gets a fresh random duration.
				m_Blink = !m_Blink;

				if(m_Blink)
				{
					m_BlinkTimer = Random.Range(m_EyesBlinkMin, m_EyesBlinkMax);
					
					// Blinking shows eye texture 0, and a redraw is requested only if another
					// texture was showing.
					if(m_CurrentEyeIndex != 0)
					{
						m_CurrentEyeIndex = 0;
                        m_RenderAvatar = true;
					}
				}
				else
				{
					m_BlinkTimer = Random.Range(m_EyesOpenMin, m_EyesOpenMax);
                    
					// When no eye index is pending, the last committed one is queued again so the
					// eyes return to it on reopening.
					if(m_EyeIndex < 0)
					{
						m_EyeIndex = m_OldEyeIndex;
					}
				}
			}

			if(Mathf.Abs(m_OldFaceBoneScale.z - m_FaceBoneTransform.localScale.z) >= 0.01f)
			{
				// Scale is read in tenths. A z of 0.3 gives round(3) - 1 = 2, and a z of 0 gives
				// -1, which is clamped to 0.
				m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.z * 10)) - 1, 0, m_EyeTexture.Length - 1);
			}
			else if((m_Blink == false) && (m_EyeIndex >= 0))
			{					
				// While blinking, the pending eye index is kept rather than committed, so it
				// applies once the eyes reopen.
				m_EyeIndex = Mathf.Clamp(m_EyeIndex, 0, m_EyeTexture.Length - 1);
                
				if(m_CurrentEyeIndex != m_EyeIndex)
                {
                    m_RenderAvatar = true;
                }
                
				// Committing resets the pending value to -1, so the same index is not processed
				// again each frame.
				m_CurrentEyeIndex = m_OldEyeIndex = m_EyeIndex;
				m_EyeIndex = -1;
			}

			if(Mathf.Abs(m_OldFaceBoneScale.y - m_FaceBoneTransform.localScale.y) >= 0.01f)
			{
				// The mouth works the same way on the y axis: a y of 0.5 selects mouth texture 4,
				// or the last texture if there are fewer.
				m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.y * 10)) - 1, 0, m_MouthTexture.Length - 1);
			}
			else if(m_MouthIndex >= 0)
			{
				// Unlike the eyes, the mouth commit does not wait for a blink to end.
				m_MouthIndex = Mathf.Clamp(m_MouthIndex, 0, m_MouthTexture.Length - 1);
				
				if(m_CurrentMouthIndex != m_MouthIndex)
                {
                    m_RenderAvatar = true;
                }
                
				m_CurrentMouthIndex = m_OldMouthIndex = m_MouthIndex;
				m_MouthIndex = -1;
			}
           
			// Stored on every call, so change is measured frame to frame rather than from the last
			// commit.
			m_OldFaceBoneScale = m_FaceBoneTransform.localScale;
		}
	}	
    
	/// <summary>
	/// Segment materials 3, 1 and 2 receive the base face, the current eye and the current mouth.
	/// The reference object is active only around CharacterManager.FaceRender into the render
	/// texture.
	/// </summary>
	public void RenderAvatar()
	{
		// Cleared first, so one request produces one render.
		m_RenderAvatar = false;
		
		// Clear Render Texture

		m_RenderTexture.DiscardContents();
		
		if(m_UVRefrence != null)
		{
            m_SegmentMaterial[3].mainTexture = m_Face;
            m_SegmentMaterial[1].mainTexture = m_EyeTexture[m_CurrentEyeIndex];
            m_SegmentMaterial[2].mainTexture = m_MouthTexture[m_CurrentMouthIndex];

			m_UVRefrence.SetActive(true);
            CharacterManager.Instance.FaceRender(m_RenderTexture);
			m_UVRefrence.SetActive(false);
		}
	}

	/// <summary>
	/// Queues eye index 1 and mouth index 0 and requests a redraw. The 1-second timer sets the next
	/// blink about a second away.
	/// </summary>
	public void ResetFace()
	{
		m_BlinkTimer = 1.0f;
		m_Blink = false;
        
        m_OldEyeIndex = m_EyeIndex = 1;
		m_OldMouthIndex = m_MouthIndex = 0;

		m_RenderAvatar = true;
	}

	void StoreRenderTexture()
	{
	}

    void ChangeFace(Vector3 lScale)
	{   
		m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.z * 10) - 1, 0, m_EyeTexture.Length - 1);
		m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.y * 10) - 1, 0, m_MouthTexture.Length - 1);
		
		m_OldFaceBoneScale = lScale;
	}
    
	/// <summary>
	/// Re-enables and levels the runner's floor transform and takes the runner's Hugo position as
	/// the shadow position. Subclass code later moves only its x and z.
	/// </summary>
	public void ResetShadow()
	{
        FFEndlessRunnerBase<HugoController>.Instance.m_FloorTransform.gameObject.SetActive(true);
        FFEndlessRunnerBase<HugoController>.Instance.m_FloorTransform.rotation = Quaternion.identity;
        m_ShadowPos = FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransform.position;
	}

	public void CharacterAdditiveColour(Color lColor)
	{
		m_BodyMaterial.SetColor("_FFAddativeColor", lColor);
		m_FaceMaterial.SetColor("_FFAddativeColor", lColor);
	}

	/// <summary>
	/// With m_Name "Hugo", category "Body" and name "Suit", the prefab path is
	/// "Characters/Hugo/body/suit" and the texture path is the same with "_col" added. Nothing
	/// happens if an object with that name is already worn.
	/// </summary>
	public void ChangeItem(string lCatagory, string lName)
	{
        if (m_ClothingObject == null || m_ClothingObject.name != lName)
        {
            if (m_ClothingObject != null)
            {
                // The previous outfit's body texture is unloaded before its object is destroyed.
                Resources.UnloadAsset(m_BodyMaterial.mainTexture);
                Destroy(m_ClothingObject);
            }

            string path = "Characters/" + m_Name + "/" + lCatagory.ToLower() + "/" + lName.ToLower();
            Texture2D texture2D = CharacterManager.Instance.LoadTextureResource(path + "_col", null, true);
            m_BodyMaterial.mainTexture = texture2D;

            GameObject prefabInst = (GameObject)Resources.Load(path, typeof(GameObject));

            GameObject lClothingObject = (GameObject)Instantiate(prefabInst);

            // The name assigned here is what the check at the top compares on the next call.
            lClothingObject.name = lName;

            m_ClothingObject = lClothingObject;

            // Attach the Clothing Object

            Generic.ObjectAttach(lClothingObject.transform, m_MeshTransform);
            Generic.ForceLayer(lClothingObject, m_MeshTransform.gameObject.layer);

            // Assign the Rig

            SkinnedMeshRenderer[] smr = lClothingObject.GetComponentsInChildren<SkinnedMeshRenderer>();

            if (smr != null)
            {
                // The first skinned mesh becomes the renderer whose visibility LateUpdate checks.
                m_SkinnedMeshRenderer = smr[0];

                for (int i = 0; i < smr.Length; i++)
                {
                    // Each skinned mesh gets the character's root bone and the bone array from
                    // Awake, so the outfit follows the existing skeleton.
                    smr[i].rootBone = m_RootBoneTransform;
                    smr[i].bones = m_BoneList;
                }
            }
        }
	}

	/// <summary>
	/// Builds a bag from the twitch list and schedules the first TwitchInvoke after a random delay.
	/// End_Twitch cancels the pending call.
	/// </summary>
	public void Begin_Twitch(TwitchInfo lTwitchInfo)
	{
		m_CurrentTwitch = lTwitchInfo;
        m_OutfitTwitchAnimations = new ShuffleBag<string>(m_CurrentTwitch.m_TwitchList);
        Invoke("TwitchInvoke", m_CurrentTwitch.RandomTIme());
	}
    
	public void End_Twitch()
	{
		CancelInvoke("TwitchInvoke");
        m_OutfitTwitchAnimations = null;
		m_CurrentTwitch = null;
	}

    void TwitchInvoke()
	{
		if(m_CurrentTwitch != null)
		{
			// When the idle animation is not playing, no twitch starts and another attempt is
			// scheduled after a random delay.
			if(m_AnimationManager.IsPlaying(m_CurrentTwitch.m_IdleAnimation))
			{
				string random = m_OutfitTwitchAnimations.Next();
				m_AnimationManager.PlayAnimation(random, false);
				m_AnimationManager.PlayAnimationQueued(m_CurrentTwitch.m_IdleAnimation);
				// The next attempt waits for the twitch's length, as reported by the runner
				// instance, plus a random pause.
				Invoke("TwitchInvoke", 
				       FFEndlessRunnerBase<HugoController>.Instance.AnimationTime(random) + m_CurrentTwitch.RandomTIme());
			}
			else
			{
				Invoke("TwitchInvoke", m_CurrentTwitch.RandomTIme());
			}
		}
	}
}
