/// <summary>
/// Shows a character in a promo popup's window: the promoted character wearing the promoted items,
/// placed as the popup's display data says. ResetCharacter gives the player's own character back.
/// </summary>
public class PopupCharacterHandler
{
	private CharacterManager.WindowDisplayData m_DisplayData;
	private bool m_ChangedCharacter = false;

	/// <summary>
	/// Empty item ids keep what the character wears.
	/// </summary>
	public void SetupCharacterForPopup(CharacterManager.WindowDisplayData lDisplayData, eAvatar lAvatar, string lGear, string lHeadgear, string lSkateboard)
	{
		CharacterManager lManager = SingletonMonoBehaviour<CharacterManager>.Instance;
		m_DisplayData = lDisplayData;

		if (lManager.CharacterEnum != lAvatar)
		{
			lManager.LoadCharacter(lAvatar, null, null);
			m_ChangedCharacter = true;
		}
		ChangeItem(lManager, "Gear", lGear);
		ChangeItem(lManager, "Headgear", lHeadgear);
		ChangeItem(lManager, "Skateboard", lSkateboard);

		lManager.DisplayCharacterWindow(m_DisplayData);
	}

	public void UpdateCharacterPosition()
	{
		SingletonMonoBehaviour<CharacterManager>.Instance.DisplayWindowPosition(m_DisplayData);
	}

	public void ResetCharacter()
	{
		CharacterManager lManager = SingletonMonoBehaviour<CharacterManager>.Instance;
		lManager.StopDisplayWindow();
		if (m_ChangedCharacter)
		{
			lManager.ResetCharacter();
			m_ChangedCharacter = false;
		}
	}

	private static void ChangeItem(CharacterManager lManager, string lCategory, string lName)
	{
		if (!string.IsNullOrEmpty(lName))
			lManager.ChangeItem(lCategory, lName);
	}
}
