/*
 * Shows up to six character portrait buttons in one row and routes their clicks to a department or
 * room panel controller. Init must run first; it creates the six buttons once and wires each to
 * its own slot index. UpdatePortraits then reuses those buttons to show the given characters' last
 * names and portraits, hiding any unused slots. FreePortraits hides every button without
 * destroying it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterListPanelController
{
    private GameObject[] m_portraitButtons;
    private DepartmentPanelController m_departmentPanelController;
    private RoomPanelController m_roomPanelController;
    private Boolean m_employees;

    private Int32 SLOTS = 6;


    public void Init(GameObject portraitBackground, GameObject portraitButtonPrefab, DepartmentPanelController departmentPanelController, RoomPanelController roomPanelController, Int32 startingPortraitSlot, Boolean employees)
    {
        // One button per slot is created here and reused by every later update, so UpdatePortraits
        // and FreePortraits assume Init has already run.
        m_portraitButtons = new GameObject[SLOTS];
        m_departmentPanelController = departmentPanelController;
        m_roomPanelController = roomPanelController;
        m_employees = employees;

        for (Int32 i = 0; i < SLOTS; i++)
        {
            GameObject portrait = GameObject.Instantiate(portraitButtonPrefab);

            portrait.transform.SetParent(portraitBackground.transform, false);
            // Slots are laid out 70 units apart starting at x=40, so slot 0 sits at 40 and slot 5
            // at 390.
            portrait.GetComponent<RectTransform>().anchoredPosition = new Vector3(40 + i * 70, 0, 0);
            // The loop variable is copied so that each click lambda captures its own slot number
            // rather than the shared counter.
            Int32 index = i;

            // If both controllers are given, a click notifies both; if neither is given, the
            // buttons do nothing.
            if (m_departmentPanelController != null)
            {
                portrait.GetComponent<Button>().onClick.AddListener(() => { m_departmentPanelController.SwitchCharacter(index, m_employees); });
            }

            if (m_roomPanelController != null)
            {
                portrait.GetComponent<Button>().onClick.AddListener(() => { m_roomPanelController.SwitchCharacter(index); });
            }

            m_portraitButtons[i] = portrait;
        }
    }

    public void UpdatePortraits(List<GLib.EntityIDPointer<GLib.Entity>> characters)
    {
        // With 4 characters, slots 0–3 are filled and shown here and slots 4–5 are hidden by the
        // next loop.
        for (Int32 i = 0; i < Math.Min(characters.Count, SLOTS); i++)
        {
            m_portraitButtons[i].SetActive(true);

            m_portraitButtons[i].GetComponentInChildren<Text>().text = characters[i].GetEntity().GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;

			m_portraitButtons[i].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(characters[i].GetEntity()).GetTexture();
        }

        for (Int32 i = characters.Count; i < SLOTS; i++)
        {
            m_portraitButtons[i].SetActive(false);
        }
    }

    public void FreePortraits()
    {
        for (Int32 i = 0; i < SLOTS; i++)
        {
            m_portraitButtons[i].SetActive(false);
        }
    }
}
