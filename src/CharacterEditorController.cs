using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Character editor panel of the hiring screen (doctor mode). Instance is set once the panel has
/// been active, so callers test it for null before it has.
/// </summary>
public class CharacterEditorController : MonoBehaviour
{
    private static CharacterEditorController sm_instance;
    public static CharacterEditorController Instance
    {
        get { return sm_instance; }
    }

    /// <summary>
    /// The kind of employee the hiring panel shows, kept in step with its selection (the editor's
    /// create button makes a doctor whatever the kind).
    /// </summary>
    public SolrelixTypes m_characterType;

    /// <summary>
    /// The editor's hiring card: it shows the doctor the editor creates and hires him as the hiring
    /// panel's cards hire theirs (at the bound workspace, or dropped on the map).
    /// </summary>
    public GameObject m_hiringCard;
    public GameObject m_buttonCreate;

    void Awake()
    {
        sm_instance = this;
        m_hiringCard.GetComponent<HiringCardCharacterPanelController>().Init(MapEditorUIController.Instance.m_hiringPanel);
        m_buttonCreate.GetComponent<Button>().onClick.AddListener(OnButtonCreateClicked);
    }

    void OnDestroy()
    {
        if (sm_instance == this)
        {
            sm_instance = null;
        }
    }

    /// <summary>
    /// Follows the hiring panel's character type. The hiring panel passes opened = true from its
    /// editor button, right after showing the panel; the type is taken the same way either way.
    /// </summary>
    public void SetCharacterType(SolrelixTypes characterType, bool opened = false)
    {
        m_characterType = characterType;
    }

    /// <summary>
    /// The create button: a new doctor for the department the hiring panel shows, at its lowest
    /// doctor level, made player-created and hired through the editor's card (at the workspace, or
    /// picked up to be placed). He counts among the created doctors when he is hired into the
    /// hospital (HiringManager.Hire); a doctor the card refuses is destroyed.
    /// </summary>
    private void OnButtonCreateClicked()
    {
        Department department = Hospital.Instance.m_activeDepartment.GetEntity();
        GameDBDepartment departmentType = department.GetDepartmentType();
        int level = System.Math.Max(1, departmentType.MinDoctorLevel);
        Entity doctor = SolrelixEntityFactory.CreateCharacterDoctor(departmentType, null, Vector2i.ZERO_VECTOR, level, level + 1, null, null);
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        employee.m_state.m_hiredForDepartment = departmentType;
        employee.m_state.m_hiredLevel = level;
        employee.m_state.m_hiredSalaryRandomization = Random.Range(0f, 1f);
        employee.m_state.m_employeeType = SolrelixTypes.CharacterDoctor;
        employee.m_state.m_playerCreatedCharacter = true;
        PortraitManager.Instance.CreatePortraitSlot(doctor);

        HiringCardCharacterPanelController card = m_hiringCard.GetComponent<HiringCardCharacterPanelController>();
        card.FillPersonalInfo(doctor);
        card.m_buttonHire.GetComponent<Button>().onClick.Invoke();

        if (HiringManager.Instance.HiredCharacter != doctor && !Hospital.Instance.m_characters.Contains(doctor))
        {
            PortraitManager.Instance.DestroyPortraitGeometry(doctor);
            doctor.Destroy();
        }
    }
}
