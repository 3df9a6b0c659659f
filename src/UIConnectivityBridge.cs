/*
 * Turns the colliders of named UI buttons on or off as the network connection comes up or goes
 * down. Update checks each frame until a primary ConnectivityMonitor exists, subscribes once to
 * its up and down events, and then disables itself so it never subscribes again.
 */
using UnityEngine;
using EvneDor;

public class UIConnectivityBridge : SingletonMonoBehaviour<UIConnectivityBridge>
{
	[Tooltip("Names of Managed buttons which should be disabled when offline")]
	public string[] OnlineOnlyButtons = new string[0];

	void Start ()
	{
	}

	void Update()
	{
		if (ConnectivityMonitor.Primary != null)
		{
			ConnectivityMonitor.Primary.OnConnectionUp += OnConnectionUp;
			ConnectivityMonitor.Primary.OnConnectionDown += OnConnectionDown;

			this.enabled = false;
		}
	}

	public void OnConnectionUp(BasicFuzzNetter fuzznet)
	{
		EnableAllButtons(enabled: true);
	}

	public void OnConnectionDown(BasicFuzzNetter fuzznet)
	{
		EnableAllButtons(enabled: false);
	}

	void EnableAllButtons(bool enabled)
	{
		for (int i = 0; i < OnlineOnlyButtons.Length; i ++)
		{
			UIButton button = UI.Instance.GetButton(OnlineOnlyButtons[i]);
			// A name with no matching managed button is logged and skipped, so the other buttons
			// are still updated.
			if (button == null)
			{
				Debug.LogError("[Connectivity] Error while attempting to " + (enabled ? "enable" : "disable") + " button. No such Managed button '" + OnlineOnlyButtons[i] + "'.");
				continue;
			}
			EnableButton(button, enabled);
		}
	}

	/// <summary>
	/// Only the BoxCollider2D is switched. An object that was active in the hierarchy is
	/// deactivated around the change and then reactivated; an inactive one stays inactive.
	/// </summary>
	public static void EnableButton(UIButton button, bool enabled)
	{
		bool wasActive = button.gameObject.activeInHierarchy;

		if (wasActive == true)
			button.gameObject.SetActive(false);

		button.gameObject.GetComponent<BoxCollider2D>().enabled = enabled;

		if (wasActive == true)
			button.gameObject.SetActive(true);
	}
}
