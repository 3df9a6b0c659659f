/// <summary>
/// Popup telling the player about new content; its close button calls MainMenuScreen.HideNewContentPopup.
/// </summary>
public class NewContent : UISingletonScreen<NewContent>
{
	protected override string m_ScreenName
	{
		get { return "NewContent"; }
	}
}
