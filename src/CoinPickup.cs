/*
 * A collectible coin that registers itself with PickupManager on Awake and deregisters on
 * OnDestroy. It shows either its normal model or a multiplier model, and on each enable it records
 * its distance from the world origin in the horizontal plane.
 */
using UnityEngine;
using UnityEngine.Serialization;

/**Attached to each pickup
 * Object to collect to receive points.*/
public class CoinPickup : PickupBase
{
    [Header("~ Setup ~")]
    public Transform coinTransform;

    public static float rotationSpeed = 180.0f;
    public static float offsetFactor = 10.0f;

    public MeshRenderer glowRenderer;
    public GameObject coinModel;
    [FormerlySerializedAs("footballModel")]
	public GameObject coinMultiplierModel;

	[System.NonSerialized]
	[Header("~Internal~")]
    public Transform glowTrans;
    public float distance = 0.0f;
    public float localRotOffset;

    public override void Awake()
    {
        base.Awake();
        m_CoinPickup = this;
        glowTrans = glowRenderer.transform;

        // Every coin starts out showing the normal model.
        SetCoinMultiplierModel(false);

        SingletonMonoBehaviour<PickupManager>.Instance.RegisterCoin(this);
    }
    public override void OnDestroy()
    {
        SingletonMonoBehaviour<PickupManager>.Instance.DeregisterCoin(this);

        base.OnDestroy();
    }

    public void SetCoinMultiplierModel(bool pEnabled)
    {
        // When no multiplier model is assigned the call does nothing, so the normal model stays
        // visible.
        if (coinMultiplierModel != null)
        {
            coinModel.SetActive(!pEnabled);
            coinMultiplierModel.SetActive(pEnabled);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Height is ignored: a coin at (3, 5, 4) gets a distance of 5.
        distance = Vector3.Distance(new Vector3(coinTransform.position.x, 0, coinTransform.position.z), Vector3.zero);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
