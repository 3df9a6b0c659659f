namespace MysteryBox
{
	public enum EMysteryBoxStyle
	{
		Default,
		Boss
	}
}
