/*
 * Keeps one registry from tooltip component type to its tooltip GameObject and exposes it through
 * a static Instance. Awake creates the empty registry and claims Instance. The first Update
 * registers every inspector-assigned tooltip, activating each one and calling
 * UIFactory.SetParentToCanvas with this manager's GameObject. Lookups made before that first
 * Update, or for a type whose field was left unassigned, return null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TooltipManager : MonoBehaviour {
    public GameObject m_tooltipText;
    public GameObject m_tooltipHeadingIconText;
    public GameObject m_tooltipHeadingIconSmallText;
    public GameObject m_tooltiDiagnosis;
    public GameObject m_tooltipSymptom;
    public GameObject m_tooltipTreatment;
    public GameObject m_tooltipExamination;
    public GameObject m_tooltipPatient;
    public GameObject m_tooltipStaff;
    public GameObject m_tooltipRooms;
    public GameObject m_tooltipObject;
    public GameObject m_tooltipWall;
    public GameObject m_tooltipDoor;
    public GameObject m_tooltipFloor;
    public GameObject m_tooltipPrefabObject;
    public GameObject m_tooltipCompositeObject;
    public GameObject m_tooltipPerks;
    public GameObject m_tooltipTextList;
    public GameObject m_tooltiAvailabilityCheck;
	public GameObject m_tooltipDepartmentStatus;
	public GameObject m_tooltipPrestige;
	public GameObject m_tooltipPrestigeDepartment;
	public GameObject m_tooltipExaminationLegend;
	public GameObject m_tooltipTreatmentLegend;
	public GameObject m_tooltipSymptomLegend;
	public GameObject m_tooltipEvents;
	public GameObject m_tooltipStatic;

    /// <summary>
    /// Set by the most recently awakened manager.
    /// </summary>
    public static TooltipManager Instance { get; private set; }

    /// <summary>
    /// Keyed by the tooltip's component type; for example, typeof(TooltipDoor) maps to
    /// m_tooltipDoor.
    /// </summary>
    private Dictionary<Type, GameObject> m_tooltips;
	/// <summary>
	/// Guards Update so that registration runs only once.
	/// </summary>
	private bool m_initialized = false;
    // Use this for initialization
    void Awake()
    {
        m_tooltips = new Dictionary<Type, GameObject>();
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A later manager destroys the earlier instance's component and takes over Instance.
            Destroy(Instance);
            Instance = this;
        }
    }

    public void Update()
    {
	    // Registration happens in Update rather than Awake, so the registry stays empty until this
	    // manager's first frame.
	    if(!m_initialized)
	    {
		    // Each line pairs a tooltip class with the object field set in the inspector;
		    // AddTooltipObject ignores a null field.
		    AddTooltipObject(typeof(TooltipText), m_tooltipText);
		    AddTooltipObject(typeof(TooltipHeadingIconTextController), m_tooltipHeadingIconText);
		    AddTooltipObject(typeof(TooltipHeadingIconSmallTextController), m_tooltipHeadingIconSmallText);
		    AddTooltipObject(typeof(TooltipDiagnosis), m_tooltiDiagnosis);
		    AddTooltipObject(typeof(TooltipSymptom), m_tooltipSymptom);
		    AddTooltipObject(typeof(TooltipTreatment), m_tooltipTreatment);
		    AddTooltipObject(typeof(TooltipExamination), m_tooltipExamination);
		    AddTooltipObject(typeof(TooltipPatient), m_tooltipPatient);
		    AddTooltipObject(typeof(TooltipStaff), m_tooltipStaff);
		    AddTooltipObject(typeof(TooltipRoom), m_tooltipRooms);
		    AddTooltipObject(typeof(TooltipObject), m_tooltipObject);
		    AddTooltipObject(typeof(TooltipWall), m_tooltipWall);
		    AddTooltipObject(typeof(TooltipDoor), m_tooltipDoor);
		    AddTooltipObject(typeof(TooltipFloor), m_tooltipFloor);
		    AddTooltipObject(typeof(TooltipPrefabObject), m_tooltipPrefabObject);
		    AddTooltipObject(typeof(TooltipCompositeObject), m_tooltipCompositeObject);
		    AddTooltipObject(typeof(TooltipPerks), m_tooltipPerks);
		    AddTooltipObject(typeof(TooltipTextList), m_tooltipTextList);
		    AddTooltipObject(typeof(TooltipAvailabilityCheck), m_tooltiAvailabilityCheck);
		    AddTooltipObject(typeof(TooltipDepartmentStatus), m_tooltipDepartmentStatus);
		    AddTooltipObject(typeof(TooltipPrestige), m_tooltipPrestige);
		    AddTooltipObject(typeof(TooltipPrestigeDepartment), m_tooltipPrestigeDepartment);
		    AddTooltipObject(typeof(TooltipExaminationLegend), m_tooltipExaminationLegend);
		    AddTooltipObject(typeof(TooltipTreatmentLegend), m_tooltipTreatmentLegend);
		    AddTooltipObject(typeof(TooltipSymptomLegend), m_tooltipSymptomLegend);
		    AddTooltipObject(typeof(TooltipEvents), m_tooltipEvents);
		    AddTooltipObject(typeof(TooltipStatic), m_tooltipStatic);
		    m_initialized = true;
	    }
    }

    /// <summary>
    /// Returns the registered GameObject for T, or null when T was never registered.
    /// </summary>
    public GameObject GetTooltip<T>() where T : Component
    {
        Type type = typeof(T);
        if(m_tooltips.ContainsKey(type))
        {
            return m_tooltips[type];
        }
        return null;
    }

	public T GetTooltipComponent<T>() where T : Component
	{
		Type type = typeof(T);
		if(m_tooltips.ContainsKey(type))
		{
			// Fetches T from the stored object, so the registered object must carry a T component
			// to give a non-null result.
			return m_tooltips[type].GetComponent<T>();
		}
		return null;
	}

    public void AddTooltipObject(Type type, GameObject tooltipObject)
    {
        // Unassigned fields are skipped, which leaves their type absent; a repeated type
        // overwrites the earlier entry.
        if(tooltipObject != null)
        {
            m_tooltips[type] = tooltipObject;
            tooltipObject.SetActive(true);
            UIFactory.SetParentToCanvas(tooltipObject, gameObject);
        }
    }
}
