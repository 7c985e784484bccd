/*
 * Shows a skill's icon, localized name and level progress as a percentage gauge in one UI segment.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Solrelix;

public class SkillLevelSegmentController : MonoBehaviour
{
    public GameObject m_icon;
    public GameObject m_nameText;
    public GameObject m_levelProgressGauge;
    public GameObject m_trainingButton;

    public void UpdateData(Skill skill)
    {
        // Maps levels 1 to 5 onto 0 to 100, rounded to nearest and capped at 100. For example,
        // level 3 gives 50, and level 2.5 gives 37.5 + 0.5, truncated to 38.
        int progressPercent = Math.Min(100, (int)(0.5f + (100.0f * (skill.m_level - 1.0f) / (5.0f - 1.0f))));
        // Uses the custom light-background icon when one is set, otherwise the built-in icon at
        // IconIndex + 1.
        Sprite icon = skill.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef != null ? IconManager.Instance.GetIcon(skill.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef.XmlID) : IconManager.Instance.GetIcon((int)skill.m_gameDBSkill.Entry.IconIndex + 1);

        m_icon.GetComponent<Image>().sprite = icon;
        m_nameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(skill.m_gameDBSkill.Entry);
        m_levelProgressGauge.GetComponentInChildren<GaugeController>().SetValues(progressPercent, 100, progressPercent + "%");
    }
}
