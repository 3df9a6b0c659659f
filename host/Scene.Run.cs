// The start: what the run's screens hold in the scene: the score screen's counters (their labels named
// for what they count), the toast (its label, icon and texture on the root it shows and hides), the
// boost-start and score-boost buttons with their counts and the boost gauges, the resume countdown,
// the save-me gems popup's product tile, the HUD's pickup bar and its gem counter's showing, the
// runner's flight curves.
using UnityEngine;

public static partial class Scene
{
	private static void Run()
	{
		ScoreEndFlow score = (ScoreEndFlow)s_Placed[typeof(ScoreEndFlow)];
		Set(score, "m_ScoreLabel", Counter(score.transform.GetChild(0), "m_ScoreLabel", "Score"));
		Set(score, "m_GoldLabel", Counter(score.transform.GetChild(0), "m_GoldLabel", "Coins"));

		ToastManager toast = (ToastManager)s_Placed[typeof(ToastManager)];
		toast.m_ToastRoot = Child(toast.transform, "m_ToastRoot");
		toast.m_Label = Child(toast.m_ToastRoot.transform, "Toast").AddComponent<UILabel>();
		toast.m_Icon = Child(toast.m_ToastRoot.transform, "m_Icon").AddComponent<UISprite>();
		toast.m_Texture = Child(toast.m_ToastRoot.transform, "m_Texture").AddComponent<UITexture>();

		BoostStartUIController boost = (BoostStartUIController)s_Placed[typeof(BoostStartUIController)];
		BoostButton(boost, "BoostStart", "ManagedLabel BoostStartCount", "OnButtonBoostInventory");
		BoostButton(boost, "ScoreBoost", "ManagedLabel BoostScoreCount", "ActivateScoreBoost");
		GameObject[] gauges = new GameObject[3];
		for (int i = 0; i < gauges.Length; i++)
		{
			gauges[i] = Child(UIRoot.Find("BoostStartGauge"), "Gauge" + (i + 1));
			Child(gauges[i].transform, "Icon").AddComponent<TweenScale>();
		}
		Set(boost, "m_BoostStartGuages", gauges);

		ResumeCountdown resume = UIRoot.Find("Resume").gameObject.AddComponent<ResumeCountdown>();
		resume.m_Label = Child(resume.transform, "Resume").AddComponent<UILabel>();

		SaveMeGemsPopup gems = (SaveMeGemsPopup)s_Placed[typeof(SaveMeGemsPopup)];
		gems.m_ProductTile = StoreTile(Child(gems.transform.GetChild(0), "m_ProductTile")).GetComponent<StoreItemTile>();

		HUDEndlessPage hud = (HUDEndlessPage)s_Placed[typeof(HUDEndlessPage)];
		hud.m_pickupBar = PickupBar();
		hud.m_GemsAnchor = Child(hud.transform.GetChild(0), "m_GemsAnchor");
		hud.m_GemsAnchor.AddComponent<GemsAnchorAnimation>().m_HUD = hud;

		// The runner's flights: the rise to the sky-coin height (trollcopter, boost start) that the
		// camera follows, and the arcs of the coin jump and of a jump up there.
		HugoController hugo = (HugoController)s_Placed[typeof(HugoController)];
		hugo.m_SkyCoins_Curve = hugo.m_SkyCoins_CameraCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		hugo.m_CoinJumpArc = hugo.m_SkyCoinsJumpArc = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
	}

	/// <summary>
	/// The HUD's pickup bar prefab (pooled, laid out in the left grid): the bar, one level under the
	/// root that the pool hands out, slides in and fades out, and holds the progress, icon and count.
	/// </summary>
	private static GameObject PickupBar()
	{
		GameObject root = Child(s_Prefabs, "PickupBar");
		PickupBar pickupBar = root.AddComponent<PickupBar>();
		GameObject bar = Child(root.transform, "Bar");
		bar.AddComponent<UISprite>();
		pickupBar.tweenPosition = bar.AddComponent<TweenPosition>();
		pickupBar.tweenPosition.from = new Vector3(-200f, 0f, 0f);
		pickupBar.tweenPosition.duration = 0.25f;
		pickupBar.tweenAlpha = bar.AddComponent<TweenAlpha>();
		pickupBar.tweenAlpha.to = 0f;
		pickupBar.tweenAlpha.duration = 0.5f;
		Set(pickupBar, "progressBar", Child(bar.transform, "Progress").AddComponent<UISprite>());
		pickupBar.icon = Child(bar.transform, "Icon").AddComponent<UISprite>();
		pickupBar.quantity = Child(bar.transform, "Quantity").AddComponent<UILabel>();
		return root;
	}

	/// <summary>A number that counts up: a BlurCounter and its label, named for what it counts.</summary>
	private static BlurCounter Counter(Transform panel, string name, string label)
	{
		BlurCounter counter = Child(panel, name).AddComponent<BlurCounter>();
		counter.m_Label = Child(counter.transform, label).AddComponent<UILabel>();
		return counter;
	}

	/// <summary>A boost button (the object BoostStartUIController shows and hides) with the label of how many are left.</summary>
	private static void BoostButton(BoostStartUIController boost, string name, string label, string method)
	{
		GameObject button = boost.transform.Find(name).gameObject;
		button.AddComponent<UIButton>().onClick.Add(new EventDelegate(boost, method));
		Child(button.transform, label).AddComponent<UILabel>();
	}
}

/// <summary>
/// What the HUD's gem counter (m_GemsAnchor) plays each time it shows: its animation, kSeconds long,
/// whose event at the end calls HUDEndlessPage.GemsEnd_Callback, which hides it.
/// </summary>
public class GemsAnchorAnimation : MonoBehaviour
{
	private const float kSeconds = 2f;

	public HUDEndlessPage m_HUD;
	private float m_Time;

	void OnEnable()
	{
		m_Time = 0f;
	}

	void Update()
	{
		m_Time += Time.deltaTime;
		if (m_Time >= kSeconds) m_HUD.GemsEnd_Callback();
	}
}

/// <summary>
/// What the scene's "Resume" panel plays when the run goes on again (after the pause menu, a save-me
/// or a boost video): a countdown of kSeconds real seconds on its label, then time runs again
/// (UI.Unpause leaves it stopped) and the panel hides.
/// </summary>
public class ResumeCountdown : MonoBehaviour
{
	private const float kSeconds = 3f;

	public UILabel m_Label;
	private float m_Left;

	void OnEnable()
	{
		m_Left = kSeconds;
		m_Label.text = Mathf.CeilToInt(m_Left).ToString();
	}

	void Update()
	{
		m_Left -= Time.unscaledDeltaTime;
		if (m_Left > 0f)
		{
			m_Label.text = Mathf.CeilToInt(m_Left).ToString();
			return;
		}
		Time.timeScale = 1f;
		SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Resume", false);
	}
}
