/*
 * Creates one button per examination database entry under this object, schedules the clicked
 * examination on m_character's BehaviorPatient, and tints each button by whether that examination
 * can currently run. Start must run first, because it creates m_departmentButtons and sets
 * m_buttonCount. OnButtonAction and UpdateAvailableProcedures re-read the examination array and
 * index it by button position, so they rely on its length and order matching what Start saw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using GLib;
using Solrelix;

public class ScheduleExaminationController : MonoBehaviour
{
    public Entity m_character;
    public GameObject m_panel;
    public GameObject m_buttonPrefab;
    public List<GameObject> m_departmentButtons;
    public GameObject m_buttonClose;

    public int m_buttonCount;

    // Use this for initialization
    public void Start()
    {
        GameDBExamination[] entries = Database.Instance.GetEntries<GameDBExamination>();
        m_buttonCount = entries.Length;

        m_departmentButtons = new List<GameObject>(m_buttonCount);
        for (int i = 0; i < m_buttonCount; ++i)
        {
            GameObject newButton = (GameObject)Object.Instantiate(m_buttonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            newButton.transform.SetParent(this.gameObject.transform, false);

            newButton.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
            newButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
            // Buttons stack downward 20 units apart from y = -50, so button 0 sits at -50 and
            // button 2 at -90.
            newButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -50 - 20 * i);

            newButton.GetComponentInChildren<Text>().text = entries[i].DatabaseID.ToString();


            // A helper is used so each lambda captures its own index parameter. Capturing the
            // shared for-loop variable would give every button the final value of i.
            AddListener(i, newButton);
            m_departmentButtons.Add(newButton);
        }

        m_buttonClose.GetComponent<Button>().onClick.AddListener(() =>
        {
            m_panel.SetActive(false);
        });

        // The panel starts hidden. The close button and a successful schedule both hide it again.
        m_panel.SetActive(false);
    }
    private void AddListener(int index, GameObject button)
    {
        button.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnButtonAction(index);
        });
    }

    public void OnButtonAction(int index)
    {
        // With no character, a click does nothing and the panel stays open.
        if (m_character != null)
        {
            m_character.GetComponent<BehaviorPatient>().ScheduleExamination(Database.Instance.GetEntries<GameDBExamination>()[index]);
            m_panel.SetActive(false);
        }
    }

    public void UpdateAvailableProcedures()
    {
        GameDBExamination[] entries = Database.Instance.GetEntries<GameDBExamination>();
        ProcedureComponent procedureComponent = m_character.GetComponent<ProcedureComponent>();
        for (int i = 0; i < m_buttonCount; ++i)
        {
            // Already finished examinations are greyed out without searching departments.
            if (procedureComponent.m_state.m_procedureQueue.HasFinishedExamination(entries[i]))
            {
                m_departmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DISABLED;
            }
            else
            {
                bool anyAvailable = false;

                foreach (Department dept in Hospital.Instance.m_departments)
                {
                    // Runs a query-only scene for each department, using only free equipment and
                    // ignoring staff. The first department that reports AVAILABLE ends the search.
                    ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(entries[i].Procedure, m_character, dept, null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY, EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
                    if (scene.m_availability == ProcedureSceneAvailability.AVAILABLE)
                    {
                        anyAvailable = true;
                        break;
                    }
                }

                if (anyAvailable)
                {
                    m_departmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DEFAULT;
                }
                else
                {
                    m_departmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DISABLED;
                }
            }
        }
    }
}
