/// <summary>
/// A screen singleton with no members; all behaviour comes from UISingletonScreen.
/// </summary>
public class GiftBoxPage : UISingletonScreen<GiftBoxPage>
{
}
