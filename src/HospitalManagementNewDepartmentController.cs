/*
 * Fills one card that offers a new department and wires its add button. Init looks up the
 * department's specialisation skills, diagnoses, examinations and treatments in the Database. It
 * sets one icon per slot in the slot lists assigned to the card, so those lists decide how many
 * entries are read. The add button creates the department on the hospital, refreshes the
 * management panel and the department icon buttons, and then raises the add-department global
 * event. The button uses the department stored by Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HospitalManagementNewDepartmentController : MonoBehaviour 
{
	public GameObject m_icon;
	public GameObject m_name;
	public GameObject m_specialization1;
	public GameObject m_specialization2;
	public List<GameObject> m_diagnosis;
	public List<GameObject> m_examinations;
	public List<GameObject> m_treatments;
	public GameObject m_buttonAdd;
	
	GameDBDepartment m_gameDBDepartment;
	
	public void Start()
	{
		m_buttonAdd.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			Solrelix.Hospital.Instance.CreateDepartment(m_gameDBDepartment);
			HospitalManagementPanelController.Instance.UpdateDepartments();
			SelectDepartmentIconPanelController.Instance.CreateButtons();
			
			Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent() 
			{
        		m_eventType = Solrelix.GlobalEventType.GAME_MODE_ADD_DEPARTMENT_CLICKED,
			});
		});
	}
	
	public void Init(GameDBDepartment gameDBDepartment)
	{
		m_gameDBDepartment = gameDBDepartment;
		
		// The card icon is the department's IconID offset by 3.
		m_icon.GetComponent<IconButtonController>().SetIcon(m_gameDBDepartment.IconID + 3);
		m_name.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_gameDBDepartment);
		UIManager.UpdateFont(m_name);
		
		Color color = new Color(1, 1, 1);
		
		GameDBSkill specialization1;
		GameDBSkill specialization2 = null;
		
		// The first slot uses the first doctor specialisation, or the lab qualification when there
		// is none. Either one is re-read as a GameDBSkill by its database ID.
		if(m_gameDBDepartment.FirstDoctorSpecialization != null)
			specialization1 = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.FirstDoctorSpecialization.Entry.DatabaseID.ToString());
		else
			specialization1 = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.LabQualification.Entry.DatabaseID.ToString());
			
		// The second slot uses the surgery specialisation. Failing that, it uses index 1 of
		// SecondDoctorSpecializations when that array has more than one entry; otherwise the slot
		// is hidden.
		if(m_gameDBDepartment.SurgerySpecialization != null)
			specialization2 = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.SurgerySpecialization.Entry.DatabaseID.ToString());
		else if(m_gameDBDepartment.SecondDoctorSpecializations != null && m_gameDBDepartment.SecondDoctorSpecializations.Length > 1)
			specialization2 = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.SecondDoctorSpecializations[1].Entry.DatabaseID.ToString());
		else
			m_specialization2.SetActive(false);
		// A skill that is not found shows the none icon.
		m_specialization1.GetComponent<Image>().sprite = specialization1 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(specialization1.IconIndex);
		m_specialization2.GetComponent<Image>().sprite = specialization2 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(specialization2.IconIndex);
		m_specialization1.GetComponent<Image>().color = color;
		m_specialization2.GetComponent<Image>().color = color;
		
		List<GameDBMedicalCondition> conditions = m_gameDBDepartment.Diagnoses;
		if(conditions.Count != 0)
		{
			int index = 0;
			// Diagnosis slots take conditions by matching position, so there must be at least as
			// many conditions as slots.
			foreach(GameObject diagnosis in m_diagnosis)
			{
				diagnosis.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(Database.Instance.GetEntry<GameDBMedicalCondition>(conditions[index].DatabaseID.ToString()).IconIndex);
				diagnosis.GetComponent<Image>().color = color;
				++index;
			}
		}
		else
		{
			// With no diagnoses, only the first slot stays visible, showing the none icon.
			foreach(GameObject diagnosis in m_diagnosis)
				diagnosis.SetActive(false);
			m_diagnosis[0].SetActive(true);
			
			m_diagnosis[0].GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
		}
		
		if(conditions.Count != 0)
		{
			int index = 0;
			int lastIconIndex = 0;
			foreach(GameObject examination in m_examinations)
			{
				// Icons come from the first condition only, by slot position. A slot whose icon
				// equals the previous slot's keeps its existing sprite and colour, so icons 5, 5,
				// 7 set slots 0 and 2 only. Since lastIconIndex starts at 0, an icon index of 0 in
				// the first slot is skipped too.
				int examinationIconIndex = Database.Instance.GetEntry<GameDBMedicalCondition>(conditions[0].DatabaseID.ToString()).Examinations[index].Entry.IconIndex;
				if(examinationIconIndex != lastIconIndex)
				{
					lastIconIndex = examinationIconIndex;
					examination.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examinationIconIndex);
					examination.GetComponent<Image>().color = color;
				}
				++index;
			}
		}
		else
		{
			int index = 0;
			foreach(GameObject examination in m_examinations)
			{
				// With no diagnoses, examination slots show PatientRoundsExaminations from index 0
				// on.
				int IconIndex = Database.Instance.GetEntry<GameDBExamination>(m_gameDBDepartment.PatientRoundsExaminations[index].Entry.DatabaseID.ToString()).IconIndex;
				examination.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconIndex);
				examination.GetComponent<Image>().color = color;
				++index;
			}
		}
		
		if(conditions.Count != 0)
		{
			int index = 0;
			int lastIconIndex = 0;
			foreach(GameObject treatment in m_treatments)
			{
				// Treatments follow the same first-condition, skip-repeat rule as the
				// examinations.
				int treatmentIconIndex = Database.Instance.GetEntry<GameDBMedicalCondition>(conditions[0].DatabaseID.ToString()).Treatments[index].Entry.IconIndex;
				if(treatmentIconIndex != lastIconIndex)
				{
					lastIconIndex = treatmentIconIndex;
					treatment.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(treatmentIconIndex);
					treatment.GetComponent<Image>().color = color;
				}
				++index;
			}
		}
		else
		{
			// Treatment slots continue the round examinations from index 2, so two treatment slots
			// show entries 2 and 3.
			int index = 2;
			foreach(GameObject treatment in m_treatments)
			{
					int IconIndex = Database.Instance.GetEntry<GameDBExamination>(m_gameDBDepartment.PatientRoundsExaminations[index].Entry.DatabaseID.ToString()).IconIndex;
					treatment.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconIndex);
					treatment.GetComponent<Image>().color = color;
				++index;
			}
		}
	}
}
