/*
 * Debug panel that rebuilds a text report every frame. It lists global script entities with their
 * states, lab procedures, procedures (ordinary ones first, then need and free-time ones, each with
 * any patient name), and counts per insurance company. The highlight button toggles a debug
 * setting and relabels itself, and the clipboard button copies the current report.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solrelix;

public class ProcedurePanelController : MonoBehaviour
{
    public GameObject m_text;

    public GameObject m_panel;
    
    public GameObject m_highlightButton;

    public GameObject m_clipboardButton;

    void Start()
    {
        // The panel starts hidden.
        m_panel.SetActive(false);
        m_highlightButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value = !SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value;
            m_highlightButton.GetComponentInChildren<Text>().text = SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value ? "Highlight [X]" : "Highlight [  ]";
        });

        m_clipboardButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            GUIUtility.systemCopyBuffer = m_text.GetComponent<Text>().text;
        });
    }

    void Update()
    {
        string text = "ACTIVE EVENTS:\n";

        for (int i = 0; i < GlobalScriptManager.GetInstance().m_scriptEntities.Count; i++)
        {
            text += GlobalScriptManager.GetInstance().m_scriptEntities[i].GetType() + " " + GlobalScriptManager.GetInstance().m_scriptEntities[i].m_stateData.m_state + "\n";
        }

        text += "\nACTIVE LAB PROCEDURES:\n";
        for (int i = 0; i < LabProcedureManager.Instance.m_labProcedures.Count; i++)
        {
            // Lab procedures are appended through their string form with no separator, so line
            // breaks come only from that text.
            text += LabProcedureManager.Instance.m_labProcedures[i];
        }

        text += "\nACTIVE PROCEDURES:\n";
                
        // Two passes: pass 0 lists entities whose type name contains neither Need nor FreeTime,
        // and pass 1 lists the rest, so a type whose name contains Need appears in the second
        // block.
        for(int drawNeedsAndFreetime = 0; drawNeedsAndFreetime < 2; drawNeedsAndFreetime++)
        {
            for (int i = 0; i < ProcedureManager.GetInstance().m_scriptEntities.Count; i++)
            {
                string t = ProcedureManager.GetInstance().m_scriptEntities[i].GetType().ToString();
                if((t.Contains("Need") || t.Contains("FreeTime")) == (drawNeedsAndFreetime == 1))
                {
                    // The patient suffix is added only when the procedure scene has a patient.
                    string patient = string.Empty;
                    if (ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_procedureScene.m_patient != null)
                    {
                        patient = "        PATIENT: " + ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_procedureScene.m_patient.GetEntity().Name;
                    }
                    text += ProcedureManager.GetInstance().m_scriptEntities[i].GetType() + " " + ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_state + patient + "\n";
                }
            }
        }

        text += "\nINSURANCE:\n";

        for (int i = 0; i < InsuranceManager.Instance.m_state.m_insuranceCompanies.Count; i++)
        {
            InsuranceCompany company = InsuranceManager.Instance.m_state.m_insuranceCompanies[i];

            text += StringTable.GetInstance().GetLocalizedText(company.m_gameDBInsuranceCompany.Entry.NameLocID);
            // "To spawn" is generated outpatients plus generated immobile patients; "Active" is
            // the company's current patient count.
            text += "  To spawn: " + company.DEBUG_CountGeneratedOutpatients() + " + " + company.DEBUG_CountGeneratedImmobile() + "   Active: " + company.DEBUG_CountPatients() + "\n";
        }

        m_text.GetComponent<Text>().text = text;
    }
}
