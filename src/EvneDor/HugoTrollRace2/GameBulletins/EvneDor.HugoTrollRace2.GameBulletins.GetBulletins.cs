namespace EvneDor.HugoTrollRace2.GameBulletins
{
	/// <summary>
	/// Asks for the bulletins addressed to the player: sales, outfit offers and gifts.
	/// </summary>
	public class GetBulletins : FuzzNetRequest
	{
	}
}
