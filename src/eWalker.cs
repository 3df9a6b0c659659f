/// <summary>
/// Walker style, with Random at 0 and so the default, then Walk and Roll.
/// </summary>
public enum eWalker
{
    Random,
    Walk,
    Roll
}
