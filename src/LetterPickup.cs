/*
 * A pickup that shows one of 26 letter models held as children of letterModelRoot. Awake files
 * each child under the last character of its name. OnEnable shows the manager's current letter
 * when a word is active. The load hooks show every letter during loading and afterwards only the
 * current one.
 */
using UnityEngine;

public class LetterPickup : PickupBase, ILoadPresentMessages
{
    public Transform letterModelRoot;

    private GameObject[] letters; // Store the letters in alphabetical order.
    private int currentLetterId = -1;

    public override void Awake()
    {
        base.Awake();

        // Slot 0 holds 'A' and slot 25 holds 'Z'.
        letters = new GameObject[26];

		for( int i=0; i<letterModelRoot.childCount; ++i )
		{
			GameObject model = letterModelRoot.GetChild(i).gameObject;

			// Example: a child named "Letter_c" gives 'C' and index 2. A later child ending in the
			// same letter overwrites that slot.
			char lastNameChar = char.ToUpper( model.name[ model.name.Length-1 ] );
			int order = CharToLetterIndex( lastNameChar );
			letters[order] = model;

			letters[order].SetActive(false);
		}
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive)
        {
            SetLetter(SingletonMonoBehaviour<LetterPickupManager>.Instance.GetCurrentLetter());
        }
        else
        {
            DisableAllCharacters();
        }
    }

    public override void RunValidation()
    {
        base.RunValidation();

        if (letterModelRoot == null)
        {
            throw new ValidationException("LetterModelRoot is not set!", gameObject);
        }

        // The array checks run only in play mode, after Awake has filled the array; (char)(i + 65)
        // names the letter of the empty slot.
        if (Application.isPlaying && letters != null)
        {
            if (letters.Length != 26)
            {
                throw new ValidationException("Expected 26 letters", gameObject);
            }

            for (int i = 0; i < letters.Length; ++i)
            {
                if (letters[i] == null)
                {
                    throw new ValidationException("Missing Letter: '" + (char)(i + 65) + "'", gameObject);
                }
            }
        }
    }

    // Disables all characters and clears the current letter.
    public void DisableAllCharacters()
    {
        // -1 means no letter is shown; SetLetter and OnDidPresentForLoad both depend on this.
        currentLetterId = -1;
        for (int i = 0; i < letters.Length; ++i)
        {
            letters[i].SetActive(false);
        }
    }

    public int CharToLetterIndex( char pChar )
    {
        // The offset from 'A' ignores case: 'a' and 'A' both give 0.
        int order = (char.ToUpper(pChar) - 'A');
        return order;
    }

    // Sets the letter model for the given character (case insensitive).
    public void SetLetter(char pChar)
    {
        int letterIndex = CharToLetterIndex( pChar );

        //Just in case we end setting something twice
        if (currentLetterId != -1)
        {
            letters[currentLetterId].SetActive(false);
        }

        letters[letterIndex].SetActive(true);
        currentLetterId = letterIndex;
    }

    public void OnWillPresentForLoad()
    {
        // Activate all letters for loading.
        for (int i = 0; i < letters.Length; ++i)
        {
            letters[i].SetActive(true);
        }
    }

    public void OnDidPresentForLoad()
    {
        // Disable all letters but the current one after loading.
        for (int i = 0; i < letters.Length; ++i)
        {
            // When currentLetterId is -1, every letter ends up hidden.
            letters[i].SetActive(i == currentLetterId);
        }
    }
}
