/// <summary>
/// Two states, with Hide at 0 and so the default, and Show at 1.
/// </summary>
public enum eTrackObjectBehaviour
{
    Hide,
    Show
}
