using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.HugoTrollRace2.GameBulletins;
using EvneDor.HugoTrollRace2.Gifting;

/// <summary>
/// Fetches the game bulletins from the server and hands them on: gifts to giftList, the flash sale
/// to FlashSaleMgr and its popup, outfit offers to the OutfitPromoPopup.
/// </summary>
public class BulletinManager : SingletonMonoBehaviour<BulletinManager>
{
	public List<GiftBulletin> giftList = new List<GiftBulletin>();

	public event Action OnBulletinsLoaded;

	public void RequestBulletins()
	{
		GetBulletins lRequest = new GetBulletins();
		lRequest.fuzznetRequestCompleteCallback = lReq =>
		{
			GetBulletinsResponse lResponse = lReq.fuzznetResponse as GetBulletinsResponse;
			if (lResponse == null)
			{
				MoonBug.LogWarning("[Bulletins]Error getting bulletins: " + (lReq.fuzznetError != null ? lReq.fuzznetError.message : string.Empty));
				return;
			}

			giftList.Clear();
			List<OutfitSaleBulletin> lOutfitSales = new List<OutfitSaleBulletin>();
			FlashSaleMgr.Instance.activeSale = null;
			for (int i = 0; i < lResponse.Bulletins.Length; i++)
			{
				if (lResponse.Bulletins[i] is GiftBulletin)
				{
					giftList.Add((GiftBulletin)lResponse.Bulletins[i]);
				}
				else if (lResponse.Bulletins[i] is OutfitSaleBulletin)
				{
					lOutfitSales.Add((OutfitSaleBulletin)lResponse.Bulletins[i]);
				}
				// A later sale replaces the chosen one only while that one is not running.
				else if (lResponse.Bulletins[i] is SalesBulletin && !FlashSaleMgr.Instance.HasActiveSale())
				{
					FlashSaleMgr.Instance.activeSale = (SalesBulletin)lResponse.Bulletins[i];
				}
			}

			if (FlashSaleMgr.Instance.HasActiveSale())
			{
				MessageScreens.MessageManager.Instance.CreateMessage("FlashSale", FlashSaleMgr.Instance.activeSale);
			}
			UISingletonScreen<OutfitPromoPopup>.Instance.SetBulletins(lOutfitSales);

			if (OnBulletinsLoaded != null)
			{
				OnBulletinsLoaded();
			}
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lRequest);
	}
}
