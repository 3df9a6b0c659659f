/// <summary>
/// A SocialPageBase subclass with no members of its own.
/// </summary>
public class GiftsSocialPage : SocialPageBase
{
}
