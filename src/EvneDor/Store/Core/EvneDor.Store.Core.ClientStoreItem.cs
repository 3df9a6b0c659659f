namespace EvneDor.Store.Core
{
	/// <summary>
	/// The part of a store item that the client keeps; StoreItem serialises these members itself.
	/// </summary>
	public class ClientStoreItem : FuzzNetObject
	{
		public int ItemId;
		public string Name;
	}
}
