/*
 * Loading screen with a progress bar and a background texture that is set to the world image on
 * Awake and unloaded on hide.
 */
using UnityEngine;

public class LoadingScreen : UISingletonScreen<LoadingScreen> {

	[Header("-Setup-")]
	[SerializeField] private ClippedProgressBar progressBar;
	[UILocalisation][SerializeField] private string[] hintIdentifiers;
	
	[Header("-Textures-")]
	[SerializeField] private UITexture m_ScreenTexture;
	[SerializeField] private Texture2D m_WorldScreen;
	[SerializeField] private Texture2D m_ChinaScreen;



	[Header("-Internal-")]
	[Multiline]
	public string bindedHint = string.Empty;

	public override void Awake () {

		base.Awake ();
		m_ScreenTexture.mainTexture = m_WorldScreen;
	}

	public override void Start ()
	{
		base.Start ();

		bindedHint = string.Empty;
	}

	public override void HideMenu ()
	{
		base.HideMenu ();
		Resources.UnloadAsset (m_ScreenTexture.mainTexture);
	}

	/// <summary>
	/// Jumps the bar straight to empty instead of animating down from the previous load's value.
	/// </summary>
	public void ResetLoadingProgress(){

		progressBar.SetValue(0f, 0f);
		progressBar.ForceAnimationEnd();

	}

	public void SetLoadingProgress(float value){

		progressBar.SetValue(value, 0f);
	}

	protected override string m_ScreenName { get { return "Loading"; } }

}
