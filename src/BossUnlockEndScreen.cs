/*
 * Shows the end-of-run screen for an unlocked boss, at most once per unlock. NeedToShow decides
 * whether the screen appears and records the unlock. ShowMenu stops any running cutscene. The
 * next-frame step sets up the cutscene camera, poses Scylla, plays the unlocked animation and
 * fills in the word display. HideMenu puts Scylla back at the origin and stops the cutscene again.
 */
using UnityEngine;

public class BossUnlockEndScreen : EndFlowPage<BossUnlockEndScreen>
{
    //Exposed
    [SerializeField]
    DailyWordDisplay m_WordDisplay;

    [SerializeField]
    Vector3 m_ScyllaPosition;
    [SerializeField]
    Vector3 m_ScyllaRotation;

    protected override string m_ScreenName { get { return "BossUnlockEndFlowInner"; } }

    public override void ShowMenu()
    {
        CutsceneManager.Instance.StopCutscene();
        base.ShowMenu();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // A higher camera depth makes Unity render this camera after lower-depth cameras, so the
        // boss view draws on top of them.
        CutsceneManager.Instance.CutsceneCamera.depth = 15f;
        CutsceneManager.Instance.CutsceneCamera.fieldOfView = 35f;
        CutsceneManager.Instance.CutsceneCameraGameObject = true;

        // The pose comes from serialized fields, and HideMenu zeroes it again.
        Scylla.Instance.m_Scylla.position = m_ScyllaPosition;
        Scylla.Instance.m_Scylla.rotation = Quaternion.Euler(m_ScyllaRotation);

        //Play the unlocked animation.
        Scylla.Instance.m_ScyllaAnimationManager.PlayAnimation("Cutscene_Boss_Unlocked", false);

        if (m_WordDisplay != null)
        {
            // Passing the word's full length shows every letter of today's word.
            m_WordDisplay.SetWord(LetterPickupManager.Instance.CurrentWord, LetterPickupManager.Instance.CurrentWord.Length, 0.5f, null);
        }
    }
    public override void HideMenu()
    {
        //Reset scylla.
        Scylla.Instance.m_Scylla.position = Vector3.zero;
        Scylla.Instance.m_Scylla.rotation = Quaternion.identity;

        CutsceneManager.Instance.StopCutscene();
        base.HideMenu();
    }

    public override bool NeedToShow()
    {
        bool lUnlocked = false;
        // Reading the flag and setting it to true in the same call means the first call that finds
        // today complete returns true, and every later call returns false.
        User.Instance.GetSetting("BossUnlocked", out lUnlocked);
        if (LetterPickupManager.Instance.TodayComplete && lUnlocked == false)
        {
            User.Instance.SetSetting("BossUnlocked", true);
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void Next()
    {
        base.Next();
    }
}
