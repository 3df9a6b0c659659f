/// <summary>
/// Gives the track system the game objects its track objects need (the runner, the pickups).
/// </summary>
public class TrackServiceProvider
{
	public HugoController hugoController { get { return HugoController.Instance; } }
	public PickupManager pickupManager { get { return SingletonMonoBehaviour<PickupManager>.Instance; } }
}
