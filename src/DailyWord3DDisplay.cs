/*
 * Shows a word as a centred row of 3D TextMesh letters, one child object per letter. Every letter
 * gets a background copy, and the first m_WordProgress letters also get a foreground copy in
 * m_FGColor that sits m_FGOffset along negative local z and hides the background letter under it.
 * SetWord and SetWordProgress only raise a rebuild flag when a value changes, and Update does at
 * most one Rebuild per frame. Because the class also runs in the editor, objects are removed with
 * DestroyImmediate when the game is not playing.
 */
using UnityEngine;

[ExecuteInEditMode] // Allow in the editor
public class DailyWord3DDisplay : MonoBehaviour
{
    // Public data
    [SerializeField] private string m_Word;
    /// <summary>
    /// Number of leading letters drawn in the foreground colour; Rebuild clamps it to the range 0
    /// to the word length.
    /// </summary>
    [SerializeField] private int m_WordProgress;
    [SerializeField] private Font m_Font;
    [SerializeField] private Material m_Material;
    [SerializeField] private float m_CharacterSize;
    [SerializeField] private int m_FontSize;
    [SerializeField] private TextAlignment m_Alignment;
    [SerializeField] private TextAnchor m_Anchor;

    [SerializeField] private Color m_FGColor = Color.black;
    [SerializeField] private Color m_BGColor = Color.white;
	/// <summary>
	/// Distance the foreground letters sit along negative local z, so they draw over the background
	/// row.
	/// </summary>
	[SerializeField] private float m_FGOffset = 0.1f;

    // Private data
    private TextMesh[] m_BackgroundLetters;
    private TextMesh[] m_ForegroundLetters;
    /// <summary>
    /// Set by the setters on a change and cleared by Update right after the rebuild.
    /// </summary>
    private bool m_Rebuild;

    // Interface
    public void SetWord(string lWord)
    {
        // Only a changed value flags a rebuild, so calling this every frame with the same word
        // costs nothing.
        if (m_Word != lWord)
        {
            m_Rebuild = true;
        }
        m_Word = lWord;
    }
    public void SetWordProgress(int lProgress)
    {
        if (m_WordProgress != lProgress)
        {
            m_Rebuild = true;
        }
        m_WordProgress = lProgress;
    }

    private void Update()
    {
        if (m_Rebuild)
        {
            Rebuild();
            m_Rebuild = false;
        }
    }

    /// <summary>
    /// Each slot is set to null even if its object is already gone, so the array never keeps
    /// references to destroyed letters.
    /// </summary>
    private void DestroyText(TextMesh[] lLetters)
    {
        if (lLetters != null)
        {
            for (int i = 0; i < lLetters.Length; i++)
            {
                if (lLetters[i] != null)
                {
                    // Destroy is deferred to the end of the frame and may only be used in play
                    // mode, so edit mode needs DestroyImmediate.
                    if (Application.isPlaying)
                    {
				        Destroy(lLetters[i].gameObject);
                    }
                    else
                    {
                        DestroyImmediate(lLetters[i].gameObject);
                    }
                }
                lLetters[i] = null;
            }
        }
    }

    /// <summary>
    /// Sums the unrotated widths from LocalBounds; for letter widths 0.5, 0.3 and 0.5 it returns
    /// 1.3.
    /// </summary>
    private float TextLength(TextMesh[] lLetters)
    {
        float length = 0;
        for (int i = 0; i < lLetters.Length; i++)
        {
            Bounds localBounds = LocalBounds(lLetters[i]);
            length += localBounds.size.x;
        }
        return length;
    }

    /// <summary>
    /// Renderer bounds are world-space and axis-aligned, so the letter is briefly unparented and
    /// moved to the origin with no rotation to measure its own width, then its parent, position and
    /// rotation are put back.
    /// </summary>
    public Bounds LocalBounds(TextMesh pTarget)
    {
        var pTargetParent = pTarget.transform.parent;
        var pTargetPosition = pTarget.transform.position;
        var pTargetRotation = pTarget.transform.rotation;
        pTarget.transform.parent = null;
        pTarget.transform.position = Vector3.zero;
        pTarget.transform.rotation = Quaternion.identity;
        MeshRenderer pMR = pTarget.GetComponent<MeshRenderer>();
        Bounds localBounds = pMR.bounds;
        pTarget.transform.parent = pTargetParent;
        pTarget.transform.position = pTargetPosition;
        pTarget.transform.rotation = pTargetRotation;
        return localBounds;
    }

