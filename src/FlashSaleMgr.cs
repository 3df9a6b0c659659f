using EvneDor;
using EvneDor.HugoTrollRace2.GameBulletins;

/// <summary>
/// Holds the flash sale on offer, a sales bulletin from the server; the main menu shows its tile
/// while the sale runs.
/// </summary>
public class FlashSaleMgr
{
	private static FlashSaleMgr m_Instance;

	public SalesBulletin activeSale;

	public static FlashSaleMgr Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new FlashSaleMgr();
			}
			return m_Instance;
		}
	}

	public bool HasActiveSale()
	{
		return activeSale != null
			&& FuzzNetTime.EpochToDateTime(activeSale.StartTimestamp) <= FuzzNetTime.UtcNow
			&& FuzzNetTime.EpochToDateTime(activeSale.EndTimestamp) > FuzzNetTime.UtcNow;
	}
}
