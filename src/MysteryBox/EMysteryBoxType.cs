namespace MysteryBox
{
	/// <summary>
	/// Box tiers; HTR2GlobalConfig reads one "MysteryBox_&lt;name&gt;" prize list per name, in this order.
	/// </summary>
	public enum EMysteryBoxType
	{
		Tier0,
		Tier1
	}
}
