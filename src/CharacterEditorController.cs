using Solrelix;
using UnityEngine;

/// <summary>
/// Character editor panel of the hiring screen (doctor mode). Instance is set once the panel has
/// been active, so callers test it for null before it has.
/// </summary>
public class CharacterEditorController : MonoBehaviour
{
    private static CharacterEditorController sm_instance;
    public static CharacterEditorController Instance
    {
        get { return sm_instance; }
    }

    /// <summary>
    /// The kind of employee the editor makes, kept in step with the hiring panel's selection.
    /// </summary>
    public SolrelixTypes m_characterType;

    void Awake()
    {
        sm_instance = this;
    }

    void OnDestroy()
    {
        if (sm_instance == this)
        {
            sm_instance = null;
        }
    }

    /// <summary>
    /// Follows the hiring panel's character type. The hiring panel passes opened = true from its
    /// editor button, right after showing the panel; the type is taken the same way either way.
    /// </summary>
    public void SetCharacterType(SolrelixTypes characterType, bool opened = false)
    {
        m_characterType = characterType;
    }
}
