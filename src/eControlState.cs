/// <summary>
/// What the player's input drives: nothing, the runner, or the boss fight (swipes move the runner,
/// taps go to the boss targets).
/// </summary>
public enum eControlState
{
	Stopped = 0,
	Running = 1,
	Boss = 2,
}
