/*
 * Fills one notification entry from a NotificationMessage. It shows the character's portrait and
 * name when the message's character has a live entity, and a microscope icon when there is no
 * character. The title is set from the message's localization ID in both cases, and the background
 * is tinted by that title's notification color level.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using System;

public class NotificationMessagePanelController : MonoBehaviour
{
    public GameObject m_title;
    public GameObject m_characterName;
    public GameObject m_icon;
    public GameObject m_portrait;
    public GameObject m_darkBackground;

    public void UpdateMessage(NotificationMessage message)
    {
        if ( message.m_character != null && message.m_character.GetEntity() != null)
        {
            m_title.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(message.m_textTitleLocID);
            UIManager.UpdateFont(m_title);
            m_characterName.GetComponent<Text>().text = message.m_character.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.ToString();

            m_portrait.SetActive(true);
            m_icon.SetActive(false);

            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(message.m_character.GetEntity()).GetTexture();
        }
        else
        {
            // A character whose entity is gone is nulled on the message itself, so later calls
            // take the icon path. This call leaves the portrait and icon visibility as it was.
            bool invalidEntity = (message.m_character != null);
            if (invalidEntity)
            {
                message.m_character = null;
                Debug.LogWarning("Cleared a released character from log.");
            }
            else
            {
                m_portrait.SetActive(false);
                m_icon.SetActive(true);

                m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon((int)GameIcons.Ids.MICROSCOPE);
            }
            m_characterName.GetComponent<Text>().text = String.Empty;
            m_title.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(message.m_textTitleLocID);
            UIManager.UpdateFont(m_title);
        }

        GameDBNotificationColor color = PlayerProfile.Instance.GetNotificationColorLevel(message.m_textTitleLocID);
        // Each color component is divided by 256 to scale it into Unity's float range; a component
        // of 128 gives 0.5. The three-argument Color constructor leaves alpha at 1.
        m_darkBackground.GetComponent<Image>().color = new Color((float)color.ColorDark.R / 256, (float)color.ColorDark.G / 256, (float)color.ColorDark.B / 256);
    }
}
