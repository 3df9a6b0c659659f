/*
 * Drives the cart visuals around the character. _ChangeTrolley swaps in a chassis prefab and
 * texture from Resources and collects its wheels and handle. LateUpdate then places the shadow
 * floor, spins wheels by distance travelled, keeps the rotor blades on the character and hides the
 * cart while its scale is near zero. At high performance, wheel sparks fire by distance and on
 * landing, ducking and slamming. UIState switches to a menu mode with fixed-rate wheels and a
 * swinging handle.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trolley : MonoBehaviour
{
	private string m_CurrentTrolleyName = string.Empty;

	private Transform m_Transform;

	private float m_WheelRadius = 0.5f;

	private List<Transform> m_Wheels;

	private Vector3 m_LastPosition;

	private Vector3 m_FloorPosition;

	private Transform m_TrolleyFloorTransform;

	private Material m_ShadowMaterial;

	private bool m_TrolleyOn;

	private Transform m_TrolleyChassisTransform;

	private Transform m_TrolleyHandleTransform;

	private GameObject m_Trolley_HandleGO;

	private GameObject m_Trolley_ChassisGO;

	private GameObject m_Trolley_TrailGO;

	private Vector3 m_FloorOffset;

	private Vector3 m_UIFloorOffset;

	private Transform m_RotorBlades;

	private Transform m_Boosters;

	private bool m_UIState;

	private List<ParticleSystem> m_Sparks;

	private float m_SparksDistance;

	public void Awake()
	{
		// The handle anchor is the first child of this transform; rotor blades and the shadow
		// floor are found under the character object.
		this.m_TrolleyChassisTransform = (this.m_Transform = base.transform);
		this.m_TrolleyHandleTransform = this.m_TrolleyChassisTransform.GetChild(0);
		this.m_RotorBlades = FFEndlessRunnerBase<HugoController>.Instance.transform.Find("RotorBlades");
		this.m_Boosters = this.m_RotorBlades.Find("Booster");
		this.m_TrolleyFloorTransform = FFEndlessRunnerBase<HugoController>.Instance.transform.Find("TrolleyFloor");
		this.m_ShadowMaterial = this.m_TrolleyFloorTransform.FindChild("Shadow Trolley").GetComponent<Renderer>().material;
		// The sparks list and the callback exist only at HIGH performance; elsewhere m_Sparks
		// stays null, which UpdateWheels and CharacterActionCallback check. The order of adds sets
		// the indices 0 to 3.
		if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
		{
			this.m_Sparks = new List<ParticleSystem>();
			this.m_Sparks.Add(this.m_TrolleyFloorTransform.FindChild("WheelSparks/SparksLF").GetComponent<ParticleSystem>());
			this.m_Sparks.Add(this.m_TrolleyFloorTransform.FindChild("WheelSparks/SparksRF").GetComponent<ParticleSystem>());
			this.m_Sparks.Add(this.m_TrolleyFloorTransform.FindChild("WheelSparks/SparksLB").GetComponent<ParticleSystem>());
			this.m_Sparks.Add(this.m_TrolleyFloorTransform.FindChild("WheelSparks/SparksRB").GetComponent<ParticleSystem>());
			FFEndlessRunnerBase<HugoController>.Instance.CharacterActionCallback += new HugoController.ActionCallback(this.CharacterActionCallback);
		}
		this.m_FloorOffset = Vector3.zero;
		// The shadow floor sits 0.7 below the cart outside the run, and 0.9 below it in menu mode.
		this.m_FloorOffset.y = -0.7f;
		this.m_UIFloorOffset = this.m_FloorOffset;
		this.m_UIFloorOffset.y -= 0.2f;
	}

	public void OnDestroy()
	{
		FFEndlessRunnerBase<HugoController>.Instance.CharacterActionCallback -= new HugoController.ActionCallback(this.CharacterActionCallback);
	}

	private void LateUpdate()
	{
		this.UpdateFloor();
		this.UpdateWheels();
		if (this.m_RotorBlades != null)
		{
			this.m_RotorBlades.position = FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransform.position;
			this.m_RotorBlades.rotation = FFEndlessRunnerBase<HugoController>.Instance.m_HugoAnimationTransform.rotation;
		}
		if (this.m_TrolleyChassisTransform != null)
		{
			// m_TrolleyOn is true while the cart is hidden; the flag makes SetActive run only on
			// transitions across 0.1 scale.
			if (this.m_TrolleyChassisTransform.localScale.x < 0.1f)
			{
				if (!this.m_TrolleyOn && this.m_Trolley_HandleGO != null)
				{
					this.m_Trolley_HandleGO.SetActive(false);
					this.m_Trolley_ChassisGO.SetActive(false);
					this.m_TrolleyOn = true;
				}
			}
			else if (this.m_TrolleyOn && this.m_Trolley_HandleGO != null)
			{
				this.m_Trolley_HandleGO.SetActive(true);
				this.m_Trolley_ChassisGO.SetActive(true);
				this.m_TrolleyOn = false;
			}
		}
	}

	public void UpdateWheels()
	{
		// There is nothing to spin until _ChangeTrolley has collected wheels.
		if (this.m_Wheels == null || this.m_Wheels.Count == 0 || this.m_WheelRadius == 0f)
		{
			return;
		}
		float lAngle = 0f;
		if (!this.m_UIState)
		{
			float lDistance = Vector3.Distance(this.m_LastPosition, this.m_Transform.position);
			float lCircumference = 6.28318548f * this.m_WheelRadius;
			// Degrees per frame from distance: radius 0.5 gives a circumference of about 3.1416,
			// so moving 0.5 turns the wheels about 57.3 degrees.
			lAngle = 360f * lDistance / lCircumference;
			Plane plane = new Plane(this.m_Transform.forward, this.m_Transform.position);
			if (this.m_Sparks != null && FFEndlessRunnerBase<HugoController>.Instance.OnGround)
			{
				// The counter drops by each frame's movement on the ground. Once it is negative,
				// one random wheel emits 3 particles unless the cart is ufo_cart or
				// magiccarpet_cart, and the counter is refilled.
				this.m_SparksDistance -= lDistance;
				if (this.m_SparksDistance < 0f)
				{
					if (this.m_CurrentTrolleyName != "ufo_cart" && this.m_CurrentTrolleyName != "magiccarpet_cart")
					{
						this.m_Sparks[Random.Range(0, this.m_Sparks.Count)].Emit(3);
					}
					this.SparksDistance();
				}
			}
			// The plane passes through the cart facing forward; if the last position lies on the
			// same side as a point one unit ahead, the cart moved backwards and the wheels spin
			// the other way.
			if (plane.GetSide(this.m_LastPosition) == plane.GetSide(this.m_Transform.position + this.m_Transform.forward))
			{
				lAngle = -lAngle;
			}
		}
		else
		{
			// Menu mode spins 15 degrees per frame and swings the handle by the curve value times
			// 38 degrees.
			lAngle = 15f;
			this.m_TrolleyHandleTransform.localRotation = Quaternion.Euler(SingletonMonoBehaviour<CharacterManager>.Instance.m_TrolleyHandleCurve.Evaluate(Time.timeSinceLevelLoad) * 38f, 0f, 0f);
		}
		Vector3 lSpin = Vector3.zero;
		for (int i = 0; i < this.m_Wheels.Count; i++)
		{
			if (this.m_Wheels[i] != null)
			{
				lSpin.x = lAngle;
				this.m_Wheels[i].Rotate(lSpin);
			}
		}
		this.m_LastPosition = this.m_Transform.position;
	}

	public void UpdateFloor()
	{
		Color color = this.m_ShadowMaterial.color;
		if (this.m_Transform.localScale.x > 0.1f)
		{
			if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
			{
				// Alpha is 1 - clamp01(|d - 0.5|): distance 0.5 gives 1, 1.2 gives 0.3, 0 gives
				// 0.5, and 1.5 or more gives 0.
				color.a = 1f - Mathf.Clamp01(Mathf.Abs(Vector3.Distance(this.m_Transform.position, FFEndlessRunnerBase<HugoController>.Instance.FloorPosition) - 0.5f));
				this.m_ShadowMaterial.color = color;
				this.m_TrolleyFloorTransform.position = FFEndlessRunnerBase<HugoController>.Instance.FloorPosition;
				this.m_TrolleyFloorTransform.rotation = Quaternion.identity;
			}
			else
			{
				color.a = 0.7f;
				this.m_ShadowMaterial.color = color;
				this.m_TrolleyFloorTransform.rotation = base.transform.rotation;
				if (this.m_UIState)
				{
					this.m_TrolleyFloorTransform.position = base.transform.position + this.m_UIFloorOffset;
				}
				else
				{
					this.m_TrolleyFloorTransform.position = base.transform.position + this.m_FloorOffset;
				}
			}
		}
		else
		{
			color.a = 0f;
			this.m_ShadowMaterial.color = color;
		}
	}

	public void _ChangeTrolley(string lName)
	{
		// Does nothing without a chassis anchor or when the name is already loaded.
		if (this.m_TrolleyChassisTransform != null && this.m_CurrentTrolleyName != lName)
		{
			this.m_CurrentTrolleyName = lName;
			// The handle was reparented out of the chassis, so it is destroyed separately from it.
			if (this.m_Trolley_HandleGO != null)
			{
				UnityEngine.Object.Destroy(this.m_Trolley_HandleGO);
				this.m_Trolley_HandleGO = null;
			}
			if (this.m_Trolley_ChassisGO != null)
			{
				UnityEngine.Object.Destroy(this.m_Trolley_ChassisGO);
				this.m_Trolley_ChassisGO = null;
			}
			if (this.m_Trolley_TrailGO != null)
			{
				UnityEngine.Object.Destroy(this.m_Trolley_TrailGO);
				this.m_Trolley_TrailGO = null;
			}
			// The prefab comes from "Trolleys/<name>" and its texture from "Trolleys/<name>_col".
			lName = "Trolleys/" + lName;
			GameObject lPrefab = (GameObject)Resources.Load(lName);
			this.m_Trolley_ChassisGO = UnityEngine.Object.Instantiate<GameObject>(lPrefab);
			Generic.ObjectAttach(this.m_Trolley_ChassisGO.transform, this.m_TrolleyChassisTransform);
			Generic.ForceLayer(this.m_Trolley_ChassisGO, this.m_TrolleyChassisTransform.gameObject.layer);
			MeshRenderer[] lRenderers = this.m_Trolley_ChassisGO.GetComponentsInChildren<MeshRenderer>(true);
			Texture2D lTexture = (Texture2D)Resources.Load(lName + "_col");
			for (int i = 0; i < lRenderers.Length; i++)
			{
				// Each renderer, including inactive ones, gets its own material instance with this
				// texture.
				lRenderers[i].material.mainTexture = lTexture;
			}
			Transform lChassis = this.m_Trolley_ChassisGO.transform;
			Transform lChild = null;
			this.m_Wheels = new List<Transform>();
			for (int j = 0; j < lChassis.childCount; j++)
			{
				lChild = lChassis.GetChild(j);
				if (lChild != null)
				{
					// The wheel match is case-sensitive on "wheel" and the handle match ignores
					// case; if several children match handle, the last one wins.
					if (lChild.name.Contains("wheel"))
					{
						this.m_Wheels.Add(lChild);
					}
					else if (lChild.name.ToLower().Contains("handle"))
					{
						this.m_Trolley_HandleGO = lChild.gameObject;
					}
				}
			}
			if (this.m_Trolley_HandleGO != null)
			{
				// Moving the handle under the handle anchor lets the menu swing in UpdateWheels
				// rotate it.
				Generic.ObjectAttach(this.m_Trolley_HandleGO.transform, this.m_TrolleyHandleTransform);
			}
		}
	}

	/// <summary>
	/// Shows the rotor blades and sends them Open, with boosters only when large. Turning off sends
	/// Close but leaves them active until Reset.
	/// </summary>
	public void TrollCopterState(bool lState, bool lLarge)
	{
		if (lState)
		{
			this.m_RotorBlades.gameObject.SetActive(true);
			if (lLarge)
			{
				this.m_Boosters.gameObject.SetActive(true);
			}
			else
			{
				this.m_Boosters.gameObject.SetActive(false);
			}
			this.m_RotorBlades.BroadcastMessage("Open");
		}
		else
		{
			this.m_RotorBlades.BroadcastMessage("Close");
		}
	}

	public void UIState(bool lState)
	{
		this.m_UIState = lState;
		if (!this.m_UIState)
		{
			// Outside menu mode UpdateWheels no longer sets the handle, so it is straightened
			// here.
			this.m_TrolleyHandleTransform.localRotation = Quaternion.identity;
		}
	}

	public void Reset()
	{
		this.m_RotorBlades.gameObject.SetActive(false);
		this.m_Boosters.gameObject.SetActive(false);
	}

	private void CharacterActionCallback(HugoController.eAction lAction)
	{
		// Skipped for the same two carts as the distance sparks, and when there are no sparks.
		// Duck uses indices 2 and 3, the SparksLB and SparksRB systems added in Awake. Each action
		// restarts the distance countdown.
		if (this.m_CurrentTrolleyName != "ufo_cart" && this.m_CurrentTrolleyName != "magiccarpet_cart" && this.m_Sparks != null)
		{
			switch (lAction)
			{
			case HugoController.eAction.Land:
				for (int i = 0; i < this.m_Sparks.Count; i++)
				{
					this.m_Sparks[i].Emit(5);
				}
				this.SparksDistance();
				break;
			case HugoController.eAction.Duck:
				this.m_Sparks[2].Emit(3);
				this.m_Sparks[3].Emit(3);
				this.SparksDistance();
				break;
			case HugoController.eAction.Slam:
				for (int j = 0; j < this.m_Sparks.Count; j++)
				{
					this.m_Sparks[j].Emit(15);
				}
				this.SparksDistance();
				break;
			}
		}
	}

	public void SparksDistance()
	{
		// Integer Random.Range excludes the maximum, so the next distance is 15 to 29.
		this.m_SparksDistance = Random.Range(15, 30);
	}

	public void AttachTrolleyTrail(GameObject lParticleSystem)
	{
		if (lParticleSystem != null)
		{
			this.RemoveTrolleyTrail();
			this.m_Trolley_TrailGO = UnityEngine.Object.Instantiate<GameObject>(lParticleSystem.gameObject);
			// The character's trail emitter is the root's ParticleSystem, or the first one among
			// its children when the root has none.
			FFEndlessRunnerBase<HugoController>.Instance.TrailEmitter = this.m_Trolley_TrailGO.GetComponent<ParticleSystem>();
			if (FFEndlessRunnerBase<HugoController>.Instance.TrailEmitter == null)
			{
				FFEndlessRunnerBase<HugoController>.Instance.TrailEmitter = this.m_Trolley_TrailGO.GetComponentInChildren<ParticleSystem>();
			}
			Generic.ObjectAttach(this.m_Trolley_TrailGO.transform, FFEndlessRunnerBase<HugoController>.Instance.m_CharacterAnchor);
		}
	}

	public void RemoveTrolleyTrail()
	{
		if (this.m_Trolley_TrailGO != null)
		{
			UnityEngine.Object.Destroy(this.m_Trolley_TrailGO);
			this.m_Trolley_TrailGO = null;
			// Also clears the emitter reference set by AttachTrolleyTrail.
			FFEndlessRunnerBase<HugoController>.Instance.TrailEmitter = null;
		}
	}
}
