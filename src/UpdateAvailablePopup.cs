/// <summary>
/// Popup offering a newer version of the app; its buttons call MainMenuScreen.DownloadUpdate and
/// MainMenuScreen.HideUpdateAvailable.
/// </summary>
public class UpdateAvailablePopup : UISingletonScreen<UpdateAvailablePopup>
{
	protected override string m_ScreenName
	{
		get { return "UpdateAvailable"; }
	}
}
