/*
 * Keeps a department management window in a Unity UI in step with the hospital's active
 * department. Update waits until streaming assets and icons are ready, runs Init once to wire
 * button delegates and build the fixed staff rows, and then refreshes statistics, staff counts,
 * validity icons, room buttons, certainty buttons and tooltips. Room buttons are destroyed and
 * rebuilt only when the active department differs from the one stored in m_department at the end
 * of the previous refresh; otherwise they are only relabelled. CreateRoomButtons and
 * UpdateRoomButtons walk the same filtered requirement order, so list positions match
 * requirements. Each Show*Tooltip method fills the shared tooltip component while its hovered
 * element asks for a tooltip.
 */
using System.Collections.Generic;
using System.Text;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DepartmentManagementLogisticsHybridController : MonoBehaviour
{
    /// <summary>
    /// The public GameObject fields are read here but never assigned, and none is null-checked.
    /// Each must therefore reference a live object before the first Update that gets past the
    /// readiness check, or that Update throws.
    /// </summary>
    public GameObject m_dressCodeButton;

    public GameObject m_closeDepartmentButton;

    public GameObject m_openSurgeriesTableButton;

    /// <summary>
    /// Only activated by the close-department handler in Init when the department is open. The
    /// actual closing is left to whatever that panel does.
    /// </summary>
    public GameObject m_confirmCloseDepartmentPanel;

    public GameObject m_statisticsPanel;

    public GameObject m_dressCodePanel;

    public GameObject m_roomPanelClinic;

    public GameObject m_roomPanelClinicShared;

    public GameObject m_roomPanelHospitalization;

    public GameObject m_roomPanelHospitalizationShared;

    /// <summary>
    /// Each locked-text object is shown in place of the matching room panel's buttons whenever the
    /// department, or for the hospitalization pair its hospitalization part, is locked at a
    /// department change.
    /// </summary>
    public GameObject m_roomsLockedClinicText;

    public GameObject m_roomsLockedClinicSharedText;

    public GameObject m_roomsLockedHospitalizationText;

    public GameObject m_roomsLockedHospitalizationSharedText;

    public GameObject m_panelClinic;

    public GameObject m_staffClinicPanel;

    public GameObject m_staffClinicPanelNight;

    public GameObject m_patientsGaugeWaiting;

    public GameObject m_patientsGaugeNormal;

    public GameObject m_patientsGaugeHigh;

    public GameObject m_patientsGaugeDead;

    /// <summary>
    /// The private segment fields stay null until Init runs the Create*StaffSegments methods. The
    /// Update* methods dereference them without checks, so they rely on Init having finished.
    /// </summary>
    private GameObject m_staffClinicSegmentDoctors;

    private GameObject m_staffClinicSegmentReceptionist;

    private GameObject m_staffClinicSegmentLab;

    private GameObject m_staffClinicSegmentJanitor;

    /// <summary>
    /// These are the night-shift copies of the clinic rows. They sit on m_staffClinicPanelNight at
    /// the same coordinates as the day rows.
    /// </summary>
    private GameObject m_staffClinicSegmentDoctorsNight;

    private GameObject m_staffClinicSegmentReceptionistNight;

    private GameObject m_staffClinicSegmentLabNight;

    private GameObject m_staffClinicSegmentJanitorNight;

    /// <summary>
    /// Both biohazard covers are active only while the database has no
    /// DLC_INFECTIOUS_DISEASES_ENABLED tweakable entry. Update re-evaluates this every frame.
    /// </summary>
    public GameObject m_buttonMarkBiohazardCover;

    public GameObject m_buttonMarkBiohazardCoverRight;

    public GameObject m_panelHospitalization;

    public GameObject m_staffHospitalizationPanel;

    /// <summary>
    /// Hospitalization rows are laid out in two columns, x = 30 and x = 150, with rows 25 units
    /// apart starting at y = -15. The layout methods move them each frame according to department
    /// type.
    /// </summary>
    private GameObject m_staffHospitalizationSegmentDoctors;

    private GameObject m_staffHospitalizationSegmentNurses;

    private GameObject m_staffHospitalizationSegmentCardioTech;

    private GameObject m_staffHospitalizationSegmentUSGTech;

    private GameObject m_staffHospitalizationSegmentSurgeons;

    private GameObject m_staffHospitalizationSegmentAnesthesiologists;

    private GameObject m_staffHospitalizationSegmentSurgeryNurses;

    private GameObject m_staffHospitalizationSegmentJanitorDay;

    private GameObject m_staffHospitalizationSegmentStretchers;

    /// <summary>
    /// This is the night hospitalization panel. Its rows mirror the day panel, except that no
    /// stretcher row is created for night.
    /// </summary>
    public GameObject m_staffHospitalizationPanelNight;

    private GameObject m_staffHospitalizationSegmentDoctorsNight;

    private GameObject m_staffHospitalizationSegmentNursesNight;

    private GameObject m_staffHospitalizationSegmentCardioTechNight;

    private GameObject m_staffHospitalizationSegmentUSGTechNight;

    private GameObject m_staffHospitalizationSegmentSurgeonsNight;

    private GameObject m_staffHospitalizationSegmentAnesthesiologistsNight;

    private GameObject m_staffHospitalizationSegmentSurgeryNursesNight;

    private GameObject m_staffHospitalizationSegmentJanitorNight;

    /// <summary>
    /// These are the certainty controls. UpdateCertaintyUI toggles them together and swaps their
    /// icons and sizes by the stored threshold band.
    /// </summary>
    public GameObject m_certaintyNotAvailable;

    public GameObject m_buttonCertaintyLow;

    public GameObject m_buttonCertaintyMedium;

    public GameObject m_buttonCertaintyHigh;

    public GameObject m_textCertainty;

    public GameObject m_panelStatistics;

    public GameObject m_panelBottom;

    public GameObject m_panelRight;

    /// <summary>
    /// This is the chief-doctor segment. UpdateEmployees fills its item 0 with the doctor's name,
    /// portrait and level, and AddSeletionListeners makes that item open the selection panel.
    /// </summary>
    public GameObject m_chiefDoctorSegmentStatic;

    public GameObject m_selectChiefDoctorPanel;

    /// <summary>
    /// Each validity icon shows one of two icons, checked or red warning. UpdateValidity picks the
    /// icon and, while the icon is hovered, the tooltip text.
    /// </summary>
    public GameObject m_validityIconDepartment;

    public GameObject m_validityIconClinicRooms;

    public GameObject m_validityIconClinicStaff;

    public GameObject m_validityIconHospitalization;

    public GameObject m_validityIconHospitalizationRooms;

    public GameObject m_validityIconHospitalizationStaff;

    public GameObject m_validityIconHospitalizationStaffNight;

    /// <summary>
    /// The patients-table button opens either the autopsy table or the patients table. The choice
    /// depends on the pathology check made at click time.
    /// </summary>
    public GameObject m_buttonTablePatients;

    public GameObject m_tablePatients;

    public GameObject m_buttonTableStaff;

    public GameObject m_buttonTableStaffClinic;

    public GameObject m_buttonTableStaffHospitalization;

    public GameObject m_buttonTableStaffHospitalizationNight;

    public GameObject m_tableStaff;

    public GameObject m_tableSurgeries;

    public GameObject m_tableAutopsies;

    /// <summary>
    /// These flags hold the chief-doctor and any-doctor state from the previous UpdateEmployees
    /// call. The segment is rebuilt only when either flag flips.
    /// </summary>
    private bool m_hasChiefDoctor;

    private bool m_hasAnyDoctor;

    /// <summary>
    /// Set by Update right after Init returns, so Init runs exactly once per component instance.
    /// </summary>
    private bool m_initialized;

    /// <summary>
    /// Both prefab buttons share the GoToPrefabs handler.
    /// </summary>
    public GameObject m_buttonPrefabsLeft;

    public GameObject m_buttonPrefabsRight;

    /// <summary>
    /// There are four button lists, one per (clinic, shared) combination of CreateRoomButtons and
    /// UpdateRoomButtons. Each list's order must match the filtered requirement order used by both
    /// methods.
    /// </summary>
    private List<GameObject> m_roomButtons;

    private List<GameObject> m_roomButtonsShared;

    private List<GameObject> m_roomButtonsHospitalization;

    private List<GameObject> m_roomButtonsHospitalizationShared;

    public GameObject m_controlAllPatientsButton;

    /// <summary>
    /// Stores the department the room buttons were last built for. Update compares it with the
    /// active department to decide whether to rebuild, and assigns it only after the whole refresh.
    /// </summary>
    private EntityIDPointer<Department> m_department;

    /// <summary>
    /// The right hospitalization column places row n at y = MARGIN_TOP - n * SPACING. For example,
    /// row 1 gives -15 - 25 = -40 and row 3 gives -90.
    /// </summary>
    private const int MARGIN_TOP = -15;

    private const int COLUMN1 = 30;

    private const int COLUMN2 = 150;

    private const int SPACING = 25;

    public DepartmentManagementLogisticsHybridController()
    {
    }

    /// <summary>
    /// Looks the key up in the StringTable singleton with an empty format-argument array. Every
    /// localized label and tooltip in this class goes through it.
    /// </summary>
    private static string Localize(string key)
    {
        return StringTable.GetInstance().GetLocalizedText(key, new string[0]);
    }

    /// <summary>
    /// Assumes the object has a RectTransform. Unity's GetComponent yields null otherwise, and the
    /// assignment then throws.
    /// </summary>
    private static void SetPosition(GameObject item, float x, float y)
    {
        item.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
    }

    /// <summary>
    /// Instantiates one row from the shared small icon-text-text prefab, attaches it under the
    /// panel and places it at the given anchored position.
    /// </summary>
    private GameObject CreateSegment(GameObject panel, float x, float y)
    {
        // The prefab is spawned at the origin, then parented with worldPositionStays false, so its
        // local transform comes from the prefab. SetPosition then overrides only the anchored
        // position.
        GameObject segment = UnityEngine.Object.Instantiate<GameObject>((GameObject)StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
        segment.transform.SetParent(panel.transform, false);
        SetPosition(segment, x, y);
        return segment;
    }

    /// <summary>
    /// Run once from Update after assets are ready. It instantiates prefabs from
    /// StreamingAssetManager and reads the active department without a null check, so it relies on
    /// one already existing.
    /// </summary>
    private void Init()
    {
        // The room-button lists are created here rather than in the constructor. Update's rebuild
        // and refresh code therefore depends on Init having run first.
        this.m_roomButtons = new List<GameObject>();
        this.m_roomButtonsShared = new List<GameObject>();
        this.m_roomButtonsHospitalization = new List<GameObject>();
        this.m_roomButtonsHospitalizationShared = new List<GameObject>();
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate = delegate()
        {
            this.m_dressCodePanel.SetActive(true);
            this.m_dressCodePanel.GetComponent<DraggablePanelController>().MoveToFront();
        };
        this.m_dressCodeButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate);
        // Acts as a toggle. A closed department is reopened, revalidated and given newly spawned
        // patients right away, while an open one only brings up the confirmation panel.
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate2 = delegate()
        {
            if (Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_closed)
            {
                Hospital.Instance.GetActiveDepartment().SetClosed(false);
                Hospital.Instance.GetActiveDepartment().Validate();
                InsuranceManager.Instance.SpawnPatients(true);
            }
            else
            {
                this.m_confirmCloseDepartmentPanel.SetActive(true);
            }
        };
        this.m_closeDepartmentButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate2);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate3 = delegate()
        {
            // Pathology counts as enabled when the tweakable entry merely exists; its value is not
            // read. The check runs at click time, so it follows the current active department.
            bool pathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (pathologyEnabled && Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType == (GameDBPointer<GameDBDepartment>)Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
            {
                this.m_tableAutopsies.SetActive(true);
                this.m_tableAutopsies.GetComponent<RectTransform>().SetSiblingIndex(this.m_tableSurgeries.transform.parent.childCount - 1);
            }
            else
            {
                // The filter is reset and the table refreshed before it is shown, so the table
                // opens unfiltered with current data. MoveToFront then raises it above other
                // draggable panels.
                this.m_tablePatients.GetComponent<PatientsTable>().ResetFilter();
                this.m_tablePatients.GetComponent<PatientsTable>().Update();
                this.m_tablePatients.SetActive(true);
                this.m_tablePatients.GetComponent<DraggablePanelController>().MoveToFront();
            }
        };
        this.m_buttonTablePatients.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate3);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate4 = delegate()
        {
            // The four staff-table buttons install identical handlers. Each marks the table
            // standalone, refreshes it, shows it and raises it.
            this.m_tableStaff.GetComponent<EmployeesTable>().SetStandlone();
            this.m_tableStaff.GetComponent<EmployeesTable>().Update();
            this.m_tableStaff.SetActive(true);
            this.m_tableStaff.GetComponent<DraggablePanelController>().MoveToFront();
        };
        this.m_buttonTableStaff.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate4);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate5 = delegate()
        {
            this.m_tableStaff.GetComponent<EmployeesTable>().SetStandlone();
            this.m_tableStaff.GetComponent<EmployeesTable>().Update();
            this.m_tableStaff.SetActive(true);
            this.m_tableStaff.GetComponent<DraggablePanelController>().MoveToFront();
        };
        this.m_buttonTableStaffClinic.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate5);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate6 = delegate()
        {
            this.m_tableStaff.GetComponent<EmployeesTable>().SetStandlone();
            this.m_tableStaff.GetComponent<EmployeesTable>().Update();
            this.m_tableStaff.SetActive(true);
            this.m_tableStaff.GetComponent<DraggablePanelController>().MoveToFront();
        };
        this.m_buttonTableStaffHospitalization.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate6);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate7 = delegate()
        {
            this.m_tableStaff.GetComponent<EmployeesTable>().SetStandlone();
            this.m_tableStaff.GetComponent<EmployeesTable>().Update();
            this.m_tableStaff.SetActive(true);
            this.m_tableStaff.GetComponent<DraggablePanelController>().MoveToFront();
        };
        this.m_buttonTableStaffHospitalizationNight.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate7);
        // The chief-doctor segment starts in layout 0 when no chief doctor is set and layout 1
        // otherwise. UpdateEmployees later keeps this in step.
        this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout((Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_chiefDoctor == (EntityIDPointer<Entity>)(Entity)null) ? 0 : 1, 1);
        this.m_chiefDoctorSegmentStatic.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_selectChiefDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(new SelectCharacterFloatingController.SelectCharacterDelegate(this.OnDoctorSelected));
        // Called here so the certainty buttons show the stored threshold before any click.
        this.UpdateCertaintyUI();
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate8 = delegate()
        {
            // The buttons store 0, 50 and 100. UpdateCertaintyUI's bands (below 33, below 66,
            // otherwise) map these to low, medium and high.
            this.SetCertainty(0);
        };
        this.m_buttonCertaintyLow.GetComponent<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate8);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate9 = delegate()
        {
            this.SetCertainty(50);
        };
        this.m_buttonCertaintyMedium.GetComponent<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate9);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate10 = delegate()
        {
            this.SetCertainty(100);
        };
        this.m_buttonCertaintyHigh.GetComponent<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate10);
        this.m_buttonPrefabsLeft.GetComponent<IconButtonController>().SetOnClickedDelegate(new IconButtonController.IconButtonOnClickDelegate(this.GoToPrefabs));
        this.m_buttonPrefabsRight.GetComponent<IconButtonController>().SetOnClickedDelegate(new IconButtonController.IconButtonOnClickDelegate(this.GoToPrefabs));
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate11 = delegate()
        {
            // Flips the department's all-patients-controlled flag. Update picks the button icon
            // from that flag on the next frame.
            Hospital.Instance.GetActiveDepartment().SetAllPatientsControlled(!Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_allPatientsControlled);
        };
        this.m_controlAllPatientsButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate11);
        IconButtonController.IconButtonOnClickDelegate iconButtonOnClickDelegate12 = delegate()
        {
            this.m_tableSurgeries.SetActive(true);
            this.m_tableSurgeries.GetComponent<RectTransform>().SetSiblingIndex(this.m_tableSurgeries.transform.parent.childCount - 1);
        };
        this.m_openSurgeriesTableButton.GetComponent<IconButtonController>().SetOnClickedDelegate(iconButtonOnClickDelegate12);
        // All four segment groups must exist before Update runs. For example, the day
        // hospitalization update also touches night rows such as NursesNight,
        // AnesthesiologistsNight and JanitorNight.
        this.CreateClinicStaffSegments();
        this.CreateClinicStaffSegmentsNight();
        this.CreateHospitalizationStaffSegments();
        this.CreateHospitalizationStaffSegmentsNight();
        this.AddSeletionListeners();
    }

    /// <summary>
    /// Switches the view to building floors and the game mode panel to building, then opens the
    /// department-prefab list for the active department's type.
    /// </summary>
    private void GoToPrefabs()
    {
        ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
        MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
        Department activeDepartment = Hospital.Instance.GetActiveDepartment();
        BuildingPanelController.Instance.SwitchToDepartmentPrefabs(activeDepartment.GetDepartmentType());
    }

    /// <summary>
    /// Places four rows at x = 40 and y = -15, -40, -65 and -90, each 25 apart. Tooltip hover
    /// tracking is added to each row's button, which the Update* methods poll through
    /// ShouldShowToolTip.
    /// </summary>
    private void CreateClinicStaffSegments()
    {
        this.m_staffClinicSegmentDoctors = this.CreateSegment(this.m_staffClinicPanel, 40f, -15f);
        this.m_staffClinicSegmentReceptionist = this.CreateSegment(this.m_staffClinicPanel, 40f, -40f);
        this.m_staffClinicSegmentLab = this.CreateSegment(this.m_staffClinicPanel, 40f, -65f);
        this.m_staffClinicSegmentJanitor = this.CreateSegment(this.m_staffClinicPanel, 40f, -90f);
        this.m_staffClinicSegmentDoctors.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentReceptionist.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentLab.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentJanitor.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }

    private void CreateClinicStaffSegmentsNight()
    {
        this.m_staffClinicSegmentDoctorsNight = this.CreateSegment(this.m_staffClinicPanelNight, 40f, -15f);
        this.m_staffClinicSegmentReceptionistNight = this.CreateSegment(this.m_staffClinicPanelNight, 40f, -40f);
        this.m_staffClinicSegmentLabNight = this.CreateSegment(this.m_staffClinicPanelNight, 40f, -65f);
        this.m_staffClinicSegmentJanitorNight = this.CreateSegment(this.m_staffClinicPanelNight, 40f, -90f);
        this.m_staffClinicSegmentDoctorsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentReceptionistNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentLabNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffClinicSegmentJanitorNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// Creates five left-column rows at x = 30, from y = -15 to -115, and four right-column rows at
    /// x = 150. The layout methods later hide or move rows per department type.
    /// </summary>
    private void CreateHospitalizationStaffSegments()
    {
        this.m_staffHospitalizationSegmentDoctors = this.CreateSegment(this.m_staffHospitalizationPanel, 30f, -15f);
        this.m_staffHospitalizationSegmentSurgeons = this.CreateSegment(this.m_staffHospitalizationPanel, 30f, -40f);
        this.m_staffHospitalizationSegmentAnesthesiologists = this.CreateSegment(this.m_staffHospitalizationPanel, 30f, -65f);
        this.m_staffHospitalizationSegmentNurses = this.CreateSegment(this.m_staffHospitalizationPanel, 30f, -90f);
        this.m_staffHospitalizationSegmentJanitorDay = this.CreateSegment(this.m_staffHospitalizationPanel, 30f, -115f);
        this.m_staffHospitalizationSegmentSurgeryNurses = this.CreateSegment(this.m_staffHospitalizationPanel, 150f, -15f);
        this.m_staffHospitalizationSegmentCardioTech = this.CreateSegment(this.m_staffHospitalizationPanel, 150f, -40f);
        this.m_staffHospitalizationSegmentUSGTech = this.CreateSegment(this.m_staffHospitalizationPanel, 150f, -65f);
        this.m_staffHospitalizationSegmentStretchers = this.CreateSegment(this.m_staffHospitalizationPanel, 150f, -90f);
        this.m_staffHospitalizationSegmentDoctors.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentNurses.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentCardioTech.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentUSGTech.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentSurgeons.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentAnesthesiologists.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentSurgeryNurses.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentStretchers.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentJanitorDay.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// Creates eight night rows, the day set without stretchers. Surgery nurses take the top right
    /// slot, and cardio and USG sit below it.
    /// </summary>
    private void CreateHospitalizationStaffSegmentsNight()
    {
        this.m_staffHospitalizationSegmentDoctorsNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 30f, -15f);
        this.m_staffHospitalizationSegmentSurgeonsNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 30f, -40f);
        this.m_staffHospitalizationSegmentAnesthesiologistsNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 30f, -65f);
        this.m_staffHospitalizationSegmentNursesNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 30f, -90f);
        this.m_staffHospitalizationSegmentJanitorNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 30f, -115f);
        this.m_staffHospitalizationSegmentSurgeryNursesNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 150f, -15f);
        this.m_staffHospitalizationSegmentCardioTechNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 150f, -40f);
        this.m_staffHospitalizationSegmentUSGTechNight = this.CreateSegment(this.m_staffHospitalizationPanelNight, 150f, -65f);
        this.m_staffHospitalizationSegmentDoctorsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentNursesNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentCardioTechNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentUSGTechNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentSurgeonsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentSurgeryNursesNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        this.m_staffHospitalizationSegmentJanitorNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// Unity calls this each frame. It does all the refreshing, because no code in this class
    /// responds to department or staff changes by events.
    /// </summary>
    public void Update()
    {
        // Nothing is touched until assets and icons are loaded. Init instantiates prefabs and the
        // updates resolve icons.
        if (!StreamingAssetManager.GetInstance().IsReady() || !IconManager.Instance.m_initialized)
        {
            return;
        }
        if (!this.m_initialized)
        {
            this.Init();
            this.m_initialized = true;
        }
        Department activeDepartment = Hospital.Instance.GetActiveDepartment();
        // Without an active department nothing is refreshed and m_department keeps its old value.
        // The next active department will then compare against that old value.
        if (activeDepartment == null)
        {
            return;
        }
        // Statistics are hidden for no-diagnosis departments. This repeats a choice UpdateLayout
        // makes only on department change, so it is enforced every frame.
        this.m_panelStatistics.SetActive(!activeDepartment.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses);
        this.m_statisticsPanel.GetComponent<StatisticsPanelController>().UpdateData(activeDepartment, StatisticsPanelControllerMode.PROFIT);
        this.m_buttonMarkBiohazardCover.SetActive(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") == null);
        this.m_buttonMarkBiohazardCoverRight.SetActive(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") == null);
        // Runs before the department-change block, so the chief-doctor segment is current even on
        // a frame that also rebuilds the rooms.
        this.UpdateEmployees(activeDepartment);
        // Fires when the active department differs from the one stored at the end of the previous
        // refresh. Switching departments re-lays the panels and recreates all room buttons from
        // the new type's requirements.
        if ((EntityIDPointer<Department>)activeDepartment != this.m_department)
        {
            this.UpdateLayout(activeDepartment);
            foreach (GameObject button in this.m_roomButtons)
            {
                // DestroyImmediate removes the old buttons at once, so the buttons created below
                // in the same frame never share the panel with them.
                UnityEngine.Object.DestroyImmediate(button);
            }
            this.m_roomButtons.Clear();
            foreach (GameObject button in this.m_roomButtonsShared)
            {
                UnityEngine.Object.DestroyImmediate(button);
            }
            this.m_roomButtonsShared.Clear();
            foreach (GameObject button in this.m_roomButtonsHospitalization)
            {
                UnityEngine.Object.DestroyImmediate(button);
            }
            this.m_roomButtonsHospitalization.Clear();
            foreach (GameObject button in this.m_roomButtonsHospitalizationShared)
            {
                UnityEngine.Object.DestroyImmediate(button);
            }
            this.m_roomButtonsHospitalizationShared.Clear();
            // A locked department gets no clinic buttons, only the locked notices. The
            // hospitalization buttons further down also need the hospitalization part itself to be
            // unlocked.
            if (!activeDepartment.m_departmentPersistentData.m_locked)
            {
                this.CreateRoomButtons(true, true);
                this.m_roomPanelClinic.SetActive(true);
                this.CreateRoomButtons(true, false);
                this.m_roomPanelClinicShared.SetActive(true);
                this.m_roomsLockedClinicText.SetActive(false);
                this.m_roomsLockedClinicSharedText.SetActive(false);
            }
            else
            {
                this.m_roomsLockedClinicText.SetActive(true);
                this.m_roomsLockedClinicSharedText.SetActive(true);
            }
            if (!activeDepartment.m_departmentPersistentData.m_locked && !activeDepartment.m_departmentPersistentData.m_hospitalizationLocked)
            {
                this.CreateRoomButtons(false, false);
                this.m_roomPanelHospitalization.SetActive(true);
                this.CreateRoomButtons(false, true);
                this.m_roomPanelHospitalizationShared.SetActive(true);
                this.m_roomsLockedHospitalizationText.SetActive(false);
                this.m_roomsLockedHospitalizationSharedText.SetActive(false);
            }
            else
            {
                this.m_roomsLockedHospitalizationText.SetActive(true);
                this.m_roomsLockedHospitalizationSharedText.SetActive(true);
            }
            this.UpdateCertaintyUI();
        }
        // The close button shows one of two icon indices depending on IsClosed. It is refreshed
        // each frame, so reopening or closing elsewhere is reflected.
        this.m_closeDepartmentButton.GetComponent<IconButtonController>().SetIcon(activeDepartment.IsClosed() ? 89 : 88);
        this.UpdateClinicStaffSegments(activeDepartment);
        this.UpdateClinicStaffSegmentsNight(activeDepartment);
        this.UpdateHospitalizationStaffSegments(activeDepartment);
        this.UpdateHospitalizationStaffSegmentsNight(activeDepartment);
        // Buttons may still be missing for an unlocked department, for example when it was locked
        // at the last department change and unlocked since. Empty lists trigger creation here.
        // With no visible requirements, creation yields nothing and is retried every frame.
        if (!activeDepartment.m_departmentPersistentData.m_locked)
        {
            if (this.m_roomButtons.Count == 0 && this.m_roomButtonsShared.Count == 0)
            {
                this.CreateRoomButtons(true, true);
                this.m_roomPanelClinic.SetActive(true);
                this.CreateRoomButtons(true, false);
                this.m_roomPanelClinicShared.SetActive(true);
                this.m_roomsLockedClinicText.SetActive(false);
                this.m_roomsLockedClinicSharedText.SetActive(false);
            }
            // Refreshes labels, counts, colors and hover scale for the existing buttons. It
            // indexes the lists, so it must follow the creation above.
            this.UpdateRoomButtons(true, false);
            this.UpdateRoomButtons(true, true);
        }
        if (!activeDepartment.m_departmentPersistentData.m_locked && !activeDepartment.m_departmentPersistentData.m_hospitalizationLocked)
        {
            if (this.m_roomButtonsHospitalization.Count == 0 && this.m_roomButtonsHospitalizationShared.Count == 0)
            {
                this.CreateRoomButtons(false, false);
                this.m_roomPanelHospitalization.SetActive(true);
                this.CreateRoomButtons(false, true);
                this.m_roomPanelHospitalizationShared.SetActive(true);
                this.m_roomPanelHospitalization.SetActive(true);
                this.m_roomsLockedHospitalizationText.SetActive(false);
                this.m_roomsLockedHospitalizationSharedText.SetActive(false);
            }
            this.UpdateRoomButtons(false, false);
            this.UpdateRoomButtons(false, true);
        }
        this.UpdateValidity(activeDepartment);
        // The all-patients-controlled flag selects between two icon indices on the control button.
        if (Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_allPatientsControlled)
        {
            this.m_controlAllPatientsButton.GetComponentInChildren<IconButtonController>().SetIcon(164);
        }
        else
        {
            this.m_controlAllPatientsButton.GetComponentInChildren<IconButtonController>().SetIcon(163);
        }
        // Stored only after every refresh step, so the next frame's comparison sees this
        // department as already laid out.
        this.m_department = (EntityIDPointer<Department>)activeDepartment;
        bool pathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        // The patients-table button's tooltip and icon follow the same pathology test as its click
        // handler. For a pathology department both refer to autopsies instead of patients.
        if (this.m_buttonTablePatients.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (pathologyEnabled && Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType == (GameDBPointer<GameDBDepartment>)Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(Localize("TABLE_AUTOPSY_HEADING"), true);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(Localize("TOOLTIP_DEPARTMENT_PATIENTS_LIST"), true);
            }
        }
        if (pathologyEnabled && Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType == (GameDBPointer<GameDBDepartment>)Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
        {
            this.m_buttonTablePatients.GetComponentInChildren<IconButtonController>().SetIcon(2575);
        }
        else
        {
            this.m_buttonTablePatients.GetComponentInChildren<IconButtonController>().SetIcon(240);
        }
    }

    /// <summary>
    /// Picks one of three panel arrangements from the department type. NoDiagnoses is tested first,
    /// so a type flagged both NoDiagnoses and NoClinic gets the no-diagnosis layout. Each
    /// arrangement also fixes this window's size to 241 wide by 551, 290 or 672 high.
    /// </summary>
    private void UpdateLayout(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        if (departmentType.NoDiagnoses)
        {
            this.m_panelClinic.SetActive(true);
            this.m_panelRight.SetActive(false);
            this.m_panelStatistics.SetActive(false);
            RectTransform bottomPanel = this.m_panelBottom.GetComponent<RectTransform>();
            // Only the y coordinate changes; the bottom panel keeps its current x.
            bottomPanel.anchoredPosition = new Vector2(bottomPanel.anchoredPosition.x, -517f);
            base.GetComponent<RectTransform>().sizeDelta = new Vector2(241f, 551f);
        }
        else if (departmentType.NoClinic)
        {
            this.m_panelClinic.SetActive(false);
            this.m_panelRight.SetActive(true);
            this.m_panelStatistics.SetActive(true);
            RectTransform statisticsPanel = this.m_panelStatistics.GetComponent<RectTransform>();
            statisticsPanel.anchoredPosition = new Vector2(statisticsPanel.anchoredPosition.x, -125f);
            RectTransform bottomPanel = this.m_panelBottom.GetComponent<RectTransform>();
            bottomPanel.anchoredPosition = new Vector2(bottomPanel.anchoredPosition.x, -255f);
            base.GetComponent<RectTransform>().sizeDelta = new Vector2(241f, 290f);
        }
        else
        {
            this.m_panelClinic.SetActive(true);
            // In the general layout the right-hand hospitalization panel appears unless the type
            // sets NoHospitalization.
            this.m_panelRight.SetActive(!departmentType.NoHospitalization);
            this.m_panelStatistics.SetActive(true);
            RectTransform statisticsPanel = this.m_panelStatistics.GetComponent<RectTransform>();
            statisticsPanel.anchoredPosition = new Vector2(statisticsPanel.anchoredPosition.x, -508f);
            RectTransform bottomPanel = this.m_panelBottom.GetComponent<RectTransform>();
            bottomPanel.anchoredPosition = new Vector2(bottomPanel.anchoredPosition.x, -638f);
            base.GetComponent<RectTransform>().sizeDelta = new Vector2(241f, 672f);
        }
    }

    /// <summary>
    /// Refreshes the four day clinic rows. Radiology is delegated to its own layout and returns
    /// early. Other no-diagnosis types either reuse rows for other roles or hide them, and
    /// diagnosing types show doctors, receptionists, technologists and janitors in that order.
    /// </summary>
    private void UpdateClinicStaffSegments(Department department)
    {
        GameDBDepartment radiology = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        if (departmentType == radiology)
        {
            this.UpdateClinicStaffRadiologyDay(department);
            return;
        }
        if (departmentType.NoDiagnoses)
        {
            // When no specific staff is required, the doctor and receptionist rows are reused to
            // show janitor-manager and gift-shop-vendor counts. The technologist row moves to the
            // top, and the rows then read lab, manager, vendor, janitor.
            if (departmentType.NoSpecificStaffRequired)
            {
                this.m_staffClinicSegmentDoctors.SetActive(true);
                this.m_staffClinicSegmentReceptionist.SetActive(true);
                SetPosition(this.m_staffClinicSegmentLab, 40f, -15f);
                SetPosition(this.m_staffClinicSegmentDoctors, 40f, -40f);
                SetPosition(this.m_staffClinicSegmentReceptionist, 40f, -65f);
                SetPosition(this.m_staffClinicSegmentJanitor, 40f, -90f);
                this.m_staffClinicSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DLC_JANITOR_MANAGER_UI"), validity.m_janitorManagerDay.ToString(), IconManager.ICON_JANITOR_MANAGER_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
                if (this.m_staffClinicSegmentDoctors.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DLC_JANITOR_MANAGER"), Localize("DLC_JANITOR_MANAGER_DESCRIPTION"), IconManager.ICON_JANITOR_MANAGER_MANAGEMENT - 5, TextAnchor.UpperLeft);
                }
                this.m_staffClinicSegmentReceptionist.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DLC_GIFT_SHOP_VENDOR_UI"), validity.m_janitorVendorDay.ToString(), IconManager.ICON_JANITOR_VENDOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
                if (this.m_staffClinicSegmentReceptionist.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DLC_GIFT_SHOP_VENDOR"), Localize("DLC_GIFT_SHOP_VENDOR_DESCRIPTION"), IconManager.ICON_JANITOR_VENDOR_MANAGEMENT - 5, TextAnchor.UpperLeft);
                }
            }
            else
            {
                // Both rows are hidden and the remaining rows close the gap: technologists at y =
                // -15 and janitors at y = -40.
                this.m_staffClinicSegmentDoctors.SetActive(false);
                this.m_staffClinicSegmentReceptionist.SetActive(false);
                SetPosition(this.m_staffClinicSegmentLab, 40f, -15f);
                SetPosition(this.m_staffClinicSegmentJanitor, 40f, -40f);
            }
        }
        else
        {
            // All four rows are restored to their standard slots. Earlier frames may have moved or
            // hidden them for another department type.
            this.m_staffClinicSegmentDoctors.SetActive(true);
            this.m_staffClinicSegmentReceptionist.SetActive(true);
            SetPosition(this.m_staffClinicSegmentDoctors, 40f, -15f);
            SetPosition(this.m_staffClinicSegmentReceptionist, 40f, -40f);
            SetPosition(this.m_staffClinicSegmentLab, 40f, -65f);
            SetPosition(this.m_staffClinicSegmentJanitor, 40f, -90f);
            GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            // The doctor count gets the hazard color when it is zero. The NoDiagnoses test cannot
            // be true inside this branch, so only the zero count decides.
            Color doctorColor = (validity.m_outpatientDoctors == 0 && !departmentType.NoDiagnoses) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            // A department with a custom small icon uses that sprite for the doctor row, unless it
            // is emergency. Emergency uses the generic doctor icon, and other types use their
            // IconID offset by 6.
            if (departmentType != emergency && Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef != null)
            {
                Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef.XmlID);
                this.m_staffClinicSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), validity.m_outpatientDoctors.ToString(), icon, doctorColor);
            }
            else
            {
                int iconIndex = (departmentType == emergency) ? IconManager.ICON_DOCTOR_MANAGEMENT : Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 6;
                this.m_staffClinicSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), validity.m_outpatientDoctors.ToString(), iconIndex, doctorColor);
            }
            if (this.m_staffClinicSegmentDoctors.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowDoctorTooltip(department, true);
            }
            this.m_staffClinicSegmentReceptionist.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("RECEPTIONISTS"), validity.m_receptionists.ToString(), IconManager.ICON_RECEPTIONOIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffClinicSegmentReceptionist.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowReceptionistTooltip();
            }
        }
        // Radiology has already returned at the top of this method, so these radiology
        // alternatives here always resolve to the day technologist count.
        int technologists = (departmentType == radiology) ? validity.m_outpatientSpecialists : validity.m_technologistCountDay;
        string technologistName = (departmentType.TechnologistNameOverride != null) ? Localize(departmentType.TechnologistNameOverride) : Localize("LAB_TECHNOLOGISTS");
        string technologistCount = (departmentType == radiology) ? validity.m_outpatientSpecialists.ToString() : validity.m_technologistCountDay.ToString();
        // The icon override is taken whenever a name override exists, so a type with a name
        // override is expected to carry an icon override too.
        int technologistIcon = (departmentType.TechnologistNameOverride != null) ? departmentType.TechnologistIconOverride : IconManager.ICON_TECHNOLOGIST_MANAGEMENT;
        // The technologist row is flagged only when it is zero in a no-diagnosis department that
        // still needs specific staff. In that kind of department technologists are the staff that
        // counts.
        Color technologistColor = (technologists == 0 && departmentType.NoDiagnoses && !departmentType.NoSpecificStaffRequired) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        this.m_staffClinicSegmentLab.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(technologistName, technologistCount, technologistIcon, technologistColor);
        if (this.m_staffClinicSegmentLab.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowClinicTechnologistTooltip(department);
        }
        this.m_staffClinicSegmentJanitor.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorDay.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffClinicSegmentJanitor.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowJanitorsTooltip();
        }
    }

    /// <summary>
    /// For radiology the clinic rows take other roles: the doctor slot shows radiologists (the
    /// outpatient-specialist count), the receptionist slot USG technologists, and the lab slot
    /// cardio technologists. All four rows are forced visible in the standard order.
    /// </summary>
    private void UpdateClinicStaffRadiologyDay(Department department)
    {
        GameObject radiologists = this.m_staffClinicSegmentDoctors;
        GameObject usgTechnologists = this.m_staffClinicSegmentReceptionist;
        GameObject cardioTechnologists = this.m_staffClinicSegmentLab;
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        radiologists.SetActive(true);
        usgTechnologists.SetActive(true);
        cardioTechnologists.SetActive(true);
        this.m_staffClinicSegmentJanitor.SetActive(true);
        SetPosition(radiologists, 40f, -15f);
        SetPosition(usgTechnologists, 40f, -40f);
        SetPosition(cardioTechnologists, 40f, -65f);
        SetPosition(this.m_staffClinicSegmentJanitor, 40f, -90f);
        int outpatientSpecialists = validity.m_outpatientSpecialists;
        // The radiologist count is flagged when zero only if the type is no-diagnosis and still
        // needs specific staff. Every other radiology row always uses the success color.
        Color radiologistColor = (outpatientSpecialists == 0 && departmentType.NoDiagnoses && !departmentType.NoSpecificStaffRequired) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        radiologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECHNOLOGIST_RADIOLOGISTS"), validity.m_outpatientSpecialists.ToString(), IconManager.ICON_RADIOLOGIST_MANAGEMENT, radiologistColor);
        if (radiologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowClinicTechnologistTooltip(department);
        }
        usgTechnologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_USG"), validity.m_usgTechnologistCountDay.ToString(), IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (usgTechnologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // Builds the USG tooltip from a description followed by the localized name of the USG
            // skill entry, and uses the USG icon offset by 5.
            string text = Localize("LAB_TECHNOLOGIST_USG_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG").DatabaseID.ToString());
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_USG"), text, IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
        cardioTechnologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_CARDIO"), validity.m_cardioTechnologistCountDay.ToString(), IconManager.ICON_CARDIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (cardioTechnologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowCardiologistTooltip();
        }
        this.m_staffClinicSegmentJanitor.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorDay.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffClinicSegmentJanitor.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowJanitorsTooltip();
        }
    }

    /// <summary>
    /// Mirrors the day clinic update with night counts, but the rows always use the success color
    /// here. In the no-specific-staff case only the manager row is reused and the receptionist row
    /// stays hidden, which gives three rows: lab, manager, janitor.
    /// </summary>
    private void UpdateClinicStaffSegmentsNight(Department department)
    {
        GameDBDepartment radiology = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        if (departmentType == radiology)
        {
            this.UpdateClinicStaffRadiologyNight(department);
            return;
        }
        if (departmentType.NoDiagnoses)
        {
            if (departmentType.NoSpecificStaffRequired)
            {
                this.m_staffClinicSegmentDoctorsNight.SetActive(true);
                this.m_staffClinicSegmentReceptionistNight.SetActive(false);
                SetPosition(this.m_staffClinicSegmentLabNight, 40f, -15f);
                SetPosition(this.m_staffClinicSegmentDoctorsNight, 40f, -40f);
                SetPosition(this.m_staffClinicSegmentJanitorNight, 40f, -65f);
                this.m_staffClinicSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DLC_JANITOR_MANAGER_UI"), validity.m_janitorManagerNight.ToString(), IconManager.ICON_JANITOR_MANAGER_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
                if (this.m_staffClinicSegmentDoctorsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DLC_JANITOR_MANAGER"), Localize("DLC_JANITOR_MANAGER_DESCRIPTION"), IconManager.ICON_JANITOR_MANAGER_MANAGEMENT - 5, TextAnchor.UpperLeft);
                }
            }
            else
            {
                this.m_staffClinicSegmentDoctorsNight.SetActive(false);
                this.m_staffClinicSegmentReceptionistNight.SetActive(false);
                SetPosition(this.m_staffClinicSegmentLabNight, 40f, -15f);
                SetPosition(this.m_staffClinicSegmentJanitorNight, 40f, -40f);
            }
        }
        else
        {
            this.m_staffClinicSegmentDoctorsNight.SetActive(true);
            this.m_staffClinicSegmentReceptionistNight.SetActive(true);
            SetPosition(this.m_staffClinicSegmentDoctorsNight, 40f, -15f);
            SetPosition(this.m_staffClinicSegmentReceptionistNight, 40f, -40f);
            SetPosition(this.m_staffClinicSegmentLabNight, 40f, -65f);
            SetPosition(this.m_staffClinicSegmentJanitorNight, 40f, -90f);
            GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            if (departmentType != emergency && Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef != null)
            {
                Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef.XmlID);
                this.m_staffClinicSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), validity.m_outpatientDoctorsNight.ToString(), icon, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            else
            {
                int iconIndex = (departmentType == emergency) ? IconManager.ICON_DOCTOR_MANAGEMENT : Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 6;
                this.m_staffClinicSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), validity.m_outpatientDoctorsNight.ToString(), iconIndex, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            if (this.m_staffClinicSegmentDoctorsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowDoctorTooltip(department, true);
            }
            this.m_staffClinicSegmentReceptionistNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("RECEPTIONISTS"), validity.m_receptionistsNight.ToString(), IconManager.ICON_RECEPTIONOIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffClinicSegmentReceptionistNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowReceptionistTooltip();
            }
        }
        string technologistName = (departmentType.TechnologistNameOverride != null) ? Localize(departmentType.TechnologistNameOverride) : Localize("LAB_TECHNOLOGISTS");
        // Radiology returns early above, so this always reads the night technologist count.
        string technologistCount = (departmentType == radiology) ? validity.m_outpatientSpecialistsNight.ToString() : validity.m_technologistCountNight.ToString();
        int technologistIcon = (departmentType.TechnologistNameOverride != null) ? departmentType.TechnologistIconOverride : IconManager.ICON_TECHNOLOGIST_MANAGEMENT;
        this.m_staffClinicSegmentLabNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(technologistName, technologistCount, technologistIcon, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffClinicSegmentLabNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowClinicTechnologistTooltip(department);
        }
        this.m_staffClinicSegmentJanitorNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorNight.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffClinicSegmentJanitorNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowJanitorsTooltip();
        }
    }

    /// <summary>
    /// Night counterpart of the radiology layout. It reads the night specialist, USG, cardio and
    /// janitor counts into the same reused slots.
    /// </summary>
    private void UpdateClinicStaffRadiologyNight(Department department)
    {
        GameObject radiologists = this.m_staffClinicSegmentDoctorsNight;
        GameObject usgTechnologists = this.m_staffClinicSegmentReceptionistNight;
        GameObject cardioTechnologists = this.m_staffClinicSegmentLabNight;
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        radiologists.SetActive(true);
        usgTechnologists.SetActive(true);
        cardioTechnologists.SetActive(true);
        this.m_staffClinicSegmentJanitorNight.SetActive(true);
        SetPosition(radiologists, 40f, -15f);
        SetPosition(usgTechnologists, 40f, -40f);
        SetPosition(cardioTechnologists, 40f, -65f);
        SetPosition(this.m_staffClinicSegmentJanitorNight, 40f, -90f);
        int outpatientSpecialistsNight = validity.m_outpatientSpecialistsNight;
        Color radiologistColor = (outpatientSpecialistsNight == 0 && departmentType.NoDiagnoses && !departmentType.NoSpecificStaffRequired) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        radiologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECHNOLOGIST_RADIOLOGISTS"), validity.m_outpatientSpecialistsNight.ToString(), IconManager.ICON_RADIOLOGIST_MANAGEMENT, radiologistColor);
        if (radiologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowClinicTechnologistTooltip(department);
        }
        usgTechnologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_USG"), validity.m_usgTechnologistCountNight.ToString(), IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (usgTechnologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            string text = Localize("LAB_TECHNOLOGIST_USG_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG").DatabaseID.ToString());
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_USG"), text, IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
        cardioTechnologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_CARDIO"), validity.m_cardioTechnologistCountNight.ToString(), IconManager.ICON_CARDIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (cardioTechnologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowCardiologistTooltip();
        }
        this.m_staffClinicSegmentJanitorNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorNight.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffClinicSegmentJanitorNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowJanitorsTooltip();
        }
    }

    /// <summary>
    /// Refreshes the day hospitalization rows. Doctors, nurses and stretchers always show
    /// "actual/minimum" with a hazard color below the minimum. The remaining rows are shown, hidden
    /// and stacked according to whether the type does surgery.
    /// </summary>
    private void UpdateHospitalizationStaffSegments(Department department)
    {
        GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment icu = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        // For example, 3 inpatient day doctors against a minimum of 2 gives "3/2" in the success
        // color, while 1 against 2 gives "1/2" in the hazard color.
        string doctorCount = validity.m_inpatientDoctorsDay + "/" + departmentType.MinHospitalizationDoctorsDay;
        Color doctorColor = (validity.m_inpatientDoctorsDay >= departmentType.MinHospitalizationDoctorsDay) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef != null)
        {
            Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef.XmlID);
            this.m_staffHospitalizationSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), doctorCount, icon, doctorColor);
        }
        else
        {
            this.m_staffHospitalizationSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), doctorCount, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 6, doctorColor);
        }
        if (this.m_staffHospitalizationSegmentDoctors.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowDoctorTooltip(department, false);
        }
        Color nurseColor = (validity.m_inpatientNursesDay >= departmentType.MinHospitalizationNursesDay) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        this.m_staffHospitalizationSegmentNurses.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("NURSES"), validity.m_inpatientNursesDay + "/" + departmentType.MinHospitalizationNursesDay, IconManager.ICON_NURSE_MANAGEMENT, nurseColor);
        if (this.m_staffHospitalizationSegmentNurses.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowHospitalizationNurseTooltip(department);
        }
        Color stretcherColor = (validity.m_inpatientStretcherCount >= departmentType.MinStretchers) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        this.m_staffHospitalizationSegmentStretchers.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("STRETCHERS"), validity.m_inpatientStretcherCount + "/" + departmentType.MinStretchers, 154, stretcherColor);
        if (this.m_staffHospitalizationSegmentStretchers.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowStretchersTooltip(department);
        }
        // Emergency and types flagged as hospitalization without surgeons drop all surgery-related
        // rows. The left column then holds doctors, nurses and stretchers, plus janitors when the
        // flag is set.
        if (departmentType == emergency || departmentType.HospitalizationWithoutSurgeons)
        {
            this.m_staffHospitalizationSegmentCardioTech.SetActive(false);
            this.m_staffHospitalizationSegmentUSGTech.SetActive(false);
            this.m_staffHospitalizationSegmentSurgeons.SetActive(false);
            this.m_staffHospitalizationSegmentSurgeryNurses.SetActive(false);
            // Emergency without the flag also hides anesthesiologists and janitors on both shifts.
            // Nurses move to row 2 at y = -40 and stretchers to row 3 at y = -65, keeping the left
            // column gap-free.
            if (!departmentType.HospitalizationWithoutSurgeons)
            {
                this.m_staffHospitalizationSegmentAnesthesiologists.SetActive(false);
                this.m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(false);
                this.m_staffHospitalizationSegmentJanitorDay.SetActive(false);
                this.m_staffHospitalizationSegmentJanitorNight.SetActive(false);
                SetPosition(this.m_staffHospitalizationSegmentStretchers, 30f, -65f);
                SetPosition(this.m_staffHospitalizationSegmentNurses, 30f, -40f);
                SetPosition(this.m_staffHospitalizationSegmentNursesNight, 30f, -40f);
            }
            else
            {
                // Surgery-free types show janitors on both shifts. ICU gets its own arrangement
                // with anesthesiologists. Other types stack doctors, nurses, janitors and
                // stretchers down the left column.
                this.m_staffHospitalizationSegmentJanitorDay.SetActive(true);
                this.m_staffHospitalizationSegmentJanitorNight.SetActive(true);
                if (departmentType == icu)
                {
                    this.SortManagementModeICU(department);
                }
                else
                {
                    SetPosition(this.m_staffHospitalizationSegmentStretchers, 30f, -90f);
                    SetPosition(this.m_staffHospitalizationSegmentJanitorDay, 30f, -65f);
                    SetPosition(this.m_staffHospitalizationSegmentJanitorNight, 30f, -65f);
                    SetPosition(this.m_staffHospitalizationSegmentNurses, 30f, -40f);
                    SetPosition(this.m_staffHospitalizationSegmentNursesNight, 30f, -40f);
                }
                this.m_staffHospitalizationSegmentJanitorDay.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorDay.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
                if (this.m_staffHospitalizationSegmentJanitorDay.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    this.ShowJanitorsTooltip();
                }
            }
        }
        else
        {
            // Surgical types show surgeons, anesthesiologists and surgery nurses, and hide
            // janitors. The right column below surgery nurses then fills in order with cardio, USG
            // or neuro, and stretchers, skipping rows that are hidden.
            this.m_staffHospitalizationSegmentSurgeons.SetActive(true);
            this.m_staffHospitalizationSegmentAnesthesiologists.SetActive(true);
            this.m_staffHospitalizationSegmentSurgeryNurses.SetActive(true);
            this.m_staffHospitalizationSegmentJanitorDay.SetActive(false);
            this.m_staffHospitalizationSegmentJanitorNight.SetActive(false);
            SetPosition(this.m_staffHospitalizationSegmentAnesthesiologists, 30f, -65f);
            // The row counter starts at 1 because surgery nurses hold the top right slot. With
            // both cardio and USG shown, USG lands on row 2 (y = -65) and stretchers on row 3 (y =
            // -90). With neither shown, stretchers move up to row 1 (y = -40).
            int row = 1;
            if (departmentType.RecommendedCardiologist)
            {
                this.m_staffHospitalizationSegmentCardioTech.SetActive(true);
                row++;
            }
            else
            {
                this.m_staffHospitalizationSegmentCardioTech.SetActive(false);
                SetPosition(this.m_staffHospitalizationSegmentUSGTech, 150f, (float)(MARGIN_TOP - row * SPACING));
            }
            if (departmentType.RecommendedUSGTechnlogist || departmentType.RecommendedNeurologist)
            {
                this.m_staffHospitalizationSegmentUSGTech.SetActive(true);
                SetPosition(this.m_staffHospitalizationSegmentUSGTech, 150f, (float)(MARGIN_TOP - row * SPACING));
                row++;
            }
            else
            {
                this.m_staffHospitalizationSegmentUSGTech.SetActive(false);
            }
            SetPosition(this.m_staffHospitalizationSegmentStretchers, 150f, (float)(MARGIN_TOP - row * SPACING));
            SetPosition(this.m_staffHospitalizationSegmentNurses, 30f, -90f);
            SetPosition(this.m_staffHospitalizationSegmentNursesNight, 30f, -90f);
            this.m_staffHospitalizationSegmentCardioTech.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_CARDIO"), validity.m_cardioTechnologistCountDay.ToString(), IconManager.ICON_CARDIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffHospitalizationSegmentCardioTech.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowCardiologistTooltip();
            }
            // Neurology reuses the USG row for neuro technologists, with its own label, count and
            // icon. The tooltip call below makes the same neurology test.
            GameDBDepartment neurology = Database.Instance.GetEntry<GameDBDepartment>("DPT_NEUROLOGY");
            SegmentItemIconTextTextIconController usgTechSegment = this.m_staffHospitalizationSegmentUSGTech.GetComponent<SegmentItemIconTextTextIconController>();
            if (departmentType != neurology)
            {
                usgTechSegment.UpdateData(Localize("LAB_TECH_USG"), validity.m_usgTechnologistCountDay.ToString(), IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            else
            {
                usgTechSegment.UpdateData(Localize("LAB_TECHNOLOGIST_NEURO"), validity.m_neuroTechnologistCountDay.ToString(), IconManager.ICON_NEUROLOG_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            if (this.m_staffHospitalizationSegmentUSGTech.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowSpecialTechnologistTooltip(department);
            }
            Color surgeonColor = (validity.m_surgeonsDay >= departmentType.MinSurgeonsDay && validity.m_surgeonsNight >= 0) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            this.m_staffHospitalizationSegmentSurgeons.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("SURGEONS"), validity.m_surgeonsDay + "/" + departmentType.MinSurgeonsDay, IconManager.ICON_SURGEON_MANAGEMENT, surgeonColor);
            if (this.m_staffHospitalizationSegmentSurgeons.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationSurgeonTooltip(department);
            }
            // Regular and ICU anesthesiologists are summed against the minimum. If the sum
            // suffices but no regular ones exist, the row gets the collapse color. For example, 0
            // regular and 2 ICU against a minimum of 1 shows "2/1" in that color.
            int anesthesiologists = validity.m_anesthesiologistsDay + validity.m_anesthesiologistsDayICU;
            Color anesthesiologistColor;
            if (anesthesiologists >= departmentType.MinAnestezilogistDay)
            {
                anesthesiologistColor = (validity.m_anesthesiologistsDay == 0) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            else
            {
                anesthesiologistColor = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            this.m_staffHospitalizationSegmentAnesthesiologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("ANESTHESIOLOGISTS"), anesthesiologists + "/" + departmentType.MinAnestezilogistDay, IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT, anesthesiologistColor);
            if (this.m_staffHospitalizationSegmentAnesthesiologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationAnesthesiologistTooltip(department);
            }
            Color surgeryNurseColor = (validity.m_surgeryNursesDay >= departmentType.MinSurgeryNurseDay) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            this.m_staffHospitalizationSegmentSurgeryNurses.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("SURGERY_NURSES"), validity.m_surgeryNursesDay + "/" + departmentType.MinSurgeryNurseDay, IconManager.ICON_SURGERY_NURSE_MANAGEMENT, surgeryNurseColor);
            if (this.m_staffHospitalizationSegmentSurgeryNurses.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationSurgeryNurseTooltip(department);
            }
        }
    }

    /// <summary>
    /// The ICU left column holds doctors, anesthesiologists at y = -40, nurses at -65 and janitors
    /// at -90, with stretchers moved to the top right. Anesthesiologist counts come from Hospital's
    /// ICU counts per shift and always use the success color.
    /// </summary>
    private void SortManagementModeICU(Department department)
    {
        SetPosition(this.m_staffHospitalizationSegmentStretchers, 150f, -15f);
        SetPosition(this.m_staffHospitalizationSegmentJanitorDay, 30f, -90f);
        SetPosition(this.m_staffHospitalizationSegmentJanitorNight, 30f, -90f);
        SetPosition(this.m_staffHospitalizationSegmentNurses, 30f, -65f);
        SetPosition(this.m_staffHospitalizationSegmentNursesNight, 30f, -65f);
        this.m_staffHospitalizationSegmentAnesthesiologists.SetActive(true);
        this.m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(true);
        SetPosition(this.m_staffHospitalizationSegmentAnesthesiologists, 30f, -40f);
        SetPosition(this.m_staffHospitalizationSegmentAnesthesiologistsNight, 30f, -40f);
        this.m_staffHospitalizationSegmentAnesthesiologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("ANESTHESIOLOGISTS"), Hospital.Instance.CountAnesteziologistICU(Shift.DAY).ToString(), IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        this.m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("ANESTHESIOLOGISTS"), Hospital.Instance.CountAnesteziologistICU(Shift.NIGHT).ToString(), IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (this.m_staffHospitalizationSegmentAnesthesiologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowHospitalizationAnesthesiologistTooltip(department);
        }
        if (this.m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowHospitalizationAnesthesiologistTooltip(department);
        }
    }

    /// <summary>
    /// Night counterpart of the hospitalization update. Doctors and nurses compare against the
    /// night minimums. Surgeons, anesthesiologists and surgery nurses show "count/0", and only
    /// anesthesiologists can leave the success color.
    /// </summary>
    private void UpdateHospitalizationStaffSegmentsNight(Department department)
    {
        GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment icu = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        string doctorCount = validity.m_inpatientDoctorsNight + "/" + departmentType.MinHospitalizationDoctorNight;
        Color doctorColor = (validity.m_inpatientDoctorsNight >= departmentType.MinHospitalizationDoctorNight) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef != null)
        {
            Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_6_SmallLightBackgroundAssetRef.XmlID);
            this.m_staffHospitalizationSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), doctorCount, icon, doctorColor);
        }
        else
        {
            this.m_staffHospitalizationSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("DOCTORS"), doctorCount, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 6, doctorColor);
        }
        if (this.m_staffHospitalizationSegmentDoctorsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowDoctorTooltip(department, false);
        }
        Color nurseColor = (validity.m_inpatientNursesNight >= departmentType.MinHospitalizationNursesNight) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        this.m_staffHospitalizationSegmentNursesNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("NURSES"), validity.m_inpatientNursesNight + "/" + departmentType.MinHospitalizationNursesNight, IconManager.ICON_NURSE_MANAGEMENT, nurseColor);
        if (this.m_staffHospitalizationSegmentNursesNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            this.ShowHospitalizationNurseTooltip(department);
        }
        // The surgery-free branch hides the night surgery rows and refreshes the night janitor
        // count. Night row positions in this branch come from the day update's layout code.
        if (departmentType == emergency || departmentType.HospitalizationWithoutSurgeons)
        {
            this.m_staffHospitalizationSegmentCardioTechNight.SetActive(false);
            this.m_staffHospitalizationSegmentUSGTechNight.SetActive(false);
            if (departmentType != icu)
            {
                this.m_staffHospitalizationSegmentAnesthesiologists.SetActive(false);
                this.m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(false);
            }
            this.m_staffHospitalizationSegmentSurgeonsNight.SetActive(false);
            this.m_staffHospitalizationSegmentSurgeryNursesNight.SetActive(false);
            this.m_staffHospitalizationSegmentJanitorNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("JANITORS"), validity.m_janitorNight.ToString(), IconManager.ICON_JANITOR_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffHospitalizationSegmentJanitorNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowJanitorsTooltip();
            }
        }
        else
        {
            this.m_staffHospitalizationSegmentSurgeonsNight.SetActive(true);
            this.m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(true);
            this.m_staffHospitalizationSegmentSurgeryNursesNight.SetActive(true);
            SetPosition(this.m_staffHospitalizationSegmentAnesthesiologistsNight, 30f, -65f);
            int row = 1;
            if (departmentType.RecommendedCardiologist)
            {
                this.m_staffHospitalizationSegmentCardioTechNight.SetActive(true);
                row++;
            }
            else
            {
                this.m_staffHospitalizationSegmentCardioTechNight.SetActive(false);
                SetPosition(this.m_staffHospitalizationSegmentUSGTechNight, 150f, (float)(MARGIN_TOP - row * SPACING));
            }
            // The USG or neuro night row sits on the row after cardio when cardio is shown. No
            // stretcher row exists at night, so nothing is stacked below it.
            if (departmentType.RecommendedUSGTechnlogist || departmentType.RecommendedNeurologist)
            {
                this.m_staffHospitalizationSegmentUSGTechNight.SetActive(true);
                SetPosition(this.m_staffHospitalizationSegmentUSGTechNight, 150f, (float)(MARGIN_TOP - row * SPACING));
            }
            else
            {
                this.m_staffHospitalizationSegmentUSGTechNight.SetActive(false);
            }
            this.m_staffHospitalizationSegmentCardioTechNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("LAB_TECH_CARDIO"), validity.m_cardioTechnologistCountNight.ToString(), IconManager.ICON_CARDIOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffHospitalizationSegmentCardioTechNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowCardiologistTooltip();
            }
            GameDBDepartment neurology = Database.Instance.GetEntry<GameDBDepartment>("DPT_NEUROLOGY");
            SegmentItemIconTextTextIconController usgTechSegment = this.m_staffHospitalizationSegmentUSGTechNight.GetComponent<SegmentItemIconTextTextIconController>();
            if (departmentType != neurology)
            {
                usgTechSegment.UpdateData(Localize("LAB_TECH_USG"), validity.m_usgTechnologistCountNight.ToString(), IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            else
            {
                usgTechSegment.UpdateData(Localize("LAB_TECHNOLOGIST_NEURO"), validity.m_neuroTechnologistCountNight.ToString(), IconManager.ICON_NEUROLOG_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            }
            if (this.m_staffHospitalizationSegmentUSGTechNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowSpecialTechnologistTooltip(department);
            }
            this.m_staffHospitalizationSegmentSurgeonsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("SURGEONS"), validity.m_surgeonsNight + "/0", IconManager.ICON_SURGEON_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffHospitalizationSegmentSurgeonsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationSurgeonTooltip(department);
            }
            int anesthesiologists = validity.m_anesthesiologistsNight + validity.m_anesthesiologistsNightICU;
            Color anesthesiologistColor;
            // The night anesthesiologist color never reflects a shortfall. Zero in total counts as
            // fine, while ICU-only coverage with no regular night anesthesiologists gets the
            // collapse color.
            if (anesthesiologists == 0)
            {
                anesthesiologistColor = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            else
            {
                anesthesiologistColor = (validity.m_anesthesiologistsNight == 0) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            this.m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("ANESTHESIOLOGISTS"), anesthesiologists + "/0", IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT, anesthesiologistColor);
            if (this.m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationAnesthesiologistTooltip(department);
            }
            this.m_staffHospitalizationSegmentSurgeryNursesNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(Localize("SURGERY_NURSES"), validity.m_surgeryNursesNight + "/0", IconManager.ICON_SURGERY_NURSE_MANAGEMENT, UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (this.m_staffHospitalizationSegmentSurgeryNursesNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                this.ShowHospitalizationSurgeryNurseTooltip(department);
            }
        }
    }

    /// <summary>
    /// Reports a department whose setup is only partly complete. Types without specific staff
    /// needs, and departments with no doctors, nurses or lab specialists at all, are never broken.
    /// An empty department counts as unbuilt, not broken.
    /// </summary>
    public static bool IsDepartmentBroken(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        if (departmentType.NoSpecificStaffRequired)
        {
            return false;
        }
        if (department.m_departmentPersistentData.m_doctors.Count == 0 && department.m_departmentPersistentData.m_nurses.Count == 0 && department.m_departmentPersistentData.m_labSpecialists.Count == 0)
        {
            return false;
        }
        if (!departmentType.HospitalizationWithoutSurgeons || !departmentType.NoClinic)
        {
            // Clinic rooms and clinic staff must agree. Rooms with no doctors or specialists, or
            // staff with no rooms, make the department broken, while having neither is fine.
            // No-diagnosis types also accept day technologists as staff.
            bool hasClinicStaff = validity.m_outpatientDoctors > 0 || validity.m_outpatientSpecialists > 0 || (departmentType.NoDiagnoses && validity.m_technologistCountDay > 0);
            if (validity.m_outpatientRooms != hasClinicStaff)
            {
                return true;
            }
        }
        if (!department.GetDepartmentType().NoHospitalization)
        {
            // Counts the three hospitalization parts: rooms, day staff and night staff. A count of
            // 0 (nothing built) or 3 (complete) passes, while 1 or 2 means partly set up and
            // returns true.
            int hospitalizationPartCount = 0;
            if (validity.m_inpatientRooms)
            {
                hospitalizationPartCount++;
            }
            if (department.HasHospitalizationStaff())
            {
                hospitalizationPartCount++;
            }
            if (validity.m_inpatientStaffNight)
            {
                hospitalizationPartCount++;
            }
            return hospitalizationPartCount == 1 || hospitalizationPartCount == 2;
        }
        return false;
    }

    /// <summary>
    /// Sets each validity icon from the department's validity data and, while an icon is hovered,
    /// picks an OK or missing-rooms/staff tooltip. The clinic and hospitalization summary icons use
    /// the department's working-clinic and working-hospitalization checks instead.
    /// </summary>
    private void UpdateValidity(Department department)
    {
        GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        var validity = department.m_departmentPersistentData.m_departmentValidity;
        this.m_validityIconClinicRooms.GetComponent<IconController>().SetIcon(validity.m_outpatientRooms ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconClinicRooms.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (validity.m_outpatientRooms)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_ROOMS", null);
            }
        }
        // Clinic staff counts as present with any outpatient doctor or specialist. For NoClinic
        // types any day technologist also counts. The icon additionally treats types without
        // specific staff needs as fine.
        bool clinicStaffOk = validity.m_outpatientDoctors > 0 || validity.m_outpatientSpecialists > 0 || (departmentType.NoClinic && validity.m_technologistCountDay > 0);
        this.m_validityIconClinicStaff.GetComponent<IconController>().SetIcon((clinicStaffOk || departmentType.NoSpecificStaffRequired) ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconClinicStaff.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (clinicStaffOk)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF", null);
            }
        }
        this.m_validityIconHospitalizationRooms.GetComponent<IconController>().SetIcon(validity.m_inpatientRooms ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconHospitalizationRooms.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (validity.m_inpatientRooms)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_ROOMS", null);
            }
        }
        this.m_validityIconHospitalizationStaff.GetComponent<IconController>().SetIcon(department.HasHospitalizationStaff() ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconHospitalizationStaff.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The day-staff tooltip says OK only with inpatient day staff plus surgery staff.
            // Emergency and surgery-free types do not need the surgery staff.
            if (validity.m_inpatientStaffDay && (departmentType == emergency || departmentType.HospitalizationWithoutSurgeons || validity.m_surgeryStaff))
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF", null);
            }
        }
        this.m_validityIconHospitalizationStaffNight.GetComponent<IconController>().SetIcon(validity.m_inpatientStaffNight ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconHospitalizationStaffNight.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (validity.m_inpatientStaffNight)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF", null);
            }
        }
        bool hasWorkingClinic = department.HasWorkingClinic();
        bool hasWorkingHospitalization = department.HasWorkingHospitalization();
        // The department-level icon is hidden for surgery-free types with no clinic doctor
        // minimum. Its hover check below still runs either way.
        if (departmentType.HospitalizationWithoutSurgeons && departmentType.MinClinicnDoctorsDay == 0)
        {
            this.m_validityIconDepartment.SetActive(false);
        }
        else
        {
            this.m_validityIconDepartment.SetActive(true);
            this.m_validityIconDepartment.GetComponent<IconController>().SetIcon((hasWorkingClinic || department.GetDepartmentType().NoSpecificStaffRequired) ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        }
        if (this.m_validityIconDepartment.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (hasWorkingClinic || department.GetDepartmentType().NoSpecificStaffRequired)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                // For a non-working clinic the tooltip lists each missing part on its own line,
                // rooms first and then staff. Only the parts that fail are included.
                StringBuilder stringBuilder = new StringBuilder();
                if (!validity.m_outpatientRooms)
                {
                    stringBuilder.Append(Localize("TOOLTIP_MANAGEMENT_MISSING_ROOMS"));
                    stringBuilder.Append("\n");
                }
                if (validity.m_outpatientDoctors <= 0 && validity.m_outpatientSpecialists <= 0)
                {
                    stringBuilder.Append(Localize("TOOLTIP_MANAGEMENT_MISSING_STAFF"));
                }
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(stringBuilder.ToString(), true);
            }
        }
        this.m_validityIconHospitalization.GetComponent<IconController>().SetIcon(hasWorkingHospitalization ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if (this.m_validityIconHospitalization.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (hasWorkingHospitalization)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (!validity.m_inpatientRooms)
                {
                    stringBuilder.Append(Localize("TOOLTIP_MANAGEMENT_MISSING_ROOMS"));
                    stringBuilder.Append("\n");
                }
                // The hospitalization tooltip lists missing staff with a leading dash when day
                // staff is absent. It does the same when a surgical type lacks surgery staff.
                if (!validity.m_inpatientStaffDay || (departmentType != emergency && !departmentType.HospitalizationWithoutSurgeons && !validity.m_surgeryStaff))
                {
                    stringBuilder.Append("- ");
                    stringBuilder.Append(Localize("TOOLTIP_MANAGEMENT_MISSING_STAFF"));
                }
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(stringBuilder.ToString(), true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the chief-doctor segment only when the has-chief or has-any-doctor state differs
    /// from the last call. Update sets m_initialized before calling this, so the not-initialized
    /// clause matters only if this is called externally before the first Update.
    /// </summary>
    public void UpdateEmployees(Department department)
    {
        bool hasChiefDoctor = department.m_departmentPersistentData.m_chiefDoctor != (EntityIDPointer<Entity>)(Entity)null;
        bool hasAnyDoctor = department.m_departmentPersistentData.m_doctors.Count > 0;
        if (this.m_hasChiefDoctor != hasChiefDoctor || this.m_hasAnyDoctor != hasAnyDoctor || !this.m_initialized)
        {
            this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().m_itemCount = hasChiefDoctor ? 1 : 0;
            // The segment is made inactive when the department has no doctors. This matches the
            // click listener, which opens the selection panel only when doctors exist.
            this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyDoctor);
            this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasChiefDoctor ? 1 : 0, 1);
            // The listener is re-added after the layout change, presumably because the item-0
            // button may differ afterwards. AddSeletionListeners clears old listeners, so repeated
            // calls leave a single one.
            this.AddSeletionListeners();
        }
        if (hasChiefDoctor)
        {
            SegmentController segmentController = this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>();
            // Name, portrait and level gauge are refreshed every frame while a chief doctor
            // exists, so changes to that doctor's data appear without a rebuild.
            segmentController.GetItemComponent<Text>(0).text = department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            segmentController.GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(department.m_departmentPersistentData.m_chiefDoctor.GetEntity()).GetTexture();
            // The gauge shows the chief doctor's employee level out of a maximum of 5.
            segmentController.GetItemComponent<GaugeIconsController>(0).SetValues(department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level, 5);
            if (segmentController.GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(department.m_departmentPersistentData.m_chiefDoctor.GetEntity());
            }
        }
        else if (this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CHIEF_DOCTOR", null);
        }
        // Flags are cached only after the comparison above, so the next call detects a change
        // relative to this frame.
        this.m_hasChiefDoctor = hasChiefDoctor;
        this.m_hasAnyDoctor = hasAnyDoctor;
        if (this.m_hasAnyDoctor)
        {
            UIManager.CheckHover(this.m_chiefDoctorSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);
        }
    }

    /// <summary>
    /// Writes the threshold straight into the active department's persistent data, refreshes the
    /// buttons and plays a UI beep. Values other than 0, 50 and 100 also work and fall into the
    /// bands in UpdateCertaintyUI.
    /// </summary>
    public void SetCertainty(int certainty)
    {
        Department activeDepartment = Hospital.Instance.GetActiveDepartment();
        activeDepartment.m_departmentPersistentData.m_thresholdOfCertainty = certainty;
        this.UpdateCertaintyUI();
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
    }

    /// <summary>
    /// Pathology departments get a not-available notice instead of the three buttons and the label.
    /// The band icons and sizes below are still applied to the hidden buttons.
    /// </summary>
    public void UpdateCertaintyUI()
    {
        Department activeDepartment = Hospital.Instance.GetActiveDepartment();
        bool pathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        if (pathologyEnabled && activeDepartment.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
        {
            this.m_certaintyNotAvailable.SetActive(true);
            this.m_buttonCertaintyLow.SetActive(false);
            this.m_buttonCertaintyMedium.SetActive(false);
            this.m_buttonCertaintyHigh.SetActive(false);
            this.m_textCertainty.SetActive(false);
        }
        else
        {
            this.m_certaintyNotAvailable.SetActive(false);
            this.m_buttonCertaintyLow.SetActive(true);
            this.m_buttonCertaintyMedium.SetActive(true);
            this.m_buttonCertaintyHigh.SetActive(true);
            this.m_textCertainty.SetActive(true);
        }
        // Bands: below 33 is low, 33 to 65 medium, 66 and above high. For example, 50 falls in
        // medium, so the medium button gets its highlighted icon and 1.3x size while the others
        // stay at 1x.
        if (activeDepartment.m_departmentPersistentData.m_thresholdOfCertainty < 33)
        {
            this.m_buttonCertaintyLow.GetComponent<IconButtonController>().SetIcon(2481);
            this.m_buttonCertaintyMedium.GetComponent<IconButtonController>().SetIcon(2482);
            this.m_buttonCertaintyHigh.GetComponent<IconButtonController>().SetIcon(2484);
            this.SetButtonSize(1.3f, 1f, 1f);
            this.m_textCertainty.GetComponent<Text>().text = Localize("CERTAINTY_LOW");
        }
        else if (activeDepartment.m_departmentPersistentData.m_thresholdOfCertainty < 66)
        {
            this.m_buttonCertaintyLow.GetComponent<IconButtonController>().SetIcon(2480);
            this.m_buttonCertaintyMedium.GetComponent<IconButtonController>().SetIcon(2483);
            this.m_buttonCertaintyHigh.GetComponent<IconButtonController>().SetIcon(2484);
            this.SetButtonSize(1f, 1.3f, 1f);
            this.m_textCertainty.GetComponent<Text>().text = Localize("CERTAINTY_MEDIUM");
        }
        else
        {
            this.m_buttonCertaintyLow.GetComponent<IconButtonController>().SetIcon(2480);
            this.m_buttonCertaintyMedium.GetComponent<IconButtonController>().SetIcon(2482);
            this.m_buttonCertaintyHigh.GetComponent<IconButtonController>().SetIcon(2485);
            this.SetButtonSize(1f, 1f, 1.3f);
            this.m_textCertainty.GetComponent<Text>().text = Localize("CERTAINTY_HIGH");
        }
        UIManager.UpdateFont(this.m_textCertainty);
    }

    /// <summary>
    /// Clears every click listener on the chief-doctor button before adding one. Both Init and
    /// UpdateEmployees call this, so without the clear each call would stack another listener.
    /// </summary>
    private void AddSeletionListeners()
    {
        Button button = this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);
        button.onClick.RemoveAllListeners();
        UnityAction workItem = delegate
        {
            // The doctor count is read at click time from the then-active department, not captured
            // when the listener is added.
            if (Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_doctors.Count > 0)
            {
                this.m_selectChiefDoctorPanel.SetActive(true);
            }
        };
        this.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(workItem);
    }

    /// <summary>
    /// Assigns the doctor at the given index as chief of the active department. It always reports
    /// true to the selection panel.
    /// </summary>
    public bool OnDoctorSelected(int index)
    {
        Hospital.Instance.GetActiveDepartment().SetChiefDoctor(index, true);
        return true;
    }

    /// <summary>
    /// Picks one of four requirement arrays and the matching button list and panel from (clinic,
    /// shared). A null array creates nothing. Required rooms (MinCount above zero) come before
    /// optional ones, hidden rooms are skipped, and buttonIndex runs on across both passes.
    /// </summary>
    public void CreateRoomButtons(bool clinic, bool shared)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        GameDBDepartmentRoomRequirement[] roomRequirements = clinic ? (shared ? departmentType.SharedRoomsClinic : departmentType.RequiredRoomsClinic) : (shared ? departmentType.SharedRoomsHospitalization : departmentType.RequiredRoomsHospitalization);
        List<GameObject> roomButtons = clinic ? (shared ? this.m_roomButtonsShared : this.m_roomButtons) : (shared ? this.m_roomButtonsHospitalizationShared : this.m_roomButtonsHospitalization);
        if (roomRequirements == null)
        {
            return;
        }
        GameObject roomPanel = clinic ? (shared ? this.m_roomPanelClinicShared : this.m_roomPanelClinic) : (shared ? this.m_roomPanelHospitalizationShared : this.m_roomPanelHospitalization);
        int buttonIndex = 0;
        // Shared panels fill two rows per column and the others four, filled column by column.
        int rows = shared ? 2 : 4;
        foreach (GameDBDepartmentRoomRequirement roomRequirement in roomRequirements)
        {
            if (roomRequirement.MinCount > 0 && !roomRequirement.RoomDatabaseEntryRef.Entry.Hidden)
            {
                roomButtons.Add(this.CreateRoomButton(buttonIndex++, roomRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), roomPanel, rows));
            }
        }
        foreach (GameDBDepartmentRoomRequirement roomRequirement in roomRequirements)
        {
            if (roomRequirement.MinCount == 0 && !roomRequirement.RoomDatabaseEntryRef.Entry.Hidden)
            {
                roomButtons.Add(this.CreateRoomButton(buttonIndex++, roomRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), roomPanel, rows));
            }
        }
    }

    /// <summary>
    /// Must use the same filters and order as CreateRoomButtons so that roomButtons[buttonIndex] is the button for
    /// this requirement.
    /// </summary>
    public void UpdateRoomButtons(bool clinic, bool shared)
    {
        // Required rooms are colored by whether any room of that type has its equipment. Optional
        // rooms always use the success color and shift their icon index by one when
        // InsuranceManager reports the room locked.
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        GameDBDepartmentRoomRequirement[] roomRequirements = clinic ? (shared ? departmentType.SharedRoomsClinic : departmentType.RequiredRoomsClinic) : (shared ? departmentType.SharedRoomsHospitalization : departmentType.RequiredRoomsHospitalization);
        List<GameObject> roomButtons = clinic ? (shared ? this.m_roomButtonsShared : this.m_roomButtons) : (shared ? this.m_roomButtonsHospitalizationShared : this.m_roomButtonsHospitalization);
        if (roomRequirements == null)
        {
            return;
        }
        int buttonIndex = 0;
        foreach (GameDBDepartmentRoomRequirement roomRequirement in roomRequirements)
        {
            if (roomRequirement.MinCount > 0 && !roomRequirement.RoomDatabaseEntryRef.Entry.Hidden)
            {
                string typeID = roomRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString();
                // The color is hazard when the department has no room of this type with equipment.
                // UpdateRoomButton recomputes the same count for the label.
                Color color = (Hospital.Instance.m_activeDepartment.GetEntity().GetRoomCountWithEquipment(typeID) > 0) ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
                this.UpdateRoomButton(roomButtons[buttonIndex], typeID, roomRequirement.RoomDatabaseEntryRef.Entry.IconIndex, color);
                this.UpdateRoomButtonScale(roomButtons[buttonIndex]);
                buttonIndex++;
            }
        }
        foreach (GameDBDepartmentRoomRequirement roomRequirement in roomRequirements)
        {
            if (roomRequirement.MinCount == 0 && !roomRequirement.RoomDatabaseEntryRef.Entry.Hidden)
            {
                bool locked = InsuranceManager.Instance.IsRoomLocked(roomRequirement.RoomDatabaseEntryRef.Entry);
                this.UpdateRoomButton(roomButtons[buttonIndex], roomRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), roomRequirement.RoomDatabaseEntryRef.Entry.IconIndex + (locked ? 1 : 0), UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
                this.UpdateRoomButtonScale(roomButtons[buttonIndex]);
                buttonIndex++;
            }
        }
    }

    /// <summary>
    /// Called every frame for every room button. The button image is scaled to 1.1 while hovered
    /// and back to 1 otherwise, which gives hover feedback without animation.
    /// </summary>
    private void UpdateRoomButtonScale(GameObject roomButton)
    {
        HoverTooltipDelay hoverTooltipDelay = roomButton.GetComponentInChildren<HoverTooltipDelay>();
        if (hoverTooltipDelay.IsMouseOver())
        {
            roomButton.GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        }
        else
        {
            roomButton.GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Grid position comes from the index: column = index / rows and row = index % rows. With rows
    /// = 4, index 5 gives column 1 and row 1, so x = 50 + 115 = 165 and y = -18 - 26 = -44.
    /// </summary>
    private GameObject CreateRoomButton(int index, string typeID, GameObject roomPanel, int rows)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>((GameObject)StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
        int column = index / rows;
        int row = index % rows;
        gameObject.transform.SetParent(roomPanel.transform, false);
        SetPosition(gameObject, (float)(50 + column * 115), (float)(-18 - row * 26));
        // The closure captures this button's typeID, so each button reports its own room type to
        // the map editor when clicked.
        gameObject.GetComponentInChildren<Button>().onClick.AddListener(delegate
        {
            MapEditorUIController.Instance.OnRoomButtonAction(typeID);
        });
        gameObject.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        // Adds hover tracking for UpdateRoomButtonScale and a building-mode controller set up for
        // this room type.
        gameObject.GetComponentInChildren<Button>().gameObject.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.ROOM, typeID);
        return gameObject;
    }

    /// <summary>
    /// The label is the localized room type ID and the value is the active department's count of
    /// equipped rooms of that type. Icon and color come from the caller.
    /// </summary>
    private void UpdateRoomButton(GameObject prefabButon, string typeID, int iconIndex, Color color)
    {
        int roomCountWithEquipment = Hospital.Instance.GetActiveDepartment().GetRoomCountWithEquipment(typeID);
        prefabButon.GetComponentInChildren<SegmentItemIconTextTextIconController>().UpdateData(Localize(typeID), roomCountWithEquipment.ToString(), iconIndex, color);
    }

    /// <summary>
    /// Each certainty button is a square 30 units wide times its factor. A factor of 1.3 gives 39
    /// by 39 for the selected band.
    /// </summary>
    private void SetButtonSize(float low, float medium, float high)
    {
        this.m_buttonCertaintyLow.GetComponent<RectTransform>().sizeDelta = new Vector2(30f * low, 30f * low);
        this.m_buttonCertaintyMedium.GetComponent<RectTransform>().sizeDelta = new Vector2(30f * medium, 30f * medium);
        this.m_buttonCertaintyHigh.GetComponent<RectTransform>().sizeDelta = new Vector2(30f * high, 30f * high);
    }

    /// <summary>
    /// Prefers the skill's custom icon asset when one is set, and otherwise uses its indexed icon.
    /// </summary>
    private static Sprite GetSkillIcon(GameDBSkill skill)
    {
        return (skill.CustomIconAssetRef != null) ? IconManager.Instance.GetIcon(skill.CustomIconAssetRef.XmlID) : IconManager.Instance.GetIcon(skill.IconIndex);
    }

    /// <summary>
    /// Clinic mode compares the department with the emergency department found through
    /// MapScriptInterface. Emergency shows the general-medicine skill and the doctor icon, while
    /// other departments show their first doctor specialization and that skill's icon.
    /// Hospitalization mode lists both day and night doctor minimums.
    /// </summary>
    public void ShowDoctorTooltip(Department department, bool clinic = false)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        if (clinic)
        {
            if (department == MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")))
            {
                string description = Localize("DOCTOR_CLINIC_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_GENERAL_MEDICINE").DatabaseID.ToString()) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinClinicnDoctorsDay + "\n";
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DOCTOR"), description, IconManager.ICON_DOCTOR_MANAGEMENT - 5, TextAnchor.UpperLeft);
            }
            else
            {
                Sprite icon = GetSkillIcon(departmentType.FirstDoctorSpecialization.Entry);
                string description = Localize("DOCTOR_CLINIC_DESCRIPTION") + " " + StringTable.GetInstance().GetLocalizedText((DatabaseEntry)departmentType.FirstDoctorSpecialization.Entry) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinClinicnDoctorsDay;
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DOCTOR"), description, icon, TextAnchor.UpperLeft);
            }
        }
        else
        {
            Sprite icon = GetSkillIcon(departmentType.FirstDoctorSpecialization.Entry);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(Localize("DOCTOR_HOSPITALIZATION_DESCRIPTION"));
            stringBuilder.Append(" ");
            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText((DatabaseEntry)departmentType.FirstDoctorSpecialization.Entry));
            stringBuilder.Append("\n\n");
            stringBuilder.Append(Localize("STAFF_HOSPITALIZATION_REQUIRED"));
            stringBuilder.Append("\n");
            stringBuilder.Append(Localize("STAFF_HOSPITALIZATION_COUNT_DAY"));
            stringBuilder.Append(departmentType.MinHospitalizationDoctorsDay);
            stringBuilder.Append("\n");
            stringBuilder.Append(Localize("STAFF_HOSPITALIZATION_COUNT_NIGHT"));
            stringBuilder.Append(departmentType.MinHospitalizationDoctorNight);
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("DOCTOR"), stringBuilder.ToString(), icon, TextAnchor.UpperLeft);
        }
    }

    /// <summary>
    /// The icon comes from the department's first doctor specialization, while the text names its
    /// surgery specialization and the day surgeon minimum.
    /// </summary>
    public void ShowHospitalizationSurgeonTooltip(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        Sprite icon = GetSkillIcon(departmentType.FirstDoctorSpecialization.Entry);
        string description = Localize("SURGEON_DESCRIPTION") + " " + StringTable.GetInstance().GetLocalizedText((DatabaseEntry)departmentType.SurgerySpecialization.Entry) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinSurgeonsDay;
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("SURGEON"), description, icon, TextAnchor.UpperLeft);
    }

    /// <summary>
    /// ICU gets a short description. Other departments fill a three-argument localized template
    /// with the skill name and two count blocks, regular and ICU, each giving day and night
    /// anesthesiologists, and then append the day minimum.
    /// </summary>
    public void ShowHospitalizationAnesthesiologistTooltip(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        string skill = StringTable.GetInstance().GetLocalizedText((DatabaseEntry)Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY"));
        if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("ANESTHESIOLOGIST"), Localize("ANESTHESIOLOGIST_DESCRIPTION") + " " + skill, IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
        else
        {
            var validity = department.m_departmentPersistentData.m_departmentValidity;
            string regular = "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + " " + validity.m_anesthesiologistsDay + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_NIGHT") + " " + validity.m_anesthesiologistsNight + "\n";
            string icu = "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + " " + validity.m_anesthesiologistsDayICU + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_NIGHT") + " " + validity.m_anesthesiologistsNightICU;
            string description = StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGIST_DESCRIPTION_V2", new string[] { skill, regular, icu }) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinAnestezilogistDay;
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("ANESTHESIOLOGIST"), description, IconManager.ICON_ANESTEZIOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
    }

    /// <summary>
    /// Describes nurses with the patient-care skill name and lists the day and night inpatient
    /// nurse minimums.
    /// </summary>
    public void ShowHospitalizationNurseTooltip(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        string description = Localize("NURSE_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_QUALIF_PATIENT_CARE").DatabaseID.ToString()) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinHospitalizationNursesDay + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_NIGHT") + departmentType.MinHospitalizationNursesNight;
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("NURSE"), description, IconManager.ICON_NURSE_MANAGEMENT - 5, TextAnchor.UpperLeft);
    }

    public void ShowHospitalizationSurgeryNurseTooltip(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        string description = Localize("SURGERY_NURSE_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY").DatabaseID.ToString()) + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinSurgeryNurseDay;
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("SURGERY_NURSE"), description, IconManager.ICON_SURGERY_NURSE_MANAGEMENT - 5, TextAnchor.UpperLeft);
    }

    public void ShowReceptionistTooltip()
    {
        string description = Localize("RECEPTIONIST_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST").DatabaseID.ToString());
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("RECEPTIONIST"), description, IconManager.ICON_RECEPTIONOIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
    }

    /// <summary>
    /// Uses the department's lab qualification for the icon and skill text when one is set, and
    /// otherwise the generic technologist icon and the science-education skill. Only radiology
    /// appends a day technologist minimum and uses the radiologist heading.
    /// </summary>
    public void ShowClinicTechnologistTooltip(Department department)
    {
        GameDBDepartment departmentType = department.m_departmentPersistentData.m_departmentType.Entry;
        Sprite icon = IconManager.Instance.GetIcon(IconManager.ICON_TECHNOLOGIST_MANAGEMENT - 5);
        if (departmentType.LabQualification != null)
        {
            icon = GetSkillIcon(departmentType.LabQualification.Entry);
        }
        string qualification = (departmentType.LabQualification == null) ? Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION").DatabaseID.ToString()) : StringTable.GetInstance().GetLocalizedText((DatabaseEntry)departmentType.LabQualification.Entry);
        GameDBDepartment radiology = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
        if (departmentType == radiology)
        {
            string description = Localize("LAB_TECHNOLOGIST_DESCRIPTION") + " " + qualification + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + "\n" + Localize("STAFF_HOSPITALIZATION_COUNT_DAY") + departmentType.MinClinicnTechnologistDay;
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_RADIOLOGIST"), description, icon, TextAnchor.UpperLeft);
        }
        else
        {
            string title = (departmentType.TechnologistNameOverride != null) ? Localize(departmentType.TechnologistNameOverride) : Localize("LAB_TECHNOLOGISTS");
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(title, Localize("LAB_TECHNOLOGIST_DESCRIPTION") + " " + qualification, icon, TextAnchor.UpperLeft);
        }
    }

    public void ShowCardiologistTooltip()
    {
        string description = Localize("LAB_TECHNOLOGIST_CARDIO_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY").DatabaseID.ToString());
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_CARDIO"), description, IconManager.ICON_CARDIOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
    }

    /// <summary>
    /// Non-neurology departments get the USG technologist tooltip. Neurology gets a neuro heading
    /// and icon, with the neurology skill name appended to the description text.
    /// </summary>
    public void ShowSpecialTechnologistTooltip(Department department)
    {
        if (department.m_departmentPersistentData.m_departmentType.Entry != Database.Instance.GetEntry<GameDBDepartment>("DPT_NEUROLOGY"))
        {
            string description = Localize("LAB_TECHNOLOGIST_USG_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG").DatabaseID.ToString());
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_USG"), description, IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
        else
        {
            string description = Localize("LAB_TECHNOLOGIST_CARDIO_DESCRIPTION") + " " + Localize(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY").DatabaseID.ToString());
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("LAB_TECHNOLOGIST_NEURO"), description, IconManager.ICON_NEUROLOG_MANAGEMENT - 5, TextAnchor.UpperLeft);
        }
    }

    public void ShowJanitorsTooltip()
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("JANITOR"), Localize("JANITOR_DESCRIPTION"), IconManager.ICON_JANITOR_MANAGEMENT - 5, TextAnchor.UpperLeft);
    }

    /// <summary>
    /// The description ends with the required-count label directly followed by the type's minimum
    /// stretcher count, and uses a fixed icon index.
    /// </summary>
    private void ShowStretchersTooltip(Department department)
    {
        string description = Localize("STRETCHERS_DESCRIPTION") + " " + "\n\n" + Localize("STAFF_HOSPITALIZATION_REQUIRED") + department.m_departmentPersistentData.m_departmentType.Entry.MinStretchers;
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(Localize("STRETCHERS"), description, 214, TextAnchor.UpperLeft);
    }
}
