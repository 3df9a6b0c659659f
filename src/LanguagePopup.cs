/*
 * Each time the popup opens, it rebuilds a table row for every language code, labelled through the
 * localisation key Language_ followed by the code. Clicking a row hides the popup, shows a notice,
 * and stores the code in PlayerPrefs under GameLanguage.
 */
using UnityEngine;

public class LanguagePopup : UISingletonScreen<LanguagePopup> 
{
	public UITable m_table;
	public GameObject m_languageRowPrefab;
	readonly string[] _allLanguages = new string[] { "en", "us", "fr", "it", "de", "es", "no", "sv", "fi", "da", "pt", "pt_br", "ru", "tr", "th", "pl", "vi" };
	
	protected override string m_ScreenName { get { return "Language"; } }
	
	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		
		CreateLanguageList();
	}
	
	void CreateLanguageList()
	{
		Generic.DestroyChildren(m_table.transform);
		
		int i = _allLanguages.Length;
		// Walks the codes from last to first, so rows are attached in reverse array order.
		while (--i >= 0)
		{
			GameObject rowPrefab = Instantiate(m_languageRowPrefab) as GameObject;
			
			UILabel label = rowPrefab.transform.GetComponentInChildren<UILabel> ();
			label.text = LocalisationManager.Instance.GetLocalisation(string.Format( "Language_{0}", _allLanguages[i]));
			
			UIButton button = rowPrefab.transform.GetComponentInChildren<UIButton>();
			// Bound by method name, with the code as its one parameter, so the button can reach
			// the private SwitchLanguage.
			EventDelegate ev = new EventDelegate(this, "SwitchLanguage");
			ev.parameters[0] = new EventDelegate.Parameter(_allLanguages[i]);
			button.onClick.Add(ev);
			
			Generic.ObjectAttach(rowPrefab.transform, m_table.transform);
		}
		
		m_table.Reposition();
		m_table.GetComponent<FFGrid>().ResetPosition();
	}
	
	void SwitchLanguage(string lang)
	{
		HideMenu();
		Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Language.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Language_Reset.ToString()), null, null);
		PlayerPrefs.SetString("GameLanguage", lang);
	}
}
