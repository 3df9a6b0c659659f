/*
 * A store entry that can carry a temporary discount on its coin and gem costs. The first discount
 * saves the original Costs in a hidden field and replaces Costs. Every later discount is computed
 * from that saved original, so discounts don't compound, and RemoveDiscount restores it.
 * Serialisation writes the current Costs, so a discounted item is written with its discounted
 * prices.
 */
using System.Collections.Generic;
using EvneDor.HugoTrollRace2.StoreItems;
using UnityEngine;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Store.Core
{
	public class StoreItem : ClientStoreItem
    {
        public bool ItemEnabled;
        public bool Consumable;
        public StoreCostPackage[] Costs;
        public StoreRewardPackage[] Rewards;
        public string MetaTag;
        public float coinDiscount { get; private set; }
        public float gemDiscount { get; private set; }
        public bool IsDiscounted { get; private set; }

        /// <summary>
        /// Holds the undiscounted costs, and is valid only while IsDiscounted is true.
        /// </summary>
        StoreCostPackage[] CostsAlt;

        /// <summary>
        /// Discounts are fractions. For example, 0.25 on 200 coins gives RoundToInt(150) = 150, and
        /// 0.5 on 5 gems gives RoundToInt(2.5) = 2 because halves round to the even number. A
        /// fraction of 0.99 or more removes that cost from the list entirely.
        /// </summary>
        public void SetDiscountedCosts(float pCoinDiscount, float pGemDiscount)
        {
            StoreCostPackage[] pUndiscountedCosts = GetUndiscountedCosts();
            List<StoreCostPackage> pDiscountedCosts = new List<StoreCostPackage>(pUndiscountedCosts.Length);

            bool pCoinsDiscounted = false;
            bool pGemsDiscounted = false;

            for (int i = 0; i < pUndiscountedCosts.Length; i++)
            {
                StoreCostPackage newCost = null;

                CoinPackage coinPackage = pUndiscountedCosts[i] as CoinPackage;
                GemPackage gemPackage = pUndiscountedCosts[i] as GemPackage;

                if (coinPackage != null)
                {
                    if (pCoinDiscount < 0.99f)
                    {
                        newCost = new CoinPackage()
                        {
                            Coins = Mathf.RoundToInt(coinPackage.Coins * (1 - pCoinDiscount))
                        };
                    }
                    else
                    {
                        newCost = null;
                    }
                    // Set whenever a coin cost exists, even if it was removed, so coinDiscount
                    // records the fraction; an item with no coin cost keeps a coinDiscount of 0.
                    pCoinsDiscounted = true;
                }
                else if (gemPackage != null)
                {
                    if (pGemDiscount < 0.99f)
                    {
                        newCost = new GemPackage()
                        {
                            Gems = Mathf.RoundToInt(gemPackage.Gems * (1 - pGemDiscount))
                        };
                    }
                    else
                    {
                        newCost = null;
                    }

                    pGemsDiscounted = true;
                }
                else
                {
                    // Costs of other kinds keep the same instance, unchanged.
                    newCost = pUndiscountedCosts[i];
                }

                if (newCost != null)
                {
                    pDiscountedCosts.Add(newCost);
                }                
            }

            // Always marks the item as discounted, even if no cost changed.
            SetDiscountedCosts(pDiscountedCosts.ToArray());

            if (pCoinsDiscounted)
            {
                coinDiscount = pCoinDiscount;
            }
            else
            {
                coinDiscount = 0;
            }

            if (pGemsDiscounted)
            {
                gemDiscount = pGemDiscount;
            }
            else
            {
                gemDiscount = 0;
            }
        }

        void SetDiscountedCosts(StoreCostPackage[] pDiscount)
        {
            // Saving only when not yet discounted keeps the true original across repeated
            // discounts; saving every time would store the previous discounted prices instead.
            if (!IsDiscounted)
            {
                CostsAlt = Costs;
            }

            IsDiscounted = true;
            Costs = pDiscount;
        }

        public void RemoveDiscount()
        {
            // Logs an error and leaves the item unchanged.
            if (!IsDiscounted)
            {
                Debug.LogError("Discount already removed from StoreItem: " + Name);
                return;
            }

            Costs = CostsAlt;

            gemDiscount = 0;
            coinDiscount = 0;
            IsDiscounted = false;
        }

        public StoreCostPackage[] GetUndiscountedCosts()
        {
            if (IsDiscounted)
            {
                return CostsAlt;
            }

            return Costs;
        }

        protected override void SerialiseMembers (JSONObject json)
		{
            // ItemId and Name are written here as well, next to this class's own fields.
            base.SerialiseMembers(json);

			json ["$classname"] = "EvneDor.Store.Core.StoreItem";

            json["ItemEnabled"] = ItemEnabled;
            json["Consumable"] = Consumable;
            json["Costs"] = Costs;
            json["Rewards"] = Rewards;
            json["MetaTag"] = MetaTag;
            json["ItemId"] = ItemId;
            json["Name"] = Name;
		}

		public override void Deserialise (JSONObject json)
		{
            ItemEnabled = (bool)SafeDeserialisation.GetValueOrDefault<bool>(json, "ItemEnabled");
            Consumable = (bool)SafeDeserialisation.GetValueOrDefault<bool>(json, "Consumable");
            // Converted element by element, so nested objects with a $classname become package
            // instances.
            Costs = EvneDorTools.ConvertArray<StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Costs")));
            Rewards = EvneDorTools.ConvertArray<StoreRewardPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Rewards")));
            MetaTag = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "MetaTag");
            // Read as a long and narrowed to int.
            ItemId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ItemId");
            Name = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "Name");

            // Neither the saved original costs nor IsDiscounted is touched here, so deserialising
            // a discounted item replaces Costs while the earlier saved costs stay in place.
            base.Deserialise(json);
        }
	}
}
