/*
 * Each frame chooses what the start-line signpost shows, using the letter pickup manager's state.
 * A completed day shows the boss-unlocked text, an active word shows the daily word with its
 * progress and a title, and anything else shows the boss-locked text. At the end, either the boss
 * text is active or the word display and title are, never both.
 */
using UnityEngine;

public class StartLineModelController : MonoBehaviour
{
    [SerializeField] private DailyWord3DDisplay dailyWordDisplay;
    [SerializeField] private TextMesh wordTitle;
    [SerializeField] private TextMesh bossText;

    public void Update()
    {
        bool dailyWordVisible = false;

        if (LetterPickupManager.Instance.TodayComplete)
        {
            bossText.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_BossUnlocked);
            dailyWordVisible = false;
        }
        else if (LetterPickupManager.Instance.WordActive)
        {
            string lWord = LetterPickupManager.Instance.CurrentWord;
            dailyWordDisplay.gameObject.SetActive(true);
            // Calling the setters every frame is cheap, because the display only rebuilds when the
            // word or progress changes.
            dailyWordDisplay.SetWord(lWord);
            dailyWordDisplay.SetWordProgress(LetterPickupManager.Instance.Progress);
            wordTitle.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_DailyWord);
            dailyWordVisible = true;
        }
        else
        {
            bossText.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Signpost_BossLocked);
            dailyWordVisible = false;
        }

        // The visibility flag decides which of the two sets of objects stays active, overriding
        // the SetActive(true) call above.
        bossText.gameObject.SetActive(!dailyWordVisible);
        dailyWordDisplay.gameObject.SetActive(dailyWordVisible);
        wordTitle.gameObject.SetActive(dailyWordVisible);
    }
}
