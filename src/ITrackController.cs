/// <summary>
/// A controller that streams track through a builder (the endless track or the boss track).
/// </summary>
public interface ITrackController
{
	TrackBuilder builder { get; }
	void ResetLaneItems();
}
