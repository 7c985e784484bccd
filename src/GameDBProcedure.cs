/*
 * Describes a procedure as XML-bound data with no logic: staff counts and qualifications, roles,
 * rooms and equipment, dress and hospitalization levels, animation setups, complications and
 * speech-bubble references. References to skills, roles, departments and room types are
 * DatabaseEntryRef values that other code resolves. Elements missing from the XML leave members at
 * their defaults, so arrays stay null, bools false and numbers zero, and callers must allow for
 * that. Nested AnimationSetup, BedPositionsStaff and RequiredEquipment objects come from child
 * elements of the same entry.
 */
using System;

using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

/// <summary>
/// Procedure definition read from XML; most members have setters, so values are expected to
/// come only from deserialization.
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBProcedure : DatabaseEntry {

	[XmlElement]
	public int RequiredIndistinctEmployeeCount { get; set; }

	/// <summary>
	/// XmlArray names the wrapping element and XmlArrayItem names each child, so this reads a
	/// RequiredSkillsToPrescribe element holding SkillRef children; renaming the property alone
	/// leaves the XML format unchanged.
	/// </summary>
	[XmlArray("RequiredSkillsToPrescribe")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredSkillsToPrescribe { get; set; }

	/// <summary>
	/// The XML name differs from the C# name here: the list element is
	/// RequiredDoctorQualificationList, so data files must use that name, not the property name.
	/// </summary>
	[XmlArray("RequiredDoctorQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredDoctorQualifications { get; set; }

	[XmlArray("RequiredDoctorRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredDoctorRoles { get; set; }

	[XmlArray("FallbackDoctorDepartments")]
	[XmlArrayItem("DepartmentRef")]
	public DatabaseEntryRef<GameDBDepartment>[] FallbackDoctorDepartments { get; set; }

	[XmlArray("RequiredNurseQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredNurseQualifications { get; set; }

	[XmlArray("RequiredNurseRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredNurseRoles { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredStatLabQualificationRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredJanitorQualificationRef { get; set; }

	/// <summary>
	/// These are public fields, not properties, but XmlSerializer fills them the same way, from an
	/// element named after the field.
	/// </summary>
	[XmlElement]
	public DressLevel DressLevel;

	[XmlElement]
	public DressLevel DressLevelAfter;

	[XmlElement]
	public HospitalizationLevel HospitalizationLevel;

	/// <summary>
	/// Each RequiredEquipment child carries its own Tag, optional flag and duration, so one
	/// procedure can list several pieces of equipment.
	/// </summary>
	[XmlArray("RequiredEquipmentList")]
	[XmlArrayItem("RequiredEquipment")]
	public RequiredEquipment[] RequiredEquipment { get; set; }

	[XmlArray("RequiredRoomTypeList")]
	[XmlArrayItem("RequiredRoomTypeRef")]
	public DatabaseEntryRef<GameDBRoomType>[] RequiredRoomTypes { get; set; }

	[XmlArray("RequiredRoomTags")]
	[XmlArrayItem("Tag")]
	public string[] RequiredRoomTags { get; set; }

	[XmlElement]
	public bool AllowedOutsideOfRoom { get; set; }

	[XmlElement]
	public string ProcedureScript { get; set; }

	[XmlElement]
	public int Priority { get; set; }

	[XmlElement]
	public StaffSelectionRules StaffSelectionRules;

	[XmlElement]
	public int AnimationFrame { get; set; }

	[XmlElement]
	public AnimationSetup AnimationSetupLying { get; set; }

	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; set; }

	[XmlElement]
	public bool Biohazard { get; set; }

	[XmlElement]
	public bool BottomProcedure { get; set; }

	[XmlElement]
	public bool TopProcedure { get; set; }

	[XmlArray("Complications")]
	[XmlArrayItem("Complication")]
	public GameDBProcedureComplication[] Complications { get; set; }

	[XmlElement]
	public ProcedureAnimationState ProcedureAnimationState;

	[XmlElement]
	public GameDBProcedureCollapseTreatment CollapseTreatment;

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> DetachedDepartmentRef { get; set; }

	[XmlElement]
	public BedPositionsStaff BedPositionsStaff { get; set; }

	[XmlElement]
	public bool ReplacementSurgery { get; set; }

	[XmlElement]
	public string SpeechBubbleRefPlease { get; set; }

	[XmlElement]
	public string SpeechBubbleRefUse { get; set; }

	[XmlElement]
	public bool EquipmentFromAnyDepartment { get; set; }

	[XmlElement]
	public bool RequiredMobileWorkStationEquipmentSwitch { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> FallbackLabDepartmentRef { get; set; }

	[XmlElement]
	public bool IgnoreRoles { get; set; }

	[XmlElement]
	public string OptionalEquipment { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBEmployeeRole> EmployeeRoleRef { get; set; }

	/// <summary>
	/// The element name is taken from this member name as spelled, so changing the spelling would
	/// stop existing XML from filling it.
	/// </summary>
	[XmlElement]
	public string IgnoreDepratmentForRoom { get; set; }

	public GameDBProcedure() : base() {

	}

}
