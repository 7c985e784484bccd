/*
 * Lets the player pick a dress-code color for one staff category of the active department. Start
 * binds each color of the dress-code color set to one button. A click stores the color, converted
 * to HSV, in the department's dress codes and writes it into the default clothes of the matching
 * employees. It then swaps their current outfit where their state allows and refreshes the swatch.
 * Update re-reads the stored color every frame, so the swatch follows whichever department is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

public class DressCodeCategoryPanelController : MonoBehaviour {

	/// <summary>
	/// Chooses which employees and which dress-code entry this panel edits; set per instance.
	/// </summary>
	public DressCodeCategories m_dressCodeCategory = DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC;
	
	public EntityIDPointer<Department> m_department;	

	private bool m_initialized;
	
	public List<GameObject> m_colorButtons;
	public GameObject m_text;
	public GameObject m_image;

	public void Start () 
	{
		if(!m_initialized)
		{
			m_initialized = true;
		}		
		
		// Counts colors as they are bound, so the n-th color of the set goes to m_colorButtons[n],
		// e.g. the third color to index 2; the list needs at least as many buttons as the set has
		// colors, or the indexing throws.
		int sizeColors = 0;
		foreach(GameDBColor color in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_DRESS_CODES").Colors)
		{
			// Each delegate captures its own copy of the RGB values, so it no longer depends on
			// the database entry object after binding.
			GameDBColor colorCopy = new GameDBColor{R = color.R, G = color.G, B = color.B};
			m_colorButtons[sizeColors].GetComponent<IconButtonController>().SetOnClickedDelegate(delegate() 
			{
				// The department is looked up at click time rather than taken from m_department,
				// so the click edits whichever department is active then.
				Department activeDepartment = Hospital.Instance.GetActiveDepartment();
				Color c = MapEditorController.GetUnityColor(colorCopy);
				Color hsv = MathUtils.ConvertRGBToHSV(c);
				// The map stores HSV in the R, G and B fields; UpdateColor converts back to RGB
				// before display, so any reader of m_dressCodes must treat them as hue, saturation
				// and value.
				activeDepartment.m_departmentPersistentData.m_dressCodes.Put(m_dressCodeCategory, new GameDBColor{R = hsv.r, G = hsv.g, B = hsv.b});
				if(m_dressCodeCategory == DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC)
				{
					// Clinic doctors are the doctors whose home room type is not the on-call room;
					// the on-call category below takes exactly the complement, so every doctor
					// falls into one of the two.
					foreach(EntityIDPointer<Entity> docPointer in activeDepartment.m_departmentPersistentData.m_doctors)
					{
                        Entity doctor = docPointer.GetEntity();
						if(doctor.GetComponent<EmployeeComponent>().GetHomeRoomType() != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
						{
	                        doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsv.r, hsv.g, hsv.b);
	                        doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsv.r, hsv.g, hsv.b);

							// Only doctors at their workplace, commuting, at home or going home
							// have their outfit swapped now; the rest keep what they wear, with
							// only their stored default changed.
							if(doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()) 
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.Commuting 
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.GoingHome)
							{
	                        	doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
		                    }
						}
                    }
				}

				if(m_dressCodeCategory == DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL)
				{
					foreach(EntityIDPointer<Entity> docPointer in activeDepartment.m_departmentPersistentData.m_doctors)
					{
                        Entity doctor = docPointer.GetEntity();
						if(doctor.GetComponent<EmployeeComponent>().GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
						{
	                        doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsv.r, hsv.g, hsv.b);
	                        doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsv.r, hsv.g, hsv.b);

							if(doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()) 
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.Commuting 
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome
								|| doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.GoingHome)
							{
	                        	doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
		                    }
						}
                    }
				}

				if(m_dressCodeCategory == DressCodeCategories.DRESS_CODE_NURSES)
				{
					foreach(EntityIDPointer<Entity> nurPointer in activeDepartment.m_departmentPersistentData.m_nurses)
					{
                        Entity nurse = nurPointer.GetEntity();
                        nurse.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsv.r, hsv.g, hsv.b);
                        nurse.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsv.r, hsv.g, hsv.b);
						
						if(nurse.GetComponent<BehaviorNurse>().IsAtWorkplace(nurse.GetComponent<EmployeeComponent>()) 
							|| nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.Commuting
							|| nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.AtHome
							|| nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.GoingHome)
						{
	                        nurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
	                    }
                    }
				}
				
				if(m_dressCodeCategory == DressCodeCategories.DRESS_CODE_TECHNOLOGISTS)
				{
					foreach(EntityIDPointer<Entity> labPointer in activeDepartment.m_departmentPersistentData.m_labSpecialists)
					{
                        Entity lab = labPointer.GetEntity();
                        lab.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsv.r, hsv.g, hsv.b);
                        lab.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsv.r, hsv.g, hsv.b);

						if(lab.GetComponent<BehaviorLabSpecialist>().IsAtWorkplace(lab.GetComponent<EmployeeComponent>()) 
							|| lab.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.Commuting
							|| lab.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.AtHome
							|| lab.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.GoingHome)
						{
	                        lab.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
	                    }
                    }
				}

				if(m_dressCodeCategory == DressCodeCategories.DRESS_CODE_JANITORS)
				{
					// Janitors are taken from the civilian employees list and, unlike the other
					// groups, are always redressed.
					foreach(EntityIDPointer<Entity> jePointer in activeDepartment.m_departmentPersistentData.m_civilianEmployees)
					{
                        Entity je = jePointer.GetEntity();
				
								
                        je.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsv.r, hsv.g, hsv.b);
                        je.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsv.r, hsv.g, hsv.b);
                        
                        Vector2i curTilePos = je.GetComponent<WalkComponent>().GetCurrentTile();
                        // The floor's access rights at the janitor's current tile decide the
                        // argument to RevertToDefaultClothes: true inside a biohazard zone, false
                        // elsewhere.
                        bool bioHazardZone = je.GetComponent<WalkComponent>().Floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[curTilePos.m_x, curTilePos.m_y] == AccessRights.BIOHAZARD;
                        
                        je.GetComponent<AnimModelComponent>().RevertToDefaultClothes(bioHazardZone);
                    }
				}
				
								
				// Refreshes the swatch right away instead of waiting for the next Update.
				UpdateColor(activeDepartment);
			});
			Color unityColor = MapEditorController.GetUnityColor(color);
			m_colorButtons[sizeColors].GetComponent<Image>().color = unityColor;		
		    sizeColors++;
		}
		
		// The enum name serves as the localization key, e.g. DRESS_CODE_NURSES.
		m_text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_dressCodeCategory.ToString());
	}
	
	public void Update()
	{
		// Runs each frame so the swatch matches the active department's stored color, including
		// changes made elsewhere.
		Department activeDepartment = Hospital.Instance.GetActiveDepartment();
		UpdateColor(activeDepartment);
		m_department = Hospital.Instance.GetActiveDepartment();
	}
	
	private void UpdateColor(Department activeDepartment)
	{
		// Reads the HSV triple stored by the click handler and converts it back to RGB for the
		// image.
		GameDBColor col = activeDepartment.m_departmentPersistentData.m_dressCodes[m_dressCodeCategory];
		m_image.GetComponent<Image>().color = MathUtils.ConvertHSVToRGB(new Color(col.R, col.G, col.B));
	}	
}
