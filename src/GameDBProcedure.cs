using System;

using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

/// <summary>
/// Procedure definition read from XML; most members have private setters, so values are expected to
/// come only from deserialization.
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBProcedure : DatabaseEntry {

	/// <summary>
	/// Number of staff needed regardless of which role they fill.
	/// </summary>
	[XmlElement]
	public int RequiredIndistinctEmployeeCount { get; private set; }

	[XmlArray("RequiredSkillsToPrescribe")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredSkillsToPrescribe { get; private set; }

	/// <summary>
	/// The XML list element name differs from the property name, so renaming the property does not
	/// change the data format.
	/// </summary>
	[XmlArray("RequiredDoctorQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredDoctorQualifications { get; private set; }

	[XmlArray("RequiredDoctorRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredDoctorRoles { get; private set; }

	[XmlArray("FallbackDoctorDepartments")]
	[XmlArrayItem("DepartmentRef")]
	public DatabaseEntryRef<GameDBDepartment>[] FallbackDoctorDepartments { get; private set; }

	[XmlArray("RequiredNurseQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredNurseQualifications { get; private set; }

	[XmlArray("RequiredNurseRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredNurseRoles { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredStatLabQualificationRef { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredJanitorQualificationRef { get; private set; }

	/// <summary>
	/// Public fields rather than properties, so code outside the class can reassign them after
	/// loading.
	/// </summary>
	[XmlElement]
	public DressLevel DressLevel;

	[XmlElement]
	public DressLevel DressLevelAfter;

	[XmlElement]
	public HospitalizationLevel HospitalizationLevel;

	/// <summary>
	/// Procedure-level equipment items, each matched by tag, separate from the room type's own
	/// equipment requirements.
	/// </summary>
	[XmlArray("RequiredEquipmentList")]
	[XmlArrayItem("RequiredEquipment")]
	public RequiredEquipment[] RequiredEquipment { get; private set; }

	[XmlArray("RequiredRoomTypeList")]
	[XmlArrayItem("RequiredRoomTypeRef")]
	public DatabaseEntryRef<GameDBRoomType>[] RequiredRoomTypes { get; private set; }

	[XmlArray("RequiredRoomTags")]
	[XmlArrayItem("Tag")]
	public string[] RequiredRoomTags { get; private set; }

	[XmlElement]
	public bool AllowedOutsideOfRoom { get; private set; }

	[XmlElement]
	public string ProcedureScript { get; private set; }

	[XmlElement]
	public int Priority { get; private set; }

	[XmlElement]
	public StaffSelectionRules StaffSelectionRules;

	[XmlElement]
	public int AnimationFrame { get; private set; }

	[XmlElement]
	public AnimationSetup AnimationSetupLying { get; private set; }

	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; private set; }

	[XmlElement]
	public bool Biohazard { get; private set; }

	[XmlElement]
	public bool BottomProcedure { get; private set; }

	[XmlElement]
	public bool TopProcedure { get; private set; }

	/// <summary>
	/// Null when the XML has no Complications element; callers should check before iterating.
	/// </summary>
	[XmlArray("Complications")]
	[XmlArrayItem("Complication")]
	public GameDBProcedureComplication[] Complications { get; private set; }

	[XmlElement]
	public ProcedureAnimationState ProcedureAnimationState;

	[XmlElement]
	public GameDBProcedureCollapseTreatment CollapseTreatment;

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> DetachedDepartmentRef { get; private set; }

	[XmlElement]
	public BedPositionsStaff BedPositionsStaff { get; private set; }

	[XmlElement]
	public bool ReplacementSurgery { get; private set; }

	[XmlElement]
	public string SpeechBubbleRefPlease { get; private set; }

	[XmlElement]
	public string SpeechBubbleRefUse { get; private set; }

	[XmlElement]
	public bool EquipmentFromAnyDepartment { get; private set; }

	[XmlElement]
	public bool RequiredMobileWorkStationEquipmentSwitch { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> FallbackLabDepartmentRef { get; private set; }

	[XmlElement]
	public bool IgnoreRoles { get; private set; }

	[XmlElement]
	public string OptionalEquipment { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBEmployeeRole> EmployeeRoleRef { get; private set; }

	/// <summary>
	/// The element name is spelled as it appears in the data files; renaming it would stop existing
	/// XML from binding.
	/// </summary>
	[XmlElement]
	public string IgnoreDepratmentForRoom { get; private set; }

	/// <summary>
	/// A parameterless constructor is required by XmlSerializer.
	/// </summary>
	public GameDBProcedure() : base() {

	}

}
