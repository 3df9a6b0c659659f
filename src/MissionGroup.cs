/// <summary>
/// The missions a mission slot shows: its active mission.
/// </summary>
public class MissionGroup
{
	public Mission[] Missions;
}
