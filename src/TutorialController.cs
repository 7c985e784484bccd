/*
 * Runs the game's tutorial layer. It keeps one saved state object holding which UI elements are
 * visible, the current scripted message, the open in-game tutorial page and the random-event
 * schedule. It also maps each TutorialUIElements value to a scene object, so scripts can show,
 * hide or recolor covers, arrows and blockers by key. Each frame, Update rebuilds the objective
 * and event panels when their counts change or m_dirty is set, then refreshes their text, icons
 * and layout. It then fires a random event once the rolled hour has passed, types out the scripted
 * message, draws the current tutorial page and checks F1. Awake must run before anything uses the
 * element map or the buttons, and Reset or SetPersistentData replace the state and reapply it
 * through UpdateUI.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Solrelix;
using GLib;

public class TutorialController : MonoBehaviour
{
	/// <summary>
	/// Icon IDs for ShowTextBox(string, int, ...) by tutorial topic. Where another tutorial shows
	/// the same topic its icon is used (hiring 92, departments 225, walls 42, foundations
	/// IconManager.ICON_FOUNDATIONS_PLACE); the rest use ShowTextBox's default icon 384.
	/// </summary>
	public static class Topic
	{
		/// <summary>
		/// Several topics share the value 384, so a Topic value alone cannot tell those topics
		/// apart once it has been passed to ShowTextBox.
		/// </summary>
		public const int NONE = 384;
		public const int BUILDING_MODE = 384;
		public const int FOUNDATIONS = 284;
		public const int LOGISTICS = 384;
		public const int WALLS = 42;
		public const int PLACEMENT = 384;
		public const int EQUIPMENT = 384;
		public const int INGAME_TUTORIAL = 384;
		public const int HIRING = 92;
		public const int DEPARTMENTS = 225;
		public const int PREFABS = 384;
	}


	/// <summary>
	/// The only state that survives saving and loading. Awake creates a fresh one, and Reset and
	/// SetPersistentData replace it wholesale, so a reference held elsewhere can point at an object
	/// the controller no longer uses.
	/// </summary>
	public TutorialControllerPersistentData m_state;

	// REGION - UI elements:
	public GameObject m_standardUIGameTimePanel;
	/// <summary>
	/// Scene objects assigned in the Inspector. Those registered in FillUIElements are shown,
	/// hidden and recolored only through their TutorialUIElements key; an unassigned one just logs
	/// a warning when touched.
	/// </summary>
	public GameObject m_standardUIGameModePanel;
	public GameObject m_eventsAndObjectives;
	public GameObject m_schedules;
	public GameObject m_blockLogisticsMode;
	public GameObject m_coverSelectDepartment;
	public GameObject m_coverHMdepartment;
	public GameObject m_coverInsurance;
	public GameObject m_coverAmbulance;
	public GameObject m_coverBudget;
	public GameObject m_coverStatisctics;
	public GameObject m_coverNightTime;			
	public GameObject m_highlightGameMode;	
	public GameObject m_arrowTimeManipulation;
	public GameObject m_arrowBookMark;
	public GameObject m_arrowLogisticsMode;
	public GameObject m_arrowHMdepartment;
	public GameObject m_arrowInsurance;
	public GameObject m_arrowAmbulance;
	public GameObject m_arrowBudget;
	public GameObject m_arrowStatictics;
	public GameObject m_arrowNightTime;	
	public GameObject m_arrowSchedule;
	public GameObject m_arrowObjectives;
	public GameObject m_benchmarkPanel;
	public GameObject m_coverMainPanelCategories;
	public GameObject m_coverWallsConfiguration;
	public GameObject m_arrowWallsConfiguration;
	public GameObject m_arrowSwitchDepartment;
	public GameObject m_arrowIngameTutorial;
	public GameObject m_arrowIngameTutorialHiring;
	public GameObject m_coverSelectEmergency;
	public GameObject m_coverSelectRadilogy;
	public GameObject m_coverSelectMedLab;
	public GameObject m_coverSelectICU;
	public GameObject m_coverSelectGS;
	public GameObject m_coverSelectDepartmenRest;
	public GameObject m_coverHiringCard;
	public GameObject m_coverHospitalManagementCard;
	public GameObject m_coverStaffCard;
	public GameObject m_arrowSwitchToGS;
	public GameObject m_arrowBuildingMode;
	public GameObject m_arrowFoundationTools;
	public GameObject m_arrowBuildingFoundation;
	public GameObject m_arrowConstructionTools;
	public GameObject m_arrowWalls;
	public GameObject m_arrowPrefabs;
	public GameObject m_arrowMaterial;
	public GameObject m_arrowWindoors;
	public GameObject m_arrowObjects;
	public GameObject m_arrowDecorations;
	public GameObject m_arrowDecals;
	public GameObject m_arrowAmbulanceBuilding;
	public GameObject m_arrowElevator;
	public GameObject m_arrowPrefabsPlace;
	public GameObject m_arrowSavedPrefabs;
	public GameObject m_arrowPrefabsControl;
	public GameObject m_coverChiefSelect;
	public GameObject m_coverCertainty;
	public GameObject m_coverRoomPanel;
	public GameObject m_blockRoomPanel;
	public GameObject m_coverCardHMdepartment;
	public GameObject m_coverCardInsurance;
	public GameObject m_coverCardAmbulance;
	public GameObject m_coverCardBudget;
	public GameObject m_coverCardStatistics;
	public GameObject m_arrowSelectDepartment;
	public GameObject m_coverDepValidation;
	public GameObject m_coverDepButtons;
	public GameObject m_arrowAddDoctor;
	public GameObject m_coverAddDoctor;
	public GameObject m_coverHireStaff;
	public GameObject m_arrowHiringAgency;
	public GameObject m_arrowHiringProfesion;
	public GameObject m_arrowHiringSelection;
	public GameObject m_arrowHospitalTools;
	public GameObject m_coverLevels;
	public GameObject m_coverSkills;
	public GameObject m_coverSpecializations;
	public GameObject m_coverStaffStatistics;
	public GameObject m_coverPatientsPanel;
	public GameObject m_coverRolesPanel;
	public GameObject m_blockSendHomeEmployee;
	public GameObject m_coverHospitalManagementButtons;
	public GameObject m_coverClinicManagement;
	public GameObject m_coverClinicManagementHiring;
	public GameObject m_coverHospitalizationManagement;
	public GameObject m_arrowMandatoryRooms;
	public GameObject m_arrowMandatoryRoomsHospitalization;
	public GameObject m_arrowMandatoryStaffHospitalization;
	public GameObject m_arrowChief;
	public GameObject m_arrowCertainty;
	public GameObject m_arrowTables;
	public GameObject m_arrowCloseDepartement;
	public GameObject m_arrowCheckers;
	public GameObject m_arrowContract;
	public GameObject m_arrowInsurancePayment;
	public GameObject m_arrowInsuranceIntake;
	public GameObject m_arrowPrestige;
	public GameObject m_arrowPrestigeDepartement;
	public GameObject m_coverClinicStaff;
	public GameObject m_coverClinicChief;
	public GameObject m_coverClinicCertainty;
	public GameObject m_coverClinicCertaintyRadiology;	
	public GameObject m_coverBlockClosingDepartmentManagement;
	public GameObject m_coverBlockClosingDepartment;
	public GameObject m_coverBlockClosingAmbulance;
	public GameObject m_coverBlockClosingAmbulanceChallenge;
	public GameObject m_coverBlockClosingInsurance;
	public GameObject m_coverBlockClosingSecondInsurance;
	public GameObject m_coverBlockClosingThirdInsurance;
	public GameObject m_coverBlockBankMoney;
	public GameObject m_coverBlockRoomControl;
	public GameObject m_coverBlockRoomControlRadiology;
	public GameObject m_blockChangeDepartment;
	public GameObject m_coverDiagnoses;
	public GameObject m_blockSendHome;
	public GameObject m_coverBlockDiagnoses;
	public GameObject m_coverBlockPlayersControl;
	public GameObject m_coverSymptoms;
	public GameObject m_coverControl;
	public GameObject m_coverExaminations;
	public GameObject m_coverTreatments;
	public GameObject m_coverNeeds;
	public GameObject m_arrowPortrait;
	public GameObject m_arrowLastSelected;
	public GameObject m_arrowPlayersControl;
	public GameObject m_arrowChangeDepartment;
	public GameObject m_arrowSatisfaction;
	public GameObject m_coverBlockControlledDoctors;
	public GameObject m_coverBlockControlledDoctorPatients;
	public GameObject m_coverBlockControlledPatients;
	public GameObject m_coverBlockHighlights;
	public GameObject m_coverBlockDoctorMode;
	public GameObject m_coverBlockHardCoreMode;
	public GameObject m_arrowControlledDoctors;
	public GameObject m_arrowControlledDoctorPatients;
	public GameObject m_arrowControlledPatients;
	public GameObject m_arrowHighlights;
	public GameObject m_arrowDoctorMode;
	public GameObject m_arrowHardCoreMode;
	/// <summary>
	/// Filled once in Awake by FillUIElements. Its key set is what UpdateUI walks, and
	/// ShowUIElement, HideUIElement, GetUIElement and ChangeIElementColor index it directly, so
	/// they work only for keys added there.
	/// </summary>
	private Dictionary<TutorialUIElements, GameObject> m_uiElements;

	//text bot
	public GameObject m_tutorialTextBox;
	/// <summary>
	/// Wired in Awake: a click hides the text box and raises TUTORIAL_CLICKED_NEXT for whatever
	/// script is waiting on it.
	/// </summary>
	public GameObject m_tutorialTextBoxNextButton;
	public GameObject m_tutorialTextBoxIcon;
	public GameObject m_tutorialTextBoxPortrait;
	public GameObject m_tutorialTextBoxName;

	//ingame tutorial
	public GameObject m_buttonTutorial;
	/// <summary>
	/// Opened and closed by OnInGameTutorialClicked, from either the tutorial button or F1.
	/// </summary>
	public GameObject m_ingameTutorialListPanel;
	/// <summary>
	/// Active exactly while m_state.m_ingameTutorial is set, which UpdateIngameTutorialUI enforces
	/// every frame.
	/// </summary>
	public GameObject m_ingameTutorialTextBox;
	public GameObject m_ingameTutorialTextBoxNextButton;
	public GameObject m_ingameTutorialTextBoxPreviousButton;
	public GameObject m_ingameTutorialTextBoxIcon;
	public GameObject m_ingameTutorialTextBoxCloseButton;

	//patients: event UI
	public GameObject m_patientsTable;

	//events UI
	public GameObject m_eventsPanel;
	/// <summary>
	/// Instantiated once per GameDBEvent entry by CreateEventPanel.
	/// </summary>
	public GameObject m_eventPanelPrefab;
	/// <summary>
	/// Panel i belongs to database event entry i. Update relies on this order when it writes text
	/// and icons and when a click handler reads the entry back.
	/// </summary>
	List<GameObject> m_eventsPanels;

	//objective UI
	public GameObject m_objectivesPanel;
	/// <summary>
	/// Instantiated by CreateObjectivePanel for each campaign objective, each insurance requirement
	/// and the single global event panel.
	/// </summary>
	public GameObject m_objectivePanelPrefab;
	/// <summary>
	/// Campaign objective panels come first, then insurance requirement panels. The global event
	/// panel is never in this list.
	/// </summary>
	List<GameObject> m_objectivePanels;

	/// <summary>
	/// Created lazily by Update with index -1. It therefore has no click handler, is not in
	/// m_objectivePanels and survives the rebuilds of that list.
	/// </summary>
	public GameObject m_globalEventPanel;

	// END REGION - UI elements

	static private TutorialController sm_instance;

	/// <summary>
	/// The localized message with the b, i and u tags removed. Typing shows prefixes of this plain
	/// text, so a partial string never cuts a rich-text tag in half. It is not part of m_state and
	/// is set only by the ShowTextBox overloads.
	/// </summary>
	private string m_unformattedTutorialText;

	/// <summary>
	/// Characters added to the typing counter per frame. A 200-character message finishes typing in
	/// 40 frames.
	/// </summary>
	private const int TEXT_SPEED = 5;

	/// <summary>
	/// Set from outside to force the objective and event panels to be destroyed and rebuilt on the
	/// next Update, which clears it after its last step.
	/// </summary>
	public bool m_dirty;
	
	/// <summary>
	/// Extra height in UI units given to an insurance objective whose text wraps past 45 units. It
	/// also accumulates, so that every later panel moves down by the same amount.
	/// </summary>
	private const int		OBJECTIVE_VARIABLE_SIZE_CONSTANT	= 20;

	/// <summary>
	/// Binds each key to its Inspector field. Only the keys listed here exist in m_uiElements, and
	/// UpdateUI reads m_state.m_uiElementsVisible for every one of them.
	/// </summary>
	private void FillUIElements()
	{
		// A new dictionary replaces any earlier one, so the map always reflects the fields as they
		// are when Awake runs.
		m_uiElements = new Dictionary<TutorialUIElements, GameObject>();
		m_uiElements[TutorialUIElements.CoverNightTime] = m_coverNightTime;
		m_uiElements[TutorialUIElements.BlockLogisitcsMode] = m_blockLogisticsMode;
		m_uiElements[TutorialUIElements.HighlightGameMode] = m_highlightGameMode;
		m_uiElements[TutorialUIElements.CoverSelectDepartment] = m_coverSelectDepartment;	
		m_uiElements[TutorialUIElements.StandardUIGameTimePanel] = m_standardUIGameTimePanel;
		m_uiElements[TutorialUIElements.StandardUIGameModePanel] = m_standardUIGameModePanel;
		m_uiElements[TutorialUIElements.Schedules] = m_schedules;
		m_uiElements[TutorialUIElements.EventsAndObjectives] = m_eventsAndObjectives;
		m_uiElements[TutorialUIElements.CoverHMdepartment] = m_coverHMdepartment;
		m_uiElements[TutorialUIElements.CoverInsurance] = m_coverInsurance;
		m_uiElements[TutorialUIElements.CoverAmbulance] = m_coverAmbulance;
		m_uiElements[TutorialUIElements.CoverBudget] = m_coverBudget;
		m_uiElements[TutorialUIElements.CoverStatistics] = m_coverStatisctics;
		m_uiElements[TutorialUIElements.CoverInsurance] = m_coverInsurance;
		m_uiElements[TutorialUIElements.ArrowTimeManipulation] = m_arrowTimeManipulation;
		m_uiElements[TutorialUIElements.ArrowBookMark] = m_arrowBookMark;
		m_uiElements[TutorialUIElements.ArrowLogisticsMode] = m_arrowLogisticsMode;
		m_uiElements[TutorialUIElements.ArrowSelectDepartment] = m_arrowSelectDepartment;
		m_uiElements[TutorialUIElements.ArrowInsurance] = m_arrowInsurance;
		m_uiElements[TutorialUIElements.ArrowNightTime] = m_arrowNightTime;
		m_uiElements[TutorialUIElements.ArrowHMdepartment] = m_arrowHMdepartment;
		m_uiElements[TutorialUIElements.ArrowAmbulance] = m_arrowAmbulance;
		m_uiElements[TutorialUIElements.ArrowBudget] = m_arrowBudget;
		m_uiElements[TutorialUIElements.ArrowStatictics] = m_arrowStatictics;
		m_uiElements[TutorialUIElements.ArrowSchedule] = m_arrowSchedule;
		m_uiElements[TutorialUIElements.ArrowSObjective] = m_arrowObjectives;
		m_uiElements[TutorialUIElements.BenchmarkPanel] = m_benchmarkPanel;
		m_uiElements[TutorialUIElements.CoverMainPanelCategories] = m_coverMainPanelCategories;
		m_uiElements[TutorialUIElements.CoverWallsConfiguration] = m_coverWallsConfiguration;
		m_uiElements[TutorialUIElements.ArrowWallsConfiguration] = m_arrowWallsConfiguration;
		m_uiElements[TutorialUIElements.ArrowSwitchDepartment] = m_arrowSwitchDepartment;
		m_uiElements[TutorialUIElements.ArrowIngameTutorial] = m_arrowIngameTutorial;
		m_uiElements[TutorialUIElements.ArrowIngameTutorialHiring] = m_arrowIngameTutorialHiring;
		m_uiElements[TutorialUIElements.CoverSelectEmergency] = m_coverSelectEmergency;
		m_uiElements[TutorialUIElements.CoverSelectRadiology] = m_coverSelectRadilogy;	
		m_uiElements[TutorialUIElements.CoverSelectMedLab] = m_coverSelectMedLab;
		m_uiElements[TutorialUIElements.CoverSelectICU] = m_coverSelectICU;
		m_uiElements[TutorialUIElements.CoverSelectGS] = m_coverSelectGS;
		m_uiElements[TutorialUIElements.CoverSelectDepartmentRest] = m_coverSelectDepartmenRest;	
		m_uiElements[TutorialUIElements.CoverHiringCard] = m_coverHiringCard;
		m_uiElements[TutorialUIElements.CoverHospitalManagementCard] = m_coverHospitalManagementCard;
		m_uiElements[TutorialUIElements.CoverStaffCard] = m_coverStaffCard;
		m_uiElements[TutorialUIElements.ArrowSwitchToGS] = m_arrowSwitchToGS;
		m_uiElements[TutorialUIElements.ArrowBuildingMode] = m_arrowBuildingMode;
		m_uiElements[TutorialUIElements.ArrowFoundationTools] = m_arrowFoundationTools;
		m_uiElements[TutorialUIElements.ArrowBuildingFoundation] = m_arrowBuildingFoundation;
		m_uiElements[TutorialUIElements.ArrowConstructionTools] = m_arrowConstructionTools;
		m_uiElements[TutorialUIElements.ArrowWalls] = m_arrowWalls;
		m_uiElements[TutorialUIElements.ArrowPrefabs] = m_arrowPrefabs;
		m_uiElements[TutorialUIElements.ArrowMaterial] = m_arrowMaterial;
		m_uiElements[TutorialUIElements.ArrowWindoors] = m_arrowWindoors;
		m_uiElements[TutorialUIElements.ArrowObjects] = m_arrowObjects;
		m_uiElements[TutorialUIElements.ArrowDecorations] = m_arrowDecorations;
		m_uiElements[TutorialUIElements.ArrowDecals] = m_arrowDecals;
		m_uiElements[TutorialUIElements.ArrowAmbulanceBuilding] = m_arrowAmbulanceBuilding;
		m_uiElements[TutorialUIElements.ArrowElevator] = m_arrowElevator;
		m_uiElements[TutorialUIElements.ArrowPrefabsPlace] = m_arrowPrefabsPlace;
		m_uiElements[TutorialUIElements.ArrowSavedPrefabs] = m_arrowSavedPrefabs;
		m_uiElements[TutorialUIElements.ArrowPrefabsControl] = m_arrowPrefabsControl;
		m_uiElements[TutorialUIElements.CoverChiefSelect] = m_coverChiefSelect;		
		m_uiElements[TutorialUIElements.CoverCertainty] = m_coverCertainty;
		m_uiElements[TutorialUIElements.CoverStaffStatistics] = m_coverStaffStatistics;
		m_uiElements[TutorialUIElements.CoverPatientsPanel] = m_coverPatientsPanel;		
		m_uiElements[TutorialUIElements.CoverRoomPanel] = m_coverRoomPanel;	
		m_uiElements[TutorialUIElements.BlockRoomPanel] = m_blockRoomPanel;	
		m_uiElements[TutorialUIElements.CoverCardHMdepartment] = m_coverCardHMdepartment;
		m_uiElements[TutorialUIElements.CoverCardInsurance] = m_coverCardInsurance;
		m_uiElements[TutorialUIElements.CoverCardAmbulance] = m_coverCardAmbulance;
		m_uiElements[TutorialUIElements.CoverCardBudget] = m_coverCardBudget;
		m_uiElements[TutorialUIElements.CoverCardStatistics] = m_coverCardStatistics;	
		m_uiElements[TutorialUIElements.CoverDepValidation] = m_coverDepValidation;
		m_uiElements[TutorialUIElements.CoverDepButtons] = m_coverDepButtons;
		m_uiElements[TutorialUIElements.ArrowAddDoctor] = m_arrowAddDoctor;
		m_uiElements[TutorialUIElements.CoverAddDoctor] = m_coverAddDoctor;		
		m_uiElements[TutorialUIElements.CoverHireStaff] = m_coverHireStaff;
		m_uiElements[TutorialUIElements.ArrowHiringAgency] = m_arrowHiringAgency;
		m_uiElements[TutorialUIElements.ArrowHiringProfesion] = m_arrowHiringProfesion;
		m_uiElements[TutorialUIElements.ArrowHiringSelection] = m_arrowHiringSelection;
		m_uiElements[TutorialUIElements.ArrowHospitalTools] = m_arrowHospitalTools;
		m_uiElements[TutorialUIElements.CoverHospitalManagementButtons] = m_coverHospitalManagementButtons;
		m_uiElements[TutorialUIElements.CoverClinicManagement] = m_coverClinicManagement;
		m_uiElements[TutorialUIElements.CoverClinicManagementHiring] = m_coverClinicManagementHiring;	
		m_uiElements[TutorialUIElements.CoverHospitalizationManagement] = m_coverHospitalizationManagement;	
		m_uiElements[TutorialUIElements.ArrowMandatoryRooms] = m_arrowMandatoryRooms;
		m_uiElements[TutorialUIElements.ArrowMandatoryRoomsHospitalization] = m_arrowMandatoryRoomsHospitalization;
		m_uiElements[TutorialUIElements.ArrowMandatoryStaffHospitalization] = m_arrowMandatoryStaffHospitalization;	
		m_uiElements[TutorialUIElements.ArrowChief] = m_arrowChief;
		m_uiElements[TutorialUIElements.ArrowCertainty] = m_arrowCertainty;
		m_uiElements[TutorialUIElements.ArrowTables] = m_arrowTables;
		m_uiElements[TutorialUIElements.ArrowCloseDepartement] = m_arrowCloseDepartement;
		m_uiElements[TutorialUIElements.ArrowCheckers] = m_arrowCheckers;
		m_uiElements[TutorialUIElements.ArrowContract] = m_arrowContract;	
		m_uiElements[TutorialUIElements.ArrowInsurancePayment] = m_arrowInsurancePayment;
		m_uiElements[TutorialUIElements.ArrowInsuranceIntake] = m_arrowInsuranceIntake;
		m_uiElements[TutorialUIElements.ArrowPrestige] = m_arrowPrestige;
		m_uiElements[TutorialUIElements.ArrowPrestigeDepartement] = m_arrowPrestigeDepartement;
		m_uiElements[TutorialUIElements.CoverClinicStaff] = m_coverClinicStaff;
		m_uiElements[TutorialUIElements.CoverClinicChief] = m_coverClinicChief;
		m_uiElements[TutorialUIElements.CoverClinicCertainty] = m_coverClinicCertainty;
		m_uiElements[TutorialUIElements.CoverClinicCertaintyRadiology] = m_coverClinicCertaintyRadiology;	
		m_uiElements[TutorialUIElements.CoverBlockClosingDepartmentManagement] = m_coverBlockClosingDepartmentManagement;
		m_uiElements[TutorialUIElements.CoverBlockClosingDepartment] = m_coverBlockClosingDepartment;		
		m_uiElements[TutorialUIElements.CoverBlockClosingInsurance] = m_coverBlockClosingInsurance;
		m_uiElements[TutorialUIElements.CoverBlockClosingSecondInsurance] = m_coverBlockClosingSecondInsurance;
		m_uiElements[TutorialUIElements.CoverBlockClosingThirdInsurance] = m_coverBlockClosingThirdInsurance;	
		m_uiElements[TutorialUIElements.CoverBlockClosingAmbulance] = m_coverBlockClosingAmbulance; 
		m_uiElements[TutorialUIElements.CoverBlockClosingAmbulanceChallenge] = m_coverBlockClosingAmbulanceChallenge;
		m_uiElements[TutorialUIElements.CoverBlockBankMoney] = m_coverBlockBankMoney;
		m_uiElements[TutorialUIElements.CoverBlockRoomControl] = m_coverBlockRoomControl;
		m_uiElements[TutorialUIElements.CoverBlockRoomControlRadiology] = m_coverBlockRoomControlRadiology;
		m_uiElements[TutorialUIElements.CoverLevels] = m_coverLevels;
		m_uiElements[TutorialUIElements.CoverSkills] = m_coverSkills;
		m_uiElements[TutorialUIElements.CoverSpecializations] = m_coverSpecializations;		
		m_uiElements[TutorialUIElements.CoverRolesPanel] = m_coverRolesPanel;
		m_uiElements[TutorialUIElements.BlockSendHomeButtonEmployee] = m_blockSendHomeEmployee;
		m_uiElements[TutorialUIElements.BlockChangeDepartment] = m_blockChangeDepartment;
		m_uiElements[TutorialUIElements.BlockSendHomeButton] = m_blockSendHome;
		m_uiElements[TutorialUIElements.BlockPlayersControl] = m_coverBlockPlayersControl;
		m_uiElements[TutorialUIElements.BlockPatientCardDiagnoses] = m_coverBlockDiagnoses;
		m_uiElements[TutorialUIElements.CoverPatientCardDiagnoses] = m_coverDiagnoses;
		m_uiElements[TutorialUIElements.CoverPatientControl] = m_coverControl;
		m_uiElements[TutorialUIElements.CoverPatientCardSymptoms] = m_coverSymptoms;
		m_uiElements[TutorialUIElements.CoverPatientCardExaminations] = m_coverExaminations;
		m_uiElements[TutorialUIElements.CoverPatientCardTreatments] = m_coverTreatments;
		m_uiElements[TutorialUIElements.CoverPatientCardNeeds] = m_coverNeeds;		
		m_uiElements[TutorialUIElements.ArrowPortrait] = m_arrowPortrait;
		m_uiElements[TutorialUIElements.ArrowLastSelected] = m_arrowLastSelected;
		m_uiElements[TutorialUIElements.ArrowPlayersControl] = m_arrowPlayersControl;
		m_uiElements[TutorialUIElements.ArrowChangeDepartment] = m_arrowChangeDepartment;
		m_uiElements[TutorialUIElements.ArrowSatisfaction] = m_arrowSatisfaction;
		m_uiElements[TutorialUIElements.CoverBlockControlledDoctors] = m_coverBlockControlledDoctors;
		m_uiElements[TutorialUIElements.CoverBlockControlledDoctorPatients] = m_coverBlockControlledDoctorPatients;
		m_uiElements[TutorialUIElements.CoverBlockControlledPatients] = m_coverBlockControlledPatients;
		m_uiElements[TutorialUIElements.CoverBlockHighlights] = m_coverBlockHighlights;
		m_uiElements[TutorialUIElements.CoverBlockDoctorMode] = m_coverBlockDoctorMode;
		m_uiElements[TutorialUIElements.CoverBlockHardCoreMode] = m_coverBlockHardCoreMode;		
		m_uiElements[TutorialUIElements.ArrowControlledDoctors] = m_arrowControlledDoctors;
		m_uiElements[TutorialUIElements.ArrowControlledDoctorPatients] = m_arrowControlledDoctorPatients;
		m_uiElements[TutorialUIElements.ArrowControlledPatients] = m_arrowControlledPatients;
		m_uiElements[TutorialUIElements.ArrowHighlights] = m_arrowHighlights;
		m_uiElements[TutorialUIElements.ArrowDoctorMode] = m_arrowDoctorMode;
		m_uiElements[TutorialUIElements.ArrowHardCoreMode] = m_arrowHardCoreMode;
	}

	/// <summary>
	/// Holds the controller whose Awake ran last; it is null before any Awake has run.
	/// </summary>
	public static TutorialController Instance
	{
		get
		{
			return sm_instance;
		}
	}

	void Awake()
	{
		// An older controller's component is destroyed on the spot, not its GameObject, so only
		// the newest instance keeps receiving Update and answering Instance.
		if (sm_instance != null)
		{
			DestroyImmediate(sm_instance);
		}
		sm_instance = this;

		// Both panel lists must exist before the first Update, which compares their counts and
		// destroys their contents.
		m_objectivePanels = new List<GameObject>();
		m_eventsPanels = new List<GameObject>();

		// A fresh state covers a new game; loading a save replaces it later through
		// SetPersistentData.
		m_state = new TutorialControllerPersistentData();
		
		// Must run before any button listener or Update touches m_uiElements.
		FillUIElements();

		// The listener hides the box but leaves m_state.m_currentMessageLocID set. A later
		// UpdateUI call, for example after loading, therefore shows the message again until a
		// script calls ShowTextBox or HideTextBox.
		m_tutorialTextBoxNextButton.GetComponentInChildren<Button>().onClick.AddListener(() =>
		{
			UISoundManager.sm_instance.Beep();
			m_tutorialTextBox.SetActive(false);
			GlobalEvent ev = new GlobalEvent { m_eventType = GlobalEventType.TUTORIAL_CLICKED_NEXT };
			GlobalEventManager.Instance.OnGlobalEvent(ev);
		});

		// The in-game tutorial button and F1 share this handler, so both toggle the same list
		// panel.
		m_buttonTutorial.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(OnInGameTutorialClicked);
		
		// The current page's element is hidden before the tutorial is cleared, because
		// HideCurrentElement reads the page from m_state.
		m_ingameTutorialTextBoxCloseButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			HideCurrentElement();
			m_state.m_ingameTutorial = null;
			m_state.m_ingameTutorialPage = 0;
		});
		
		// HideCurrentElement runs before the increment so it hides the element of the page being
		// left. With three pages, Next on page 2 makes the index 3, which is at least 3, so the
		// tutorial closes and the index returns to 0.
		m_ingameTutorialTextBoxNextButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			if (m_state.m_ingameTutorial != null)
			{
				HideCurrentElement();
				
				++m_state.m_ingameTutorialPage;
				
				if (m_state.m_ingameTutorialPage >= m_state.m_ingameTutorial.Entry.Pages.Length)
				{
					m_state.m_ingameTutorial = null;
					m_state.m_ingameTutorialPage = 0;
				}
			}
		});
		
		// The index is clamped at 0. On page 0 the previous button is also hidden by
		// UpdateIngameTutorialUI, so the clamp only matters if that button is clicked anyway.
		m_ingameTutorialTextBoxPreviousButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			if (m_state.m_ingameTutorial != null)
			{
				HideCurrentElement();
				
				--m_state.m_ingameTutorialPage;
				
				if(m_state.m_ingameTutorialPage < 0)
				{
					m_state.m_ingameTutorialPage = 0;
				}
			}
		});
	}
	
	/// <summary>
	/// Does nothing until the database has loaded, because every step below reads database entries
	/// or managers that depend on it.
	/// </summary>
	public void Update()
	{
		if (!Database.Instance.Loaded)
			return;

		//objectives
		int objectivesCount = GlobalScriptManager.GetInstance().GetTotalObjectiveCount();
		// Both counts are read once per frame and reused for rebuilding, visibility and layout, so
		// all the steps in one frame agree on them.
		int insuranceRequirementsCount = InsuranceManager.Instance.GetActiveObjectiveCount();
		// Event panels mirror this array, so the number and order of GameDBEvent entries decide
		// the number and order of event buttons.
		GameDBEvent[] tutorialEvents = Database.Instance.GetEntries<GameDBEvent>();

		// When the panel count differs from the campaign objective count plus the insurance
		// requirement count, or m_dirty is set, every panel is destroyed and rebuilt; their text
		// and positions are then set later in this same frame.
		if (objectivesCount + insuranceRequirementsCount != m_objectivePanels.Count || m_dirty)
		{
			foreach (GameObject objectivePanel in m_objectivePanels)
			{
				DestroyImmediate(objectivePanel);
			}
			m_objectivePanels.Clear();

			int index = 0;
			for (int i = 0; i < objectivesCount + insuranceRequirementsCount; ++i)
			{
				// Panels whose index is at or beyond objectivesCount are insurance panels. With 2
				// objectives and 1 requirement, panels 0 and 1 open the patients table and panel 2
				// opens the insurance tab.
				CreateObjectivePanel(index, i >= objectivesCount);
				++index;
			}
		}

		//events
		if ((tutorialEvents != null && tutorialEvents.Length != m_eventsPanels.Count) || m_dirty)
		{
			// Rebuilt when the event entry count no longer matches the panel count, or when
			// m_dirty is set.
			foreach (GameObject eventPanel in m_eventsPanels)
			{
				DestroyImmediate(eventPanel);
			}
			m_eventsPanels.Clear();

			int index = 0;
			for (int i = 0; i < tutorialEvents.Length; ++i)
			{
				CreateEventPanel(index);
				++index;
			}
		}

		//global event
		if (m_globalEventPanel == null)
		{
			// Index -1 keeps the global event panel out of m_objectivePanels and gives it no click
			// handler.
			m_globalEventPanel = CreateObjectivePanel(-1, false);
		}
		
		// The events bar shows only when EventsAndObjectives is marked visible, the UI level is
		// below 2, and the view is one of the two game modes or doctor mode.
		m_eventsPanel.SetActive(m_state.m_uiElementsVisible[TutorialUIElements.EventsAndObjectives] && (int)GameModePanelController.Instance.m_UILevel < 2 && 
		                        (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE));

		if (tutorialEvents != null)
		{
			for (int i = 0; i < tutorialEvents.Length; ++i)
			{
				// Holds the event entry for panel i, used for its availability, icon and tooltip.
				GameDBEvent player = tutorialEvents[i];
				
				// A running script for this event puts its remaining time on the panel as h:mm;
				// otherwise the label is cleared.
				GlobalScript globalScript = GlobalScriptManager.GetInstance().GetScriptForEvent(tutorialEvents[i]);

				Text text = m_eventsPanels[i].GetComponentInChildren<Text>();

				if (globalScript != null)
				{
					text.text = GetTimeText(globalScript);
				}
				else
				{
					text.text = string.Empty;
				}

				// Unavailable events show icon 209 with the button's own tooltip disabled, and a
				// custom tooltip is written while the panel is hovered.
				if (!CheckEventAvailability(player))                                         
				{
					m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(209);
					m_eventsPanels[i].GetComponentInChildren<IconButtonController>().m_disabledTooltips = true;

					if (m_eventsPanels[i].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
					{
						// If insurance has not unlocked events and no campaign script is running,
						// the tooltip says events are locked by insurance. Otherwise it lists the
						// departments that match the event, from GetNeededDepartments.
						if (!InsuranceManager.Instance.m_state.m_eventsUnlocked && !GlobalScriptManager.GetInstance().HasCampaignScript())
						{
							if (TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null)
							{
								TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_EVENTS_LOCKED_INSURANCE");
							}
						}
						else
						{
							TooltipManager.Instance.GetTooltipComponent<TooltipEvents>().UpdateData(player.DatabaseID.ToString(),
						                                                                       StringTable.GetInstance().GetLocalizedText("TOOLTIP_EVENTS_LOCKED", GetNeededDepartments(player)));
						}
					}
				}
				else
				{
					// While no event runs, each available button shows its entry's icon. Once any
					// event is running, every available button shows icon 382 instead.
					if (GlobalScriptManager.GetInstance().GetEventCount() == 0)
					{
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(player.IconIndex);
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().m_disabledTooltips = false;
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetTextLocID(player.DatabaseID.ToString(), false);
					}
					else
					{
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(382);
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().m_disabledTooltips = false;
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetTextLocID(player.DatabaseID.ToString(), false);
					}
				}
			}

			//random event logic
			if (m_state.m_randomEventTrigger && m_state.m_randomEventTriggerTime < DayTime.Instance.GetDayTimeHours() && !m_state.m_randomEventTriggered && GlobalScriptManager.GetInstance().GetEventCount() == 0 && m_state.m_randomEventCooldownTime < DayTime.Instance.GetDayTimeHours())
			{
				// The flag is set before choosing, so the random event fires at most once per roll
				// in RandomEventCheck, even when no event qualifies. It also requires a rolled
				// trigger, a day hour past both the trigger time and the cooldown, and no running
				// event.
				m_state.m_randomEventTriggered = true;

				ChooseRandomEvent(tutorialEvents);

				if (m_state.m_randomEvent != null)
				{
					// The notification text is the localized description of the chosen variation.
					m_state.m_randomEventNotification = true;

					NotificationManager.GetInstance().AddMessage(null, "NOTIF_RANDOM_EVENT_START", StringTable.GetInstance().GetLocalizedText(m_state.m_randomEvent.m_variations[m_state.m_randomEventVariant].DescriptionLocID), string.Empty, string.Empty, 
							                     889, 0, 0, 0, null, m_state.m_randomEvent.SoundEventRef.XmlID);
				}
				else
				{
					// The failure notice is skipped when the hospital has an emergency night
					// clinic.
					if (!Hospital.Instance.HasEmergencyNightClinic())
					{
						NotificationManager.GetInstance().AddMessage(null, "NOTIF_RANDOM_EVENT_FAILED_START", string.Empty, string.Empty, string.Empty, 
						                     889, 0, 0, 0, null, null);
					}
				}
			}
		}
		
		//objectives UI
		m_objectivesPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_objectivesPanel.GetComponent<RectTransform>().anchoredPosition.x, -200.0f);
		// Counts the global event so that the objectives panel appears even when there are no
		// objectives or requirements.
		int globalEventAdd = WorldEventManager.Instance.m_state.m_globalEvent != null ? 1 : 0;
		// Uses the same visibility rules as the events bar, plus at least one thing to list.
		m_objectivesPanel.SetActive(m_state.m_uiElementsVisible[TutorialUIElements.EventsAndObjectives] && (objectivesCount + insuranceRequirementsCount + globalEventAdd) > 0 && (int)GameModePanelController.Instance.m_UILevel < 2 &&
		                            (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE));
		
		//update objectives from campaign missions
		for (int i = 0; i < objectivesCount; ++i)
		{
			// Campaign objective panels show the objective text and its percent, icon 186 when
			// completed and 32 otherwise. They are placed at y = 58 - 48*i, so panel 2 sits at
			// -38.
			GlobalScriptObjective globalScriptObjective = GlobalScriptManager.GetInstance().GetObjective(i);
			
			Text objectiveText = m_objectivePanels[i].GetComponentInChildren<Text>();
			
			objectiveText.text = globalScriptObjective.GetText() + "\n" + globalScriptObjective.GetProgressPercent() + "%";
			
			m_objectivePanels[i].GetComponentInChildren<IconController>().SetIcon(globalScriptObjective.IsCompleted() ? 186 : 32);
			
			m_objectivePanels[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 58 - 48 * i);
		}
		
		//unpdate objectives from insurance requirements
		int totalInsuranceAdded = 0;
		// Insurance panels follow the campaign ones. Each sits at 34 - 48 * (its overall index)
		// minus the extra height of the wrapped insurance panels above it.
		for (int i = 0; i < insuranceRequirementsCount; ++i)
		{
			GameDBInsuranceCompanyRequirement requirement = InsuranceManager.Instance.GetObjectiveRequirement(i);
			
			Text objectiveText = m_objectivePanels[i + objectivesCount].GetComponentInChildren<Text>();
			objectiveText.text = InsuranceCompany.GetRequirementLocalizedText(requirement);
			// preferredHeight is measured after this frame's text is set. Heights come from the
			// prefab rather than the live panel, so resizing every frame never adds up.
			float textHeight = objectiveText.preferredHeight;
			float panelHeight = m_objectivePanelPrefab.GetComponent<RectTransform>().sizeDelta.y;
			float textBoxHeight = m_objectivePanelPrefab.GetComponentInChildren<Text>().GetComponent<RectTransform>().sizeDelta.y;

			// Text taller than 45 units counts as wrapped. The text box and the panel then both
			// grow by OBJECTIVE_VARIABLE_SIZE_CONSTANT.
			if (textHeight > 45.0f)
			{
				objectiveText.GetComponent<RectTransform>().sizeDelta = new Vector2(objectiveText.GetComponent<RectTransform>().sizeDelta.x, textBoxHeight + OBJECTIVE_VARIABLE_SIZE_CONSTANT);
				m_objectivePanels[i + objectivesCount].GetComponent<Transform>().GetComponent<RectTransform>().sizeDelta = new Vector2(m_objectivePanels[i + objectivesCount].GetComponent<RectTransform>().sizeDelta.x, panelHeight + OBJECTIVE_VARIABLE_SIZE_CONSTANT);
			}
			else
			{
				objectiveText.GetComponent<RectTransform>().sizeDelta = new Vector2(objectiveText.GetComponent<RectTransform>().sizeDelta.x, textBoxHeight);
				m_objectivePanels[i + objectivesCount].GetComponent<Transform>().GetComponent<RectTransform>().sizeDelta = new Vector2(m_objectivePanels[i + objectivesCount].GetComponent<RectTransform>().sizeDelta.x, panelHeight);
			}

			// Insurance panels use the company's icon index offset by 3.
			m_objectivePanels[i + objectivesCount].GetComponentInChildren<IconController>().SetIcon(InsuranceManager.Instance.GetInsuranceCompanyIcon(i) + 3);
			// With 1 objective and 2 requirements where the first wraps, the first sits at 34 - 48
			// = -14 and the second at 34 - 96 - 20 = -82.
			m_objectivePanels[i + objectivesCount].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 34 - 48 * (i + objectivesCount) - totalInsuranceAdded);

			// Added only after this panel is placed, so a wrapped panel pushes down only the
			// panels after it.
			if (textHeight > 45.0f)
			{
				totalInsuranceAdded += OBJECTIVE_VARIABLE_SIZE_CONSTANT;
			}
		}

		//update global event objective
		m_globalEventPanel.SetActive(WorldEventManager.Instance.m_state.m_globalEvent != null);

		// The global event panel goes below every objective and requirement, 20 units lower still.
		// With 1 objective and 1 unwrapped requirement, that is 34 - 96 - 0 - 20 = -82.
		if (WorldEventManager.Instance.m_state.m_globalEvent != null)
		{
			Text objectiveText = m_globalEventPanel.GetComponentInChildren<Text>();
			// Measured before this frame's text is assigned below, so the size choice follows the
			// text from the previous frame.
			float textHeight = objectiveText.preferredHeight;
			
			m_globalEventPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 34 - 48 * (insuranceRequirementsCount + objectivesCount) - totalInsuranceAdded - OBJECTIVE_VARIABLE_SIZE_CONSTANT);

			// The department-specific modifier adds the localized department name as a second
			// format argument. Both branches show the absolute percent and append the days left.
			if (WorldEventManager.Instance.m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT)
			{
				objectiveText.text = StringTable.GetInstance().GetLocalizedText(WorldEventManager.Instance.m_state.m_globalEvent.Entry.DatabaseID.ToString(),
				                                                                       Math.Abs(WorldEventManager.Instance.m_state.m_parameterPercent).ToString(), 
				                                                                       StringTable.GetInstance().GetLocalizedText(WorldEventManager.Instance.m_state.m_departmentType.Entry)) + 
																					   "\n" + StringTable.GetInstance().GetLocalizedText("DAYS_LEFT") + WorldEventManager.Instance.m_state.m_daysLeft;
			}
			else
			{
				objectiveText.text = StringTable.GetInstance().GetLocalizedText(WorldEventManager.Instance.m_state.m_globalEvent.Entry.DatabaseID.ToString(), 
				                                                                Math.Abs(WorldEventManager.Instance.m_state.m_parameterPercent).ToString()) + "\n" + StringTable.GetInstance().GetLocalizedText("DAYS_LEFT") + WorldEventManager.Instance.m_state.m_daysLeft;
			}

			m_globalEventPanel.GetComponentInChildren<IconController>().SetIcon(WorldEventManager.Instance.m_state.m_globalEvent.Entry.IconIndex);

			// Fixed sizes keep the panel 18 units taller than its text: 60 and 78 when wrapped, 40
			// and 58 otherwise.
			if (textHeight > 45.0f)
			{
				objectiveText.GetComponent<RectTransform>().sizeDelta = new Vector2(objectiveText.GetComponent<RectTransform>().sizeDelta.x, 60);
				m_globalEventPanel.GetComponent<Transform>().GetComponent<RectTransform>().sizeDelta = new Vector2(m_globalEventPanel.GetComponent<RectTransform>().sizeDelta.x, 78);
			}
			else
			{
				objectiveText.GetComponent<RectTransform>().sizeDelta = new Vector2(objectiveText.GetComponent<RectTransform>().sizeDelta.x, 40);
				m_globalEventPanel.GetComponent<Transform>().GetComponent<RectTransform>().sizeDelta = new Vector2(m_globalEventPanel.GetComponent<RectTransform>().sizeDelta.x, 58);
			}
		}

		// Runs after the panels, followed by the in-game tutorial page and then the F1 check.
		UpdateScriptedTutorialMessage();

		UpdateIngameTutorialUI();

		UpdateKeyboard();

		// Cleared last, so a m_dirty set during this frame's steps is lost and one set before the
		// frame causes exactly one rebuild.
		m_dirty = false;
	}

	/// <summary>
	/// F1 acts like clicking the in-game tutorial button.
	/// </summary>
	public void UpdateKeyboard()
	{
		if(Input.GetKeyDown(KeyCode.F1))
		{
			OnInGameTutorialClicked();
		}
	}

	/// <summary>
	/// Types the message: each frame the counter grows by TEXT_SPEED and the box shows the plain
	/// text up to the first space at or after the counter, so a word is never cut. For "Hello brave
	/// world" (17 characters), the box shows "Hello", then "Hello brave", then the whole plain text
	/// at counter 15, and from counter 20 the full formatted text.
	/// </summary>
	void UpdateScriptedTutorialMessage()
	{
		if (!string.IsNullOrEmpty(m_state.m_currentMessageLocID))
		{
			m_state.m_currentMessageCharacterCounter += TEXT_SPEED;
			
			if (m_unformattedTutorialText.Length > m_state.m_currentMessageCharacterCounter)
			{
				int startIndex = Math.Min(m_unformattedTutorialText.Length, m_state.m_currentMessageCharacterCounter);
				int index = m_unformattedTutorialText.IndexOf(" ", startIndex);
				m_tutorialTextBox.GetComponentInChildren<Text>().text = m_unformattedTutorialText.Substring(0, (index != -1) ? index : m_unformattedTutorialText.Length);
			}
			else
			{
				// Once the counter passes the plain text's length, the real localized string with
				// its tags is shown, including its parameter when one was given.
				if (string.IsNullOrEmpty(m_state.m_currentMessageParameter))
				{
					m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_state.m_currentMessageLocID);
				}
				else
				{
					m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_state.m_currentMessageLocID, m_state.m_currentMessageParameter);
				}
			}
		}
	}

	/// <summary>
	/// Called every frame. It shows the current page's icon, text and highlighted element, and
	/// switches the next button's label to Done on the last page.
	/// </summary>
	void UpdateIngameTutorialUI()
	{
		m_ingameTutorialTextBox.SetActive(m_state.m_ingameTutorial != null);
		
		if(m_state.m_ingameTutorial != null)
		{
			// The hiring event is raised on every frame that this tutorial stays open, not just
			// once.
			if(m_state.m_ingameTutorial.Entry.DatabaseID.ToString() == "INGAME_TUTORIAL_HIRING")
			{
				GlobalEvent ev = new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED };
				GlobalEventManager.Instance.OnGlobalEvent(ev);
			}
			
			int pageCount = m_state.m_ingameTutorial.Entry.Pages.Length;
			// m_state.m_ingameTutorialPage must be within the page array; the Next and Previous
			// handlers keep it in range.
			GameDBIngameTutorialPage tutorialPage = m_state.m_ingameTutorial.Entry.Pages[m_state.m_ingameTutorialPage];
			
			m_ingameTutorialTextBoxIcon.GetComponent<IconController>().SetIcon(tutorialPage.IconIndex);
			m_ingameTutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(tutorialPage.TextLocID);

			// Enum.Parse throws when the page's TutorialUIItemID is not a TutorialUIElements name,
			// so each page needs a valid name, such as None when nothing is highlighted.
			TutorialUIElements element = (TutorialUIElements)Enum.Parse(typeof(TutorialUIElements), tutorialPage.TutorialUIItemID);
			
			if (element != TutorialUIElements.None)
			{
				// ShowUIElement also writes the element as visible into m_state, so the highlight
				// stays visible in saved state until HideCurrentElement hides it.
				ShowUIElement(element);
				// The highlight color is written to the element's Image and is not reset when the
				// element is hidden.
				ChangeIElementColor(element, UISettings.Instance.TUTORIAL_COLOR_INFO);
			}
			
			m_ingameTutorialTextBoxPreviousButton.SetActive(m_state.m_ingameTutorialPage > 0);
			
			m_ingameTutorialTextBoxNextButton.GetComponentInChildren<Text>().text = (m_state.m_ingameTutorialPage == pageCount - 1) ? StringTable.GetInstance().GetLocalizedText("BUTTON_DONE") : StringTable.GetInstance().GetLocalizedText("BUTTON_NEXT");
		}
	}

	/// <summary>
	/// Reads the page at the current index, so it must be called before that index changes; the
	/// Next, Previous and Close handlers all keep this order.
	/// </summary>
	public void HideCurrentElement()
	{
		if(m_state.m_ingameTutorial != null)
		{
			GameDBIngameTutorialPage tutorialPage = m_state.m_ingameTutorial.Entry.Pages[m_state.m_ingameTutorialPage];
			
			TutorialUIElements element = (TutorialUIElements)Enum.Parse(typeof(TutorialUIElements), tutorialPage.TutorialUIItemID);
			
			if (element != TutorialUIElements.None)
			{
				HideUIElement(element);
			}
		}
	}
	
	/// <summary>
	/// Drops all tutorial progress and reapplies the empty state, hiding every mapped element that
	/// the new state does not mark visible.
	/// </summary>
	public void Reset()
	{
		m_state = new TutorialControllerPersistentData();
		UpdateUI();
	}
	
	/// <summary>
	/// Adopts a loaded state, then reapplies every element and the text box through UpdateUI.
	/// </summary>
	public void SetPersistentData(TutorialControllerPersistentData state)
	{
		m_state = state;

		//evaluate states of important gui elements. If they are not valid just reassign them to be shown instead of hidden.
		TutorialUIElements[] elements = new []{TutorialUIElements.StandardUIGameModePanel, TutorialUIElements.StandardUIGameTimePanel, TutorialUIElements.EventsAndObjectives, TutorialUIElements.Schedules};

		// Only missing keys are added; a key saved as hidden stays hidden.
		for (int i = 0; i < elements.Length; ++i)
		{
			if (!m_state.m_uiElementsVisible.ContainsKey(elements[i]))
			{
				m_state.m_uiElementsVisible.Put(elements[i], true);
			}
		}

		UpdateUI();
	}

	/// <summary>
	/// Truncates the remaining hours to whole minutes, then splits them. For example, 2.75 hours
	/// becomes 165 minutes, shown as "2:45".
	/// </summary>
	string GetTimeText(GlobalScript globalScript)
	{
		float globalFloat = globalScript.GetRemainingTimeHours();
		
		int minutes = (int)(globalFloat * 60) % 60;
		
		int hours = (int)(globalFloat * 60) / 60;
		
		return string.Format("{0}:{1:00}", hours, minutes);
	}
	
	/// <summary>
	/// Builds an objective panel pinned by its top-left corner. Index -1 marks the global event
	/// panel, which gets no click handler and is not added to m_objectivePanels.
	/// </summary>
	GameObject CreateObjectivePanel(int index, bool fromInsurance)
	{
		GameObject objectivePanel = Instantiate(m_objectivePanelPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		objectivePanel.transform.SetParent(m_objectivesPanel.transform, false);
		objectivePanel.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
		objectivePanel.GetComponent<RectTransform>().position = new Vector3(0.0f, 0.0f, 0.0f);
		// This starting position is overwritten by the layout code in Update on the same frame.
		objectivePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -48 * index);
		objectivePanel.AddComponent<HoverTooltipDelay>();
		objectivePanel.SetActive(true);

		if (index != -1)
		{
			objectivePanel.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				// A campaign objective opens the patients table filtered to its script's
				// characters. An insurance panel opens the hospital management insurance tab,
				// playing the open sound only when that window was closed.
				if (!fromInsurance)
				{
					m_patientsTable.SetActive(true);
					GlobalScript globalScript = GlobalScriptManager.GetInstance().GetScriptForObjective(index);
					m_patientsTable.GetComponent<PatientsTable>().SetFilter(globalScript.m_stateData.m_characters);
				}
				else
				{
					if(!HospitalManagementPanelController.Instance.gameObject.activeSelf)
					{
						UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
					}
					
					HospitalManagementPanelController.Instance.gameObject.SetActive(true);
					HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);
				}
			});

			m_objectivePanels.Add(objectivePanel);
		}

		return objectivePanel;
	}

	/// <summary>
	/// Event buttons run left to right at x = 70 + 40*index, so index 3 sits at 190.
	/// </summary>
	void CreateEventPanel(int index)
	{
		GameObject eventPanel = Instantiate(m_eventPanelPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		eventPanel.transform.SetParent(m_eventsPanel.transform, false);
		eventPanel.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
		eventPanel.GetComponent<RectTransform>().position = new Vector3(0.0f, 0.0f, 0.0f);
		eventPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(70 + 40 * index, 5);
		eventPanel.AddComponent<HoverTooltipDelay>();
		eventPanel.SetActive(true);

		eventPanel.GetComponentInChildren<IconButtonController>().m_disabledTooltips = true;
		eventPanel.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
		{
			// The entry is read again from the database at click time, by the index captured when
			// the panel was built.
			GameDBEvent eventType = Database.Instance.GetEntries<GameDBEvent>()[index];
			
			bool eventAvailable = CheckEventAvailability(eventType);
			
			// An event starts only when none is running and this one is available; a developer
			// build skips both checks.
			if ((GlobalScriptManager.GetInstance().GetEventCount() == 0 && eventAvailable) | DebugControllerEngine.DEVELOPER_BUILD)
			{
				GlobalScript script = SolrelixEntityFactory.InstantiateGlobalScript(eventType);
				script.Activate();
			}
		});

		m_eventsPanels.Add(eventPanel);
	}

	/// <summary>
	/// Reapplies the visibility saved in m_state to every mapped element, then restores or hides
	/// the scripted text box.
	/// </summary>
	public void UpdateUI()
	{
		foreach (TutorialUIElements element in m_uiElements.Keys)
		{
			if (m_state.m_uiElementsVisible[element])
			{
				ShowUIElement(element);
			}
			else
			{
				HideUIElement(element);
			}
		}

		if (!string.IsNullOrEmpty(m_state.m_currentMessageLocID))
		{
			// The message is restored through the icon overload, which restarts typing from the
			// beginning and plays the open sound again.
			ShowTextBox(m_state.m_currentMessageLocID, m_state.m_currentMessageIconID, m_state.m_currentMessageNextButton);
		}
		else
		{
			HideTextBox();
		}
	}

	/// <summary>
	/// Records the message in m_state so that UpdateUI can restore it. It also resets the typing
	/// counter so the text types out from the start, and strips the rich-text tags for the typing
	/// effect.
	/// </summary>
	public void ShowTextBox(string textLocID, int iconID = 384, bool showNextButton = true, string parameter = "")
	{
		m_state.m_currentMessageLocID = textLocID;
		m_state.m_currentMessageIconID = iconID;
		m_state.m_currentMessageNextButton = showNextButton;
		m_state.m_currentMessageCharacterCounter = 0;
		m_state.m_currentMessageParameter = parameter;
		m_tutorialTextBoxIcon.GetComponentInChildren<IconController>().SetIcon(iconID);
		m_tutorialTextBoxPortrait.SetActive(false);
		m_tutorialTextBoxName.SetActive(false);
		m_tutorialTextBoxIcon.SetActive(true);
		m_tutorialTextBoxNextButton.SetActive(showNextButton);
		m_tutorialTextBox.SetActive(true);
		if (string.IsNullOrEmpty(m_state.m_currentMessageParameter))
		{
			m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
		}
		else
		{
			m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID, m_state.m_currentMessageParameter).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
		}
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
	}

	/// <summary>
	/// The DLC tutorial's form: the text with the default icon. The scene gives the box one place
	/// only, so position does not move it.
	/// </summary>
	public void ShowTextBox(string textLocID, TutorialTextBoxPosition position, bool showNextButton = true)
	{
		// Uses the default icon 384 and the next-button choice given; position is ignored.
		ShowTextBox(textLocID, 384, showNextButton);
	}

	/// <summary>
	/// Shows the character's portrait from its PortraitManager slot and its full name instead of an
	/// icon. The character needs a CharacterPersonalInfoComponent. This overload leaves the icon ID
	/// and the parameter in m_state unchanged.
	/// </summary>
	public void ShowTextBox(string textLocID, Entity character, bool showNextButton)
	{
		m_state.m_currentMessageLocID = textLocID;
		m_state.m_currentMessageNextButton = showNextButton;
		m_state.m_currentMessageCharacterCounter = 0;
		// The full text is set at once, but UpdateScriptedTutorialMessage then restarts it from
		// the plain text on the next frame, because the counter is reset to 0.
		m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(textLocID);
		m_tutorialTextBoxName.GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		m_tutorialTextBoxIcon.SetActive(false);
		m_tutorialTextBoxPortrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
		m_tutorialTextBoxPortrait.SetActive(true);
		m_tutorialTextBoxName.SetActive(true);
		m_tutorialTextBoxIcon.SetActive(false);
		m_tutorialTextBoxNextButton.SetActive(showNextButton);
		m_tutorialTextBox.SetActive(true);
		m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
	}

	/// <summary>
	/// Clearing the loc ID stops the typing loop and makes UpdateUI keep the box hidden; -1 marks
	/// that no icon is stored.
	/// </summary>
	public void HideTextBox()
	{
		m_state.m_currentMessageLocID = string.Empty;
		m_state.m_currentMessageIconID = -1;
		m_state.m_currentMessageNextButton = false;
		m_tutorialTextBox.SetActive(false);
	}

	/// <summary>
	/// Visibility is recorded in m_state before the object is touched, so an unassigned object
	/// still counts as visible for IsUIElementHidden and for saving.
	/// </summary>
	public void ShowUIElement(TutorialUIElements element)
	{
		m_state.m_uiElementsVisible.Put(element, true);

		if (m_uiElements[element] != null)
		{
			m_uiElements[element].SetActive(true);
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to " + element);
		}
	}

	/// <summary>
	/// Returns null and logs a warning when the key's field was left unassigned.
	/// </summary>
	public GameObject GetUIElement(TutorialUIElements element)
	{
		if (m_uiElements[element] != null)
		{
			return m_uiElements[element];
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to " + element);
		}
		return null;
	}
	
	/// <summary>
	/// The object itself must carry an Image component, because the color is set on it directly.
	/// </summary>
	public void ChangeIElementColor(TutorialUIElements element, Color color)
	{
		if (m_uiElements[element] != null)
		{
			m_uiElements[element].GetComponent<Image>().color = color;
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to " + element);
		}
	}
	
	/// <summary>
	/// Records the element as hidden even when its object is unassigned.
	/// </summary>
	public void HideUIElement(TutorialUIElements element)
	{
		m_state.m_uiElementsVisible.Put(element, false);

		if (m_uiElements[element] != null)
		{
			m_uiElements[element].SetActive(false);
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to " + element);
		}
	}

	/// <summary>
	/// Reads the visibility that was recorded, not the object's actual active state.
	/// </summary>
	public bool IsUIElementHidden(TutorialUIElements element)
	{
		return !m_state.m_uiElementsVisible[element];
	}

	/// <summary>
	/// Pausing always mutes sound. Unpausing resumes it only when the product of both time
	/// multipliers is above zero, so a game that is already paused stays muted.
	/// </summary>
	public void SetPaused(bool paused)
	{
		m_state.m_pausedByTutorial = paused;
		
		if (paused)
		{
			SoundEngine.Instance.SetPaused(true);
		}
		else if (GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI > 0)
		{
			SoundEngine.Instance.SetPaused(false);
		}
	}
	
	public bool IsPaused()
	{
		return m_state.m_pausedByTutorial;
	}
	
	/// <summary>
	/// Does nothing unless insurance has unlocked random events and the debug setting does not
	/// disable them. Otherwise it resets the cooldown and the fired flag and rolls again.
	/// </summary>
	public void RandomEventCheck()
	{
		if (InsuranceManager.Instance.m_state.m_randomEventsUnlocked && !SettingsManager.Instance.m_debugSettings.m_disableRandomEvents.m_value)
		{
			//regenerate event probability
			m_state.m_randomEventCooldownTime = 0;
			m_state.m_randomEventTriggered = false;
			// Random.Range with integers returns 0 to 99, so a probability of 30 triggers on 30 of
			// 100 values.
			m_state.m_randomEventTrigger = UnityEngine.Random.Range(0, 100) < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_RANDOM_EVENT_PROBABILITY").Value;
			
			if (m_state.m_randomEventTrigger)
			{
				// The trigger hour is drawn between the start and end tweakables, and Update
				// compares it with the current day hour.
				m_state.m_randomEventTriggerTime = UnityEngine.Random.Range(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_RANDOM_EVENT_START_TIME_GENERATION").Value, Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_RANDOM_EVENT_END_TIME_GENERATION").Value);
			}
		}
	}

	/// <summary>
	/// Toggles the tutorial list. Opening it raises GAME_MODE_INGAME_TUTORIAL_CLICKED and sets icon
	/// 272; closing it sets icon 273.
	/// </summary>
	public void OnInGameTutorialClicked()
	{
		if (m_ingameTutorialListPanel.activeSelf)
		{
			m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(273);
		}
		else
		{
			GlobalEvent ev = new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_INGAME_TUTORIAL_CLICKED };
			GlobalEventManager.Instance.OnGlobalEvent(ev);
			m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(272);
		}
		m_ingameTutorialListPanel.SetActive(!m_ingameTutorialListPanel.activeSelf);
	}

	/// <summary>
	/// Requires events to be unlocked by insurance, a campaign script, or forceRandomEvent, plus a
	/// working emergency department. It also requires a department that matches one of the event's
	/// variations and reports itself event-functional. forceRandomEvent skips only the unlock
	/// check.
	/// </summary>
	public bool CheckEventAvailability(GameDBEvent eventType, bool forceRandomEvent = false)
	{
		if (InsuranceManager.Instance.m_state.m_eventsUnlocked || GlobalScriptManager.GetInstance().HasCampaignScript() || forceRandomEvent)
		{
			if (HasWorkingEmergency())
			{
				foreach (Department department in Hospital.Instance.m_departments)
				{
					if (department != null && CheckEventDepartment(department, eventType) && department.IsDepartmentEventFunctional())
					{
						return true;
					}
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Emergency counts as working only if it exists, accepts both outpatients and inpatients, and
	/// is not closed.
	/// </summary>
	public bool HasWorkingEmergency()
	{
		Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
		
		if (emergency != null && emergency.AcceptsOutpatients() && emergency.AcceptsInpatients() && !emergency.IsClosed())
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Builds the tooltip list of hospital departments that match the event, with the mandatory
	/// note added to the first one only. Two matches give "\n- A&lt;note&gt;\n- B\n"; no match
	/// gives just "\n".
	/// </summary>
	public string GetNeededDepartments(GameDBEvent eventType)
	{
		int counter = 0;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append("\n");

		foreach (Department department in Hospital.Instance.m_departments)
		{
			if (department != null && CheckEventDepartment(department, eventType))
			{
				sb.Append("- ");
				sb.Append(StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry));

				if (counter == 0)
				{
					sb.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_EVENTS_MANDATORY"));
				}

				sb.Append("\n");
				++counter;
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// True when the department's type appears in the required list of any variation.
	/// </summary>
	public bool CheckEventDepartment(Department department, GameDBEvent eventType)
	{
		for (int j = 0; j < eventType.m_variations.Count; ++j)
		{
			GameDBDepartment dep;
			foreach (DatabaseEntryRef<GameDBDepartment> depRef in eventType.m_variations[j].RequiredDepartmentTypeList)
			{
				// The ref is assigned to a GameDBDepartment through the ref type's own conversion
				// before the types are compared.
				dep = depRef;
				if (department.m_departmentPersistentData.m_departmentType == dep)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns, in ascending order and without repeats, the indices of the variations that have a
	/// required department present in the hospital with a non-null EventFunctionalDepartment.
	/// </summary>
	public List<int> ChooseEventVariants(GameDBEvent eventType)
	{
		List<int> validVariants = new List<int>();

		for (int j = 0; j < eventType.m_variations.Count; ++j)
		{
			foreach (Department department in Hospital.Instance.m_departments)
			{
				if (department != null && department.EventFunctionalDepartment() != null)
				{
					GameDBDepartment dep;
					foreach (DatabaseEntryRef<GameDBDepartment> depRef in eventType.m_variations[j].RequiredDepartmentTypeList)
					{
						dep = depRef;
						
						if (department.m_departmentPersistentData.m_departmentType == dep && !validVariants.Contains(j))
						{
							validVariants.Add(j);
						}
					}
				}
			}
		}

		return validVariants;
	}

	/// <summary>
	/// Keeps only the conditions whose department type matches a hospital department with a
	/// non-null EventFunctionalDepartment. The result follows department order, and a condition
	/// appears once for each matching department.
	/// </summary>
	public List<GameDBMedicalCondition> SortAvailableMedicalConditions(List<GameDBMedicalCondition> availableMedicalConditions)
	{
		List<GameDBMedicalCondition> functionalMedicalConditions = new List<GameDBMedicalCondition>();

		foreach (Department department in Hospital.Instance.m_departments)
		{
			if (department != null && department.EventFunctionalDepartment() != null)
			{
				foreach (GameDBMedicalCondition medicalCondition in availableMedicalConditions)
				{
					if(department.m_departmentPersistentData.m_departmentType == medicalCondition.DepartmentRef.Entry)
					{
						functionalMedicalConditions.Add(medicalCondition);
					}
				}
			}
		}

		return functionalMedicalConditions;
	}

	/// <summary>
	/// Picks an event uniformly from those available with forceRandomEvent, then a variation
	/// uniformly from ChooseEventVariants. If no event qualifies, m_state.m_randomEvent is set to
	/// null, and Update then sends the failure notice.
	/// </summary>
	public void ChooseRandomEvent(GameDBEvent[] events)
	{
		List<GameDBEvent> validEvents = new List<GameDBEvent>();

		for (int i = 0; i < events.Length; ++i)
		{
			GameDBEvent eventType = events[i];

			if (CheckEventAvailability(eventType, true))
			{
				validEvents.Add(eventType);
			}
		}

		if (validEvents.Count > 0)
		{
			m_state.m_randomEvent = validEvents[UnityEngine.Random.Range(0, validEvents.Count)];

			List<int> validEventVariants = ChooseEventVariants(m_state.m_randomEvent);
			m_state.m_randomEventVariant = validEventVariants[UnityEngine.Random.Range(0, validEventVariants.Count)];
		}
		else
		{
			m_state.m_randomEvent = null;
		}
	}
}
