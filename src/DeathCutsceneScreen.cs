/*
 * Plays the hero's death cutscene while this screen is open. Update hides the screen once the
 * cutscene stops playing, and hiding puts the hero back at the origin.
 */
using UnityEngine;

public class DeathCutsceneScreen : UISingletonScreen<DeathCutsceneScreen>
{
    protected override string m_ScreenName
    {
        get
        {
            return "DeathCutscene";
        }
    }


    #region Init methods

    public override void ShowMenu()
    {
        base.ShowMenu();
        // Stops any cutscene that is already playing before the death cutscene starts.
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.DeathCutscene();
        
    }

    public override void HideMenu()
    {
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);
        base.HideMenu();
    }

    #endregion

    private void Update()
    {
        // Once the cutscene ends, the screen closes itself. No button press is needed.
        if (IsScreenActive && !CutsceneManager.Instance.IsPlaying)
        {
            HideMenu();
        }
    }
}
