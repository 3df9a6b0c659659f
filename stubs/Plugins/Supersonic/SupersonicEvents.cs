// Stand-in for the Supersonic SDK's SupersonicEvents: the component whose static events report ad progress.
// No ad is ever shown here, so they are never raised.
using System;
using UnityEngine;

public class SupersonicEvents : MonoBehaviour
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
}
