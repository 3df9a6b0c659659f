/// <summary>
/// A plain UIScreen subclass that adds no members or behaviour.
/// </summary>
public class GiftBoxRewardPage : UIScreen
{
}
