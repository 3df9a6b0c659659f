/// <summary>
/// None is -1, so the zero default is Hugo, not None.
/// </summary>
public enum eAvatar
{
    None = -1,
    Hugo = 0,
    Hugolina = 1,
    Racneel = 2
}