    /// <summary>
    /// Besides the tracked letters, every remaining child of this transform is destroyed too,
    /// whoever created it.
    /// </summary>
    public void Clear()
    {
        DestroyText(m_BackgroundLetters);
		m_BackgroundLetters = null;
        DestroyText(m_ForegroundLetters);
		m_ForegroundLetters = null;

		int childCount = transform.childCount;
		// Walks from the last child down, so indices stay valid while DestroyImmediate removes
		// children at once.
		while (--childCount >= 0)
		{
			var child = transform.GetChild(childCount).gameObject;
			if (Application.isPlaying)
			{
				Destroy(child);
			}
			else
			{
				DestroyImmediate(child);
			}
		}
    }

    /// <summary>
    /// Creates a child named from the prefix and the letter, such as "BG: A", in the background
    /// colour; Rebuild recolours foreground letters afterwards.
    /// </summary>
    private TextMesh CreateTextMesh(string lName, char lLetter)
    {
        MeshRenderer lMR;
        TextMesh text = new GameObject(lName + ": " + lLetter).AddComponent<TextMesh>();
		text.transform.parent = transform;
        lMR = text.GetComponent<MeshRenderer>();
        lMR.material = m_Material;
        text.text = string.Empty + lLetter;
        text.color = m_BGColor;
        text.anchor = m_Anchor;
        text.alignment = m_Alignment;
        text.characterSize = m_CharacterSize;
        text.fontSize = m_FontSize;
        text.font = m_Font;
        return text;
    }

	/// <summary>
	/// Adds the method to the component's context menu so the text can be rebuilt by hand in the
	/// inspector.
	/// </summary>
	[ContextMenu("Rebuild Text")]
    public void Rebuild()
    {
        Clear();

        // m_Word must be non-null here, since its Length is read; progress outside the word, such
        // as 9 for a 5-letter word, becomes 5.
        m_WordProgress = Mathf.Clamp(m_WordProgress, 0, m_Word.Length);

        m_BackgroundLetters = new TextMesh[m_Word.Length];
        // For "HELLO" with progress 2 there are five background letters and two foreground
        // letters.
        m_ForegroundLetters = new TextMesh[m_WordProgress];

        for (int i = 0; i < m_Word.Length; i++)
        {
            TextMesh text = CreateTextMesh("BG", m_Word[i]);
            m_BackgroundLetters[i] = text;
        }

        for (int i = 0; i < m_WordProgress; i++)
        {
            TextMesh text = CreateTextMesh("FG", m_Word[i]);
            text.color = m_FGColor;
            m_ForegroundLetters[i] = text;
        }

        float totalLength = TextLength(m_BackgroundLetters);
        // Starts half the total width left of the origin, so the row is centred; a total of 2.0
        // puts the first letter at -1.0, and each later letter follows at the previous position
        // plus that letter's width.
        float recurX = -totalLength / 2f;

        for (int i = 0; i < m_BackgroundLetters.Length; i++)
        {
            m_BackgroundLetters[i].transform.localPosition = new Vector3(recurX, 0, 0);
            m_BackgroundLetters[i].transform.localRotation = Quaternion.identity;
            recurX += LocalBounds(m_BackgroundLetters[i]).size.x;

            // Background letters covered by a foreground letter are deactivated; with progress 2,
            // indices 0 and 1 are hidden.
            m_BackgroundLetters[i].gameObject.SetActive(i >= m_WordProgress);
        }

        // Restarts at the same x, so each foreground letter lands over the background letter with
        // the same index.
        recurX = -totalLength / 2f;
        
        for (int i = 0; i < m_ForegroundLetters.Length; i++)
        {
            m_ForegroundLetters[i].transform.localPosition = new Vector3(recurX, 0, -m_FGOffset);
            m_ForegroundLetters[i].transform.localRotation = Quaternion.identity;
            recurX += LocalBounds(m_ForegroundLetters[i]).size.x;
        }
    }
}
