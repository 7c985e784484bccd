/*
 * Shows one bed slot in a logistics panel. SetCharacter fills the portrait, name and hazard icon
 * for an occupant, or shows a fixed icon for an empty bed or a janitor. It also stores the
 * occupant and wires the button. The click delegate has to be set through
 * SetBedButtonClickedDelegate before SetCharacter, or no listener is attached. Update sends the
 * stored patient to the patient tooltip while the hover delay reports that it should show.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class LogisticsBedPanelController : MonoBehaviour
{
    public delegate void BedButtonClickDelegate();
    public GameObject m_portrait;
    public GameObject m_icon;
    public GameObject m_hazardIcon;
    public GameObject m_name;
    public GameObject m_button;
    /// <summary>
    /// Null until set; SetCharacter attaches a click listener only when this is not null.
    /// </summary>
    BedButtonClickDelegate m_clickDelegate = null;
    private EntityIDPointer<Entity> m_patient;

    public void Start()
    {
        // Added here so Update can ask it every frame whether the tooltip is due.
        m_button.AddComponent<HoverTooltipDelay>();
    }

    public void SetCharacter(Entity character)
    {
        // A janitor is drawn like an empty bed, but it is still stored and still enables the
        // button.
        if(character != null && character.GetComponent<BehaviorJanitor>() == null)
        {
            // Bed holds a character
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
            m_name.GetComponent<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_portrait.SetActive(true);
            m_icon.SetActive(false);
            if(character.GetComponent<BehaviorPatient>() != null)
            {
                m_hazardIcon.SetActive(true);
                // The icon index is 166 plus the integer value of the worst known hazard, so
                // consecutive hazard values select consecutive icons.
                m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(166 + (int)character.GetComponent<BehaviorPatient>().GetWorstKnownHazard());
            }
            else
            {
                // Only the sprite changes here; the hazard icon's active state is left as it was.
                m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_JANITOR + 1);
            }
        }
        else
        {
            m_portrait.GetComponent<RawImage>().texture = null;
            m_hazardIcon.SetActive(false);
            m_portrait.SetActive(false);
            m_icon.SetActive(true);
            // A janitor occupant and an empty bed each get their own fixed icon.
            if (character != null) m_icon.GetComponent<IconController>().SetIcon(144);
            else m_icon.GetComponent<IconController>().SetIcon(150);
        }
        m_patient = character;
        if (m_clickDelegate != null)
        {
            // Clearing old listeners keeps repeated SetCharacter calls from stacking several click
            // handlers.
            m_button.GetComponent<Button>().onClick.RemoveAllListeners();
            m_button.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    // Reads the field at click time, so a delegate set later is used without
                    // rewiring.
                    m_clickDelegate.Invoke();
                }
            );
        }
        // The button exists only for an occupied bed, janitor included.
        m_button.SetActive(character != null);
    }

    public void SetBedButtonClickedDelegate(BedButtonClickDelegate clickeDelegate)
    {
        m_clickDelegate = clickeDelegate;
    }

    public void Update()
    {
        // The tooltip is fed only when the stored entity is a patient.
        if(m_button.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() && m_patient.GetEntity() != null && m_patient.GetEntity().GetComponent<BehaviorPatient>() != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(m_patient.GetEntity());
        }
    }
}
