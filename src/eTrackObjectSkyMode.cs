/// <summary>
/// Six placement modes, running from Floor at 0 to SkyOnly at 5.
/// </summary>
public enum eTrackObjectSkyMode
{
    Floor,
    SkyComplete,
    SkyPartial,
    Both,
    SkyJump,
    SkyOnly
}
