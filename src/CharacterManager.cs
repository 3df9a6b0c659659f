/*
 * Builds and tracks the player's selected character. It instantiates the base character and its
 * animation manager from a serialized list, wires them into the runner controller singleton, and
 * keeps the worn outfit and trolley names in a two-key dictionary. Start loads the saved character
 * index; InitCharacter, ReloadCharacter and ResetCharacter then tear down and rebuild through
 * RemoveCharacter followed by CreateCharacter, which for the user applies the outfit and trolley
 * from user settings or the character defaults. The class also drives the cutscene camera for
 * character and trolley preview windows, saving the moved transform's pose so StopDisplayWindow
 * can restore it, and answers store queries about skateboards, full outfits and token unlocks.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EvneDor.Store.Core;

public class CharacterManager : SingletonMonoBehaviour<CharacterManager>
{
	public enum eAvatarSegments
	{
		FullVU,
		Eyes,
		Mouth,
		FaceSkin,
	};

	/// <summary>
	/// Inspector preset for a preview window. DisplayWindowPosition passes FocalPoint to the
	/// cutscene camera, adds Scale to the z of the base window position, and adds Rotation to its
	/// yaw.
	/// </summary>
	[System.Serializable]
	public class WindowDisplayData
	{
		[SerializeField]
		private Vector2 m_FocalPoint;
		[SerializeField]
		private float m_Scale;
		[SerializeField]
		private float m_Rotation;

		public Vector2 FocalPoint { get { return m_FocalPoint; } }
		public float Scale { get { return m_Scale; } }
		public float Rotation { get { return m_Rotation; } }
	}

	/// <summary>
	/// One serialized entry per selectable character, picked by character index. CreateCharacter
	/// and InitOppositeCharacter instantiate m_CharacterBase and m_AnimationManager. The default
	/// outfit and trolley are used when no setting is saved or an empty name is passed.
	/// </summary>
	[System.Serializable]
	public class CharacterData
	{
		public string m_Name = string.Empty;
		public GameObject m_CharacterBase;
		public GameObject m_AnimationManager;

		public string m_DefaultTrolley;
		public string m_DefaultOutfit;

		public int m_MaxTokens;

		public Transform m_CharacterWindowPosition;
	}

	//GameData
	//Character Controls
	[Header("- Character Controls -")]
	public int m_CharacterIndex = -1;
	/// <summary>
	/// Indexed both by m_CharacterIndex and by (int)eAvatar in LoadCharacter and
	/// InitOppositeCharacter, so its order must match the eAvatar values and m_CharacterNames.
	/// </summary>
	public CharacterData[] m_CharacterList;

	//Attachments
	[Header("- Attachments -")]
	public string m_TrolleyChassisBone = string.Empty;
	/// <summary>
	/// World pose the trolley's parent bone is moved to while the trolley window is shown.
	/// </summary>
	public Transform m_TrolleyWindowTransform;

	//Trolley
	[Header("- Trolley -")]
	public AnimationCurve m_TrolleyHandleCurve;

	//Render Controls
	[Header("- Render Controls -")]
	public Camera m_AvatarCamera;
	/// <summary>
	/// Index-aligned with m_CharacterList. Supplies the handler names, the "Tokens_{name}" setting
	/// keys and the names passed to store CheckCharacter calls.
	/// </summary>
	private string[] m_CharacterNames = new string[] { "Hugo", "Hugolina" };

	private CharacterData m_CurrentCharacter;
	private Dictionary<string, GameObject> m_ClothingObject;
	/// <summary>
	/// Always holds the keys "Outfit" and "Trolley" once ClearCharacterItems has run, which Start
	/// does. ChangeItem indexes these keys directly, so calling it earlier throws. Values start
	/// empty, so the first ChangeItem with a non-empty name always applies.
	/// </summary>
	private Dictionary<string, string> m_CurrentOutfit;

	public Dictionary<string, string> CurrentOutfit { get { return m_CurrentOutfit; } }

	//Window Position
	private Vector3 m_OldCharacterPos;
	private Quaternion m_OldCharacterRot;
	/// <summary>
	/// Base window pose that DisplayWindowPosition offsets. The rotation is kept as Euler degrees
	/// so a yaw offset can be added directly.
	/// </summary>
	private Vector3 m_CurrentCharacterPos;
	private Vector3 m_CurrentCharacterRot;
	private bool m_CharacterWindowActive = false;

	/// <summary>
	/// Throws while m_CharacterIndex is still -1, so it is valid only after Start or
	/// CreateCharacter has set the index.
	/// </summary>
	public string CharacterName { get { return m_CharacterNames[m_CharacterIndex]; } }
	public string[] CharacterNames { get { return m_CharacterNames; } }
	public int CharacterIndex { get { return m_CharacterIndex; } }
	/// <summary>
	/// Maps 0 to 1 and 1 to 0; this only makes sense with exactly two characters.
	/// </summary>
	public int OpposingCharacterIndex { get { return 1 - m_CharacterIndex; } }
	public eAvatar CharacterEnum { get { return (eAvatar)(0 + m_CharacterIndex); } }
	public int MaxTokens { get { return 999999999; } }
	public string TokenGraphicName { get { return string.Format("Icon_Chip_{0}", CharacterName); } }
	public bool IsCameraWindowActive { get { return m_CharacterWindowActive; } }

	private Transform m_CharacterWindowTransform;
	private CharacterHandlerHugo m_CharacterHandler;
	public CharacterHandlerHugo CurrentCharacterHandler { get { return m_CharacterHandler; } }
	private CharacterHandlerHugo m_CharacterHandlerOpposit;
	public CharacterHandlerHugo OppositCharacterHandler { get { return m_CharacterHandlerOpposit; } }

	private Trolley m_TrolleyHandler;
	public Trolley TrolleyHandler { get { return m_TrolleyHandler; } }

	/// <summary>
	/// The avatar camera is disabled so that it renders only through FaceRender's explicit Render
	/// call. The index is loaded here, but no character is built until InitCharacter,
	/// ReloadCharacter or ResetCharacter runs.
	/// </summary>
	public void Start()
	{
		m_AvatarCamera.enabled = false;
		m_ClothingObject = new Dictionary<string, GameObject>();
		ClearCharacterItems();

		m_CharacterIndex = LoadSelectedCharacterIndex();
	}

	/// <summary>
	/// Raises the stored AccountVersion to the user's SaveVersion when it is older; a stored value
	/// that is equal or higher is left alone.
	/// </summary>
	public void AccountConversion()
	{
		int lSettingValue = 0;
		User.Instance.GetSetting("AccountVersion", out lSettingValue);

		if (lSettingValue < User.Instance.SaveVersion)
		{
			User.Instance.SetSetting("AccountVersion", User.Instance.SaveVersion);
		}
	}

	/// <summary>
	/// For every purchased item in the named store front that carries rewards, each
	/// ItemReferenceReward's ItemRef is looked up in the "Headgear" front and marked as purchased.
	/// An unknown store front name does nothing.
	/// </summary>
	void CheckItemConversion(string lStoreName)
	{
		StoreFront lStoreFront = StoreManager.Instance.FindStoreFront(lStoreName);
		StoreItem lItem = null;
		StoreItem lSwapItem = null;

		if (lStoreFront != null)
		{
			for (int i = 0; i < lStoreFront.Items.Length; i++)
			{
				lItem = lStoreFront.Items[i];

				if (User.Instance.CheckPurchase(lItem.ItemId)
					&& lItem.Rewards != null && lItem.Rewards.Length > 0)
				{
					for (int j = 0; j < lItem.Rewards.Length; j++)
					{
						if (lItem.Rewards[j] is EvneDor.HugoTrollRace2.StoreItems.ItemReferenceReward)
						{
							lSwapItem = StoreManager.Instance.FindItemName("Headgear", ((EvneDor.HugoTrollRace2.StoreItems.ItemReferenceReward)(lItem.Rewards[j])).ItemRef);
							StoreManager.Instance.MarkAsPurchased(lSwapItem);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clearing and re-adding, rather than creating a new dictionary, keeps the same instance that
	/// CurrentOutfit handed out and that RegisterOutfit received, so those holders see the reset.
	/// </summary>
	private void ClearCharacterItems()
	{
		if (m_CurrentOutfit == null)
		{
			m_CurrentOutfit = new Dictionary<string, string>();
		}
		else
		{
			m_CurrentOutfit.Clear();
		}

		m_CurrentOutfit.Add("Outfit", string.Empty);
		m_CurrentOutfit.Add("Trolley", string.Empty);
	}

	/// <summary>
	/// Rebuilds only when the index changes or no character exists yet. Repeating the same index
	/// leaves the current character and items untouched. With lUser false the saved outfit and
	/// trolley are not applied.
	/// </summary>
	public void InitCharacter(int lCharacterIndex, bool lUser = true)
	{
		if (lCharacterIndex != m_CharacterIndex || m_CurrentCharacter == null)
		{
			RemoveCharacter();
			CreateCharacter(lCharacterIndex, lUser);
		}
	}

	/// <summary>
	/// Does nothing before the first character has been created.
	/// </summary>
	public void RemoveCharacter()
	{
		if (m_CurrentCharacter != null)
		{
			RemoveCharacter(m_CurrentCharacter);
		}
	}

	/// <summary>
	/// Runs the account version update first, then rebuilds the same index with the saved items.
	/// </summary>
	public void ReloadCharacter()
	{
		AccountConversion();

		RemoveCharacter();
		CreateCharacter(m_CharacterIndex, true);
	}

	/// <summary>
	/// Rebuilds from the persisted selection, discarding any in-memory index that was not saved.
	/// </summary>
	public void ResetCharacter()
	{
		RemoveCharacter();

		CreateCharacter(LoadSelectedCharacterIndex(), true);
	}

	//Settings
	public int LoadSelectedCharacterIndex()
	{
		int out_Setting;

		if (!User.Instance.GetSetting("Outfit_Character", out out_Setting))
		{
			out_Setting = 0;
			User.Instance.SetSetting("Outfit_Character", out_Setting);
		}

		return out_Setting;
	}

	/// <summary>
	/// Builds the given avatar without reading saved items. A null or empty name falls back to the
	/// character default. Example: if the avatar is already shown wearing its default outfit and
	/// lOutfit is empty, InitCharacter skips the rebuild and ChangeItem sees no change.
	/// RegisterOutfit still runs either way.
	/// </summary>
	public void LoadCharacter(eAvatar lAvater, string lOutfit, string lTrolley)
	{
		//Find character index
		InitCharacter((int)lAvater, false);

		if (string.IsNullOrEmpty(lOutfit))
		{
			lOutfit = m_CurrentCharacter.m_DefaultOutfit;
		}

		ChangeItem("Outfit", lOutfit);

		if (string.IsNullOrEmpty(lTrolley))
		{
			lTrolley = m_CurrentCharacter.m_DefaultTrolley;
		}

		ChangeItem("Trolley", lTrolley);

		OutfitPowerManager.Instance.RegisterOutfit(m_CurrentOutfit);
	}

	//Character/Trolley Creation
	private void RemoveCharacter(CharacterData lCharacterData)
	{
		//Remove Character
		GameObject.Destroy(FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationManager.gameObject);
		FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationManager = null;
		FFEndlessRunnerBase<HugoController>.Instance.m_HugoRigTransformRoot = null;

		GameObject.Destroy(FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationTransform.gameObject);
		FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationTransform = null;

		//Remove Outfit
		ClearCharacterItems();
	}

	/// <summary>
	/// Order matters. The base is instantiated, attached to the controller anchor and forced onto
	/// the anchor's layer. Its handler is initialised, and the Trolley component is added to the
	/// chassis bone. Then the animation manager prefab is attached beside it and preloads the base
	/// root's Animation component. The handler must exist before its animation manager is assigned,
	/// and the trolley before RefreshTrolley. An out-of-range index throws at the array access.
	/// </summary>
	private void CreateCharacter(int lCharacterIndex, bool lUser)
	{
		m_CharacterIndex = lCharacterIndex;
		m_CurrentCharacter = m_CharacterList[lCharacterIndex];

		GameObject lCharacterObject = (GameObject)GameObject.Instantiate(m_CurrentCharacter.m_CharacterBase);
		Transform lCharacterRoot = lCharacterObject.transform;
		Generic.ObjectAttach(lCharacterRoot, FFEndlessRunnerBase<HugoController>.Instance.m_CharacterAnchor);

		FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationTransform = lCharacterRoot;
		FFEndlessRunnerBase<HugoController>.Instance.m_HugoRigTransformRoot = Transform_FindInChildren.FindInChildren(lCharacterRoot, "SquashStretchRoot");
		Generic.ForceLayer(lCharacterObject, lCharacterRoot.parent.gameObject.layer);

		m_CharacterHandler = lCharacterObject.GetComponent<CharacterHandlerHugo>();
		m_CharacterHandler.Init(CharacterNames[m_CharacterIndex], false);
		FFEndlessRunnerBase<HugoController>.Instance.m_CharacterHandler = m_CharacterHandler;

		// FindChild resolves a child name or slash-separated path below the root, so
		// m_TrolleyChassisBone must name an existing path there.
		m_TrolleyHandler = lCharacterRoot.FindChild(m_TrolleyChassisBone).gameObject.AddComponent<Trolley>();
		FFEndlessRunnerBase<HugoController>.Instance.Trolley = m_TrolleyHandler;

		//Character Animation
		lCharacterObject = (GameObject)GameObject.Instantiate(m_CurrentCharacter.m_AnimationManager);
		lCharacterRoot = lCharacterObject.transform;
		Generic.ObjectAttach(lCharacterRoot, FFEndlessRunnerBase<HugoController>.Instance.m_CharacterAnchor);

		m_CharacterHandler.CharacterAnimationManager = lCharacterObject.GetComponent<AnimationManager>();
		m_CharacterHandler.CharacterAnimationManager.PreLoadAnimation(FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationTransform.GetComponent<Animation>());

		FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationManager = m_CharacterHandler.CharacterAnimationManager;

		//Character Enum Set Up
		if (lUser)
		{
			RefreshCharacter();
			RefreshTrolley();
		}
	}

	/// <summary>
	/// Registers after loading so the outfit powers reflect the item just applied.
	/// </summary>
	public void RefreshCharacter()
	{
		LoadOutfit();

		OutfitPowerManager.Instance.RegisterOutfit(m_CurrentOutfit);
	}

	public void RefreshTrolley()
	{
		LoadTrolley();
	}

	/// <summary>
	/// The key "Outfit_Outfit" is the same for every character. A missing setting is filled with
	/// the current character's default and saved.
	/// </summary>
	public void LoadOutfit()
	{
		string lItemName = string.Empty;
		string lKey = "Outfit_Outfit";

		if (!User.Instance.GetSetting(lKey, out lItemName))
		{
			lItemName = m_CurrentCharacter.m_DefaultOutfit;
			User.Instance.SetSetting(lKey, lItemName);
		}

		ChangeItem("Outfit", lItemName);
	}

	/// <summary>
	/// Same pattern as LoadOutfit, using the key "Outfit_Trolley" and the default trolley.
	/// </summary>
	public void LoadTrolley()
	{
		string lItemName = string.Empty;
		lItemName = "Outfit_Trolley";

		string lTrolley = string.Empty;
		if (!User.Instance.GetSetting(lItemName, out lTrolley))
		{
			lTrolley = m_CurrentCharacter.m_DefaultTrolley;
			User.Instance.SetSetting(lItemName, lTrolley);
		}

		ChangeItem("Trolley", lTrolley);
	}

	/// <summary>
	/// Outfit names reach the handler only when they differ from the stored one, and trolley names
	/// go through _ChangeTrolley. Other categories are ignored. Example: stored "" then
	/// ChangeItem("Outfit","A") stores and applies A; a second identical call does nothing.
	/// </summary>
	public void ChangeItem(string lCatagory, string lName)
	{
		switch (lCatagory)
		{
			case "Outfit":
				if (m_CurrentOutfit[lCatagory] != lName)
				{
					m_CurrentOutfit[lCatagory] = lName;
					m_CharacterHandler.ChangeItem(lCatagory, lName);
				}
			break;
			case "Trolley":
				_ChangeTrolley(lCatagory, lName);
			break;
		}

	}

	/// <summary>
	/// Same change-only rule as outfits, forwarded to the Trolley component.
	/// </summary>
	private void _ChangeTrolley(string lCatagory, string lName)
	{
		if (m_CurrentOutfit[lCatagory] != lName)
		{
			m_CurrentOutfit[lCatagory] = lName;
			m_TrolleyHandler._ChangeTrolley(lName);
		}
	}

	public void ChangeTrolleyUpgrade(string lName, bool lUpgrade)
	{
	}

	/// <summary>
	/// Turns a static mesh into a skinned mesh bound entirely to lTransform. It copies vertices,
	/// UVs, colours and triangles, uses one identity bind pose, and gives every vertex weight 1 on
	/// bone 0. The MeshFilter and MeshRenderer are then destroyed and replaced by a
	/// SkinnedMeshRenderer.
	/// </summary>
	private void MakeSkateboardWeighted(GameObject original, Transform lTransform, Material lMaterial, Transform lRootBoneTransform)
	{
		MeshFilter sourceMeshFilter = original.GetComponent<MeshFilter>();
		MeshRenderer targetMeshRenderer = original.GetComponent<MeshRenderer>();

		Mesh sourceMesh = sourceMeshFilter.sharedMesh;
		Material sourceMaterial = targetMeshRenderer.material;

		Mesh bakedMesh = new Mesh();
		bakedMesh.vertices = sourceMesh.vertices;
		bakedMesh.uv = sourceMesh.uv;
		bakedMesh.colors = sourceMesh.colors;
		bakedMesh.bindposes = new Matrix4x4[] { Matrix4x4.identity };

		BoneWeight[] boneWeightArray = new BoneWeight[sourceMesh.vertexCount];
		for (int i = 0; i < boneWeightArray.Length; i++)
		{
			boneWeightArray[i].boneIndex0 = 0;
			boneWeightArray[i].weight0 = 1f;
		}
		bakedMesh.boneWeights = boneWeightArray;
		// Triangles are set after vertices because Unity checks triangle indices against the
		// current vertex count.
		bakedMesh.triangles = sourceMesh.triangles;

		GameObject.Destroy(sourceMeshFilter);
		GameObject.Destroy(targetMeshRenderer);

		SkinnedMeshRenderer skinnedMeshRenderer = original.AddComponent<SkinnedMeshRenderer>();
		skinnedMeshRenderer.sharedMesh = bakedMesh;
		skinnedMeshRenderer.receiveShadows = false;
		skinnedMeshRenderer.updateWhenOffscreen = true;
		skinnedMeshRenderer.rootBone = lRootBoneTransform;
		skinnedMeshRenderer.material = lMaterial;
		skinnedMeshRenderer.bones = new Transform[] { lTransform };
	}

	/// <summary>
	/// Returns lTexture unchanged when the path ends with its name. Otherwise it optionally unloads
	/// the old texture and loads lPath from Resources, which yields null when nothing is found
	/// there. Example: "Skins/Face_A" with a texture named "Face_A" returns that same texture.
	/// </summary>
	public Texture2D LoadTextureResource(string lPath, Texture2D lTexture, bool lUnload)
	{
		if (lTexture == null || !lPath.EndsWith(lTexture.name))
		{
			if (lTexture != null && lUnload)
			{
				Resources.UnloadAsset(lTexture);
			}

			return (Texture2D)Resources.Load(lPath, typeof(Texture2D));
		}

		return lTexture;
	}

	//Avatar Window Controls
	public RenderTexture m_WindowRenderTexture;

	/// <summary>
	/// Picks the render texture size from the performance level: 1024 for high, 512 for medium or
	/// unknown, 256 for low, each with a 16-bit depth buffer. It then enables the cutscene camera,
	/// points it at that texture and returns the texture.
	/// </summary>
	public RenderTexture OpenCharacterRenderWindow(Vector2 lFocalPos)
	{
		CutsceneManager.Instance.StopCutscene();

		switch (PerformanceDetector.Instance.performanceLevel)
		{
			case PerformanceDetector.PerformanceLevel.HIGH:
				m_WindowRenderTexture = new RenderTexture(1024, 1024, 16);
				break;
			case PerformanceDetector.PerformanceLevel.MEDIUM:
				m_WindowRenderTexture = new RenderTexture(512, 512, 16);
				break;
			case PerformanceDetector.PerformanceLevel.LOW:
				m_WindowRenderTexture = new RenderTexture(256, 256, 16);
				break;
			case PerformanceDetector.PerformanceLevel.UNKNOWN:
				m_WindowRenderTexture = new RenderTexture(512, 512, 16);
				break;
		}
		m_WindowRenderTexture.Create();
		m_WindowRenderTexture.name = "Window Render Texture";

		CutsceneManager.Instance.CutsceneCameraGameObject = true;
		CutsceneManager.Instance.CutsceneCamera.targetTexture = m_WindowRenderTexture;
		CutsceneManager.Instance.CameraCenterFlocalPosition = lFocalPos;

		return m_WindowRenderTexture;
	}

	/// <summary>
	/// Must follow OpenCharacterRenderWindow, since it releases the texture created there.
	/// </summary>
	public void CloseCharacterRenderWindow()
	{
		CutsceneManager.Instance.StopCutscene();
		m_WindowRenderTexture.Release();
		m_WindowRenderTexture = null;
	}

	//Inventory Stuffs
	public int FindOwnedSkateboardCount()
	{
		int lSkateCount = 0;

		StoreFront lStoreFront = StoreManager.Instance.FindStoreFront("Skateboard");

		for (int i = 0; i < lStoreFront.Items.Length; i++)
		{
			StoreItem lItem = lStoreFront.Items[i];

			if (lItem.Name.Contains("Upgrade"))
			{
				continue;
			}

			if (User.Instance.CheckPurchase(lItem.ItemId) || (lItem.Costs.Length == 0))
			{
				lSkateCount++;
			}
		}

		return lSkateCount;
	}

	public bool IsCharacterEnabled(int lCharacterIndex)
	{
		//Enable all characters for now.
		return true;
	}
	/// <summary>
	/// Reports whether the purchase with this id is recorded.
	/// </summary>
	public bool IsBonusCharacterUnlocked()
	{
		return User.Instance.CheckPurchase(490);
	}
	/// <summary>
	/// One avatar value is gated by the same purchase id as IsBonusCharacterUnlocked; every other
	/// value counts as unlocked.
	/// </summary>
	public bool IsCharacterUnlocked(eAvatar characterId)
	{
		switch (characterId)
		{
			case eAvatar.Hugo:
				return User.Instance.CheckPurchase(490);
			default:
				return true;
		}
	}

	/// <summary>
	/// Looks up "Character" plus a two-digit id, so 3 becomes "Character03".
	/// </summary>
	public StoreItem GetCharacterItem(int characterId)
	{
		return StoreManager.Instance.FindItemName(string.Format("Character{0:d2}", characterId));
	}

	public void SetBonusCharacterUnlocked()
	{
		User.Instance.Purchase(490);
	}

	/// <summary>
	/// Each power name must have at least three underscore-separated parts, and entries of one
	/// outfit must be consecutive. A group is added when the next group starts, or after the loop
	/// for the last group. It qualifies if every piece exists for this avatar, is owned or free,
	/// and the count reaches lMinOutfitSize. Example: "x_Set_Hat" and "x_Set_Shirt", both owned,
	/// add "Set" with a minimum of 2. A group named "No" is never added.
	/// </summary>
	public string[] FindFullOwnedOutfits(eAvatar lAvatar, int lMinOutfitSize = 2, bool lIncludeFree = true)
	{
		List<string> lFullOutfitList = new List<string>();

		string lCharacterName = m_CharacterNames[(int)lAvatar];
		OutfitPowerManager.OutfitPower lPower;
		string lFullOutfitName = null;
		bool lFullOutfitCheck = false;
		int lOutfitCount = 0;

		for (int i = 0; i < OutfitPowerManager.Instance.m_OutfitPowers.Count; i++) 
		{
			lPower = OutfitPowerManager.Instance.m_OutfitPowers[i];

			string[] lSplitName = lPower.m_Name.Split('_');
			string lOutfitName = lSplitName[1];
			string lOutfitItemName = lSplitName[2];

			//First time init.
			if (lOutfitName != lFullOutfitName)
			{
				if (lFullOutfitCheck && lOutfitCount >= lMinOutfitSize)
				{
					lFullOutfitList.Add(lFullOutfitName);
				}

				lFullOutfitName = lOutfitName;
				lOutfitCount = 0;
				lFullOutfitCheck = true;
			}

			if (lFullOutfitName == "No")
			{
				lFullOutfitCheck = false;
				continue;
			}

			StoreFront lStore = StoreManager.Instance.FindStoreFront(lOutfitItemName);
			StoreItem lStoreFrontItem = lStore.Items.FirstOrDefault(lStoreItem => lStoreItem.Name.Equals(lPower.m_Name));

			if ((lStoreFrontItem == null)
				|| !lStoreFrontItem.CheckCharacter(m_CharacterNames[(int)lAvatar]))
			{
				lFullOutfitCheck = false;
			}
			else if (!User.Instance.CheckPurchase(lStoreFrontItem.ItemId) && (lStoreFrontItem.Costs.Length != 0))
			{
				lFullOutfitCheck = false;
			}
			else
			{
				lOutfitCount++;
			}
		}


		if (lFullOutfitCheck && lOutfitCount >= lMinOutfitSize)
		{
			lFullOutfitList.Add(lFullOutfitName);
		}

		return lFullOutfitList.ToArray();
	}





	/// <summary>
	/// Returns the cheapest remaining token-priced item for the current character, or null when
	/// none is left.
	/// </summary>
	public StoreItem GetNextTokenUnlock(eAvatar lAvatar)
	{
		int lTokens;
		User.Instance.GetSetting(string.Format("Tokens_{0}", CharacterManager.Instance.CharacterName), out lTokens);

		//Find the unrecieved package at the smallest token count.
		StoreItem[] lStoreItems = GetRemainingTokenUnlocksOrdered();
		if (lStoreItems.Length > 0)
		{
			return lStoreItems[0];
		}

		return null;
	}

	/// <summary>
	/// Gathers items from every store front that are enabled, priced first in tokens, allowed for
	/// the current character and not yet purchased. They are sorted by ascending token cost.
	/// </summary>
	StoreItem[] GetRemainingTokenUnlocksOrdered()
	{
		return
			StoreManager.Instance.StoreFrontList
			.SelectMany(lStoreFront =>
				lStoreFront.Items.Where(lItem =>
					lItem.ItemEnabled
					&& lItem.Costs.Length > 0
					&& lItem.Costs[0] is EvneDor.HugoTrollRace2.StoreItems.TokenPackage
					&& lItem.CheckCharacter(CharacterManager.Instance.CharacterName)
					&& !User.Instance.CheckPurchase(lItem.ItemId))
			)
			.OrderBy(lItem => ((EvneDor.HugoTrollRace2.StoreItems.TokenPackage)lItem.Costs[0]).Tokens)
			.ToArray();
	}

	/// <summary>
	/// Every remaining item whose token threshold is at or below the stored count is marked
	/// purchased, then gets a toast and a badge path. Example: 150 tokens with thresholds 100 and
	/// 200 unlocks only the first.
	/// </summary>
	public void CheckForTokenUnlocks()
	{
		int lTokens;
		User.Instance.GetSetting(string.Format("Tokens_{0}", CharacterManager.Instance.CharacterName), out lTokens);

		var lRemainingUnlocks = GetRemainingTokenUnlocksOrdered();
		for (var i = 0; i < lRemainingUnlocks.Length; ++i)
		{
			int lUnlockAmount = ((EvneDor.HugoTrollRace2.StoreItems.TokenPackage)lRemainingUnlocks[i].Costs[0]).Tokens;
			if (lTokens >= lUnlockAmount)
			{
				StoreItem lItem = lRemainingUnlocks[i];

				StoreManager.Instance.MarkAsPurchased(lItem);

				string lMessage = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Toast_TokenUnlocked), LocalisationManager.Instance.GetLocalisation(lItem.Name));

				ToastManager.Instance.QueueToast(ToastMessageData.CreateStoreItem(lMessage, lItem));

				Character lWindow = Character.Instance;

				//Set up Badge
				BadgeManager.Instance.AddPath("MainMenu", "Celebrity"
					, BadgeManager.EBadgeType.BasicBadge)
					.AddPath("CharacterScreenRight", string.Format("Gear_{0}", lItem.ItemId))
					.FinalizePath();
			}
		}
	}

	/// <summary>
	/// True when any reward is a tag package tagged "Gift"; null or empty rewards give false.
	/// </summary>
	public bool CheckGift(StoreItem lItem)
	{
		if (lItem.Rewards == null || lItem.Rewards.Length == 0)
		{
			return false;
		}

		for (int i = 0; i < lItem.Rewards.Length; i++)
		{
			if (lItem.Rewards[i] is EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage)
			{
				EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage lTag = (EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage)lItem.Rewards[i];

				if (lTag.Tag == "Gift")
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// An item with a "Hidden" tag stays hidden only until it is purchased. The first such tag
	/// decides the result.
	/// </summary>
	public static bool CheckHidden(StoreItem lItem)
	{
		if (lItem.Rewards == null || lItem.Rewards.Length == 0)
		{
			return false;
		}

		for (int i = 0; i < lItem.Rewards.Length; i++)
		{
			if (lItem.Rewards[i] is EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage)
			{
				EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage lTag = (EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage)lItem.Rewards[i];

				if (lTag.Tag == "Hidden")
				{
					if (User.Instance.CheckPurchase(lItem.ItemId))
					{
						return false;
					}
					return true;
				}
			}
		}

		return false;
	}

	//Acheivment Stuffs
	bool CheckCharacterClothing()
	{
		return true;
	}

	//Window Position Controls
	public void DisplayCharacterWindow(WindowDisplayData lDisplayData)
	{
		DisplayCharacterWindow(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
	}

	/// <summary>
	/// Moves the controller's character transform to the character's window pose before the camera
	/// is set up.
	/// </summary>
	public void DisplayCharacterWindow(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		//Set character
		m_CharacterWindowTransform = FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransform;
		m_CurrentCharacterPos = m_CurrentCharacter.m_CharacterWindowPosition.position;
		m_CurrentCharacterRot = m_CurrentCharacter.m_CharacterWindowPosition.rotation.eulerAngles;
		SetupDisplayWindow(lFocalPostion, lSize, lRotation);
		
		//We need to hide the shadow for characters.
		m_CharacterHandler.ResetShadow();
	}



	public void DisplayTrolleyWindow(WindowDisplayData lDisplayData)
	{
		DisplayTrolleyWindow(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
	}

	/// <summary>
	/// The trolley's parent bone is the transform that gets moved. Zeroing the trolley's local pose
	/// makes it sit exactly on that bone.
	/// </summary>
	public void DisplayTrolleyWindow(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		m_CharacterWindowTransform = m_TrolleyHandler.transform.parent;

		//We are not attaching these because the default
		// transfrom is wrong. We need the window position
		// for them and have set the trolley to the proper 
		// position and it's is fine.
		m_TrolleyHandler.transform.localPosition = Vector3.zero;
		m_TrolleyHandler.transform.localRotation = Quaternion.identity;

		m_CurrentCharacterPos = m_TrolleyWindowTransform.position;
		m_CurrentCharacterRot = m_TrolleyWindowTransform.rotation.eulerAngles;
		SetupDisplayWindow(lFocalPostion, lSize, lRotation);
	}

	/// <summary>
	/// The current pose must be saved before DisplayWindowPosition moves the transform. Opening a
	/// window again without StopDisplayWindow would save the window pose instead of the original.
	/// </summary>
	private void SetupDisplayWindow(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		m_OldCharacterPos = m_CharacterWindowTransform.position;
		m_OldCharacterRot = m_CharacterWindowTransform.rotation;

		//Set camera state
		CutsceneManager.Instance.StopCutscene();
		CutsceneManager.Instance.CutsceneCamera.depth = 15f;
		CutsceneManager.Instance.CutsceneCamera.fieldOfView = 65f;
		CutsceneManager.Instance.CutsceneCameraGameObject = true;

		//Set camera position
		DisplayWindowPosition(lFocalPostion, lSize, lRotation);
		m_CharacterWindowActive = true;
	}

	/// <summary>
	/// With no window open, this only stops the cutscene and clears the active flag.
	/// </summary>
	public void StopDisplayWindow()
	{
		CutsceneManager.Instance.StopCutscene();

		if (m_CharacterWindowTransform != null)
		{
			m_CharacterWindowTransform.position = m_OldCharacterPos;
			m_CharacterWindowTransform.rotation = m_OldCharacterRot;
			m_CharacterWindowTransform = null;

			//This is being reset after the left window is open.
			m_CharacterHandler.ResetShadow();
		}

		m_CharacterWindowActive = false;
	}

	public void DisplayWindowPosition(WindowDisplayData lDisplayData)
	{
		DisplayWindowPosition(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
	}

	/// <summary>
	/// Example: a base position of (1,0,5) with yaw 180, lSize 2 and lRotation 30 gives position
	/// (1,0,7) and yaw 210. Nothing moves when no window is open.
	/// </summary>
	public void DisplayWindowPosition(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		if (m_CharacterWindowTransform != null)
		{
			CutsceneManager.Instance.CameraCenterFlocalPosition = lFocalPostion;
			CutsceneManager.Instance.CutsceneCamera.fieldOfView = 65f;
			m_CharacterWindowTransform.position = new Vector3(m_CurrentCharacterPos.x, m_CurrentCharacterPos.y, m_CurrentCharacterPos.z + lSize);
			m_CharacterWindowTransform.rotation = Quaternion.Euler(m_CurrentCharacterRot.x, m_CurrentCharacterRot.y + lRotation, m_CurrentCharacterRot.z);
		}
	}

	private const string CHARACTER_OPPOSITE_OBJECT_KEY = "OppositeCharacter";
	//Spawn Opposite Character
	public void InitOppositeCharacter(eAvatar lAvatar = eAvatar.None)
	{

		if (lAvatar == eAvatar.None)
		{
			lAvatar = (eAvatar)(1 - m_CharacterIndex);
		}

		if (m_CharacterHandlerOpposit != null)
		{
			//We added this because if we just unlocked an opponent but have not used him as the opposite avatar then we need to create a new one.
			if (m_CharacterHandlerOpposit.CharacterName == lAvatar.ToString())
			{
				return;
			}

			RemoveOppositeCharacter();
		}

		CharacterData lCharacterData = m_CharacterList[(int)lAvatar];

		GameObject lCharacterObject = (GameObject)GameObject.Instantiate(lCharacterData.m_CharacterBase);
		lCharacterObject.name = CHARACTER_OPPOSITE_OBJECT_KEY;
		Transform lCharacterRoot = lCharacterObject.transform;

		m_CharacterHandlerOpposit = lCharacterObject.GetComponent<CharacterHandlerHugo>();
		m_CharacterHandlerOpposit.Init(CharacterNames[(int)lAvatar], true);

		//Character Animation
		lCharacterObject = (GameObject)GameObject.Instantiate(lCharacterData.m_AnimationManager);
		Generic.ObjectAttach(lCharacterObject.transform, lCharacterRoot);

		m_CharacterHandlerOpposit.CharacterAnimationManager = lCharacterObject.GetComponent<AnimationManager>();
		m_CharacterHandlerOpposit.CharacterAnimationManager.PreLoadAnimation(lCharacterRoot.GetComponentInChildren<Animation>());

		//Initial Set up
		m_CharacterHandlerOpposit.ChangeItem("Outfit", lCharacterData.m_DefaultOutfit);
	}

	/// <summary>
	/// Destroying the base also removes the animation manager attached under it.
	/// </summary>
	public void RemoveOppositeCharacter()
	{
		if (m_CharacterHandlerOpposit != null)
		{
			GameObject.Destroy(m_CharacterHandlerOpposit.gameObject);
			m_CharacterHandlerOpposit = null;
		}
	}

	/// <summary>
	/// Accepts indices from 0 up to one less than the name count; anything else sets eAvatar.Hugo
	/// and returns false.
	/// </summary>
	public bool TryConvertToAvatar(int lCharacterIndex, out eAvatar lAvatar)
	{
		if (lCharacterIndex >= 0 && lCharacterIndex < CharacterNames.Length)
		{
			lAvatar = (eAvatar)lCharacterIndex;
			return true;
		}
		else
		{
			lAvatar = eAvatar.Hugo;
		}

		return false;
	}

	/// <summary>
	/// A null or empty name uses the current character; the value comes from the "Tokens_{name}"
	/// setting.
	/// </summary>
	public int GetCharacterTokens(string lCharacterName = null)
	{
		if (string.IsNullOrEmpty(lCharacterName))
		{
			lCharacterName = CharacterManager.Instance.CharacterName;
		}
		int lTokens = 0;
		User.Instance.GetSetting(string.Format("Tokens_{0}", lCharacterName), out lTokens);
		return lTokens;
	}

	//Utility
	public GameObject FindUVRefrence(string lUVRefrenceName)
	{
		if (!string.IsNullOrEmpty(lUVRefrenceName))
		{
			Transform lUVReferenceRoot = Transform_FindInChildren.FindInChildren(transform, lUVRefrenceName);
			if (lUVReferenceRoot != null)
			{
				return lUVReferenceRoot.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Renders a single frame into the texture, then disables and detaches the camera so it does
	/// not keep drawing each frame.
	/// </summary>
	public void FaceRender(RenderTexture lRenderTexture)
	{
		m_AvatarCamera.targetTexture = lRenderTexture;
		m_AvatarCamera.enabled = true;
		m_AvatarCamera.Render();
		m_AvatarCamera.enabled = false;
		m_AvatarCamera.targetTexture = null;
	}
}
