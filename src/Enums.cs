/// <summary>
/// Plain enumerations with no attributes or methods. Every one except SegmentSize takes implicit
/// values counting up from 0 in declaration order. Inserting or reordering members therefore
/// changes the number behind each later name for anything that casts them to or from int. The zero
/// member is also what an unassigned field or default(...) holds, which matters wherever a
/// NONE-like member is not first. AnimatedModelRendererFilter, the first of them, runs from ALL = 0
/// to NO_LEGS_HEAD_TO_CAMERA = 4.
/// </summary>
public enum AnimatedModelRendererFilter {
    ALL,
    LEGS_ONLY,
    LEGS_ONLY_HEAD_TO_CAMERA,
    NO_LEGS,
    NO_LEGS_HEAD_TO_CAMERA
}

/// <summary>
/// CHARACTER = 0, PORTRAIT = 1 and OBJECT = 2, so an unassigned field reads as CHARACTER.
/// </summary>
public enum AnimatedModelType {
    CHARACTER,
    PORTRAIT,
    OBJECT
}

/// <summary>
/// CUSTOM is last at 4, and an unassigned field reads as FOUR_DIR.
/// </summary>
public enum AnimationSetConfiguration {
    FOUR_DIR,
    FOUR_DIR_MIRRORED,
    FOUR_DIR_LYING,
    EIGHT_DIR_MIRRORED,
    CUSTOM
}

/// <summary>
/// TEXTURE = 0 is the default, with ANIM_MODEL at 5 and PREFAB at 6.
/// </summary>
public enum AssetType {
    TEXTURE,
    TEXTURE_OBJECTS,
    TEXTURE_CUSTOM_SPRITE,
    TEXTURE_CUSTOM_PREFAB_SPRITE,
    SFX,
    ANIM_MODEL,
    PREFAB
}

/// <summary>
/// NONE = 0 makes an unassigned field mean NONE, and the eight positions take 1 through 8.
/// </summary>
public enum BedPositions {
    NONE,
    FEET_RIGHT,
    FEET_LEFT,
    FEET_RIGHT_UP,
    FEET_LEFT_UP,
    BODY_RIGHT,
    BODY_LEFT,
    HEAD_RIGHT,
    HEAD_LEFT
}

/// <summary>
/// NONE is last at 7, so default(BuildingModeItemType) and any unassigned field hold OBJECT, not
/// NONE; an empty choice has to be set to NONE explicitly.
/// </summary>
public enum BuildingModeItemType {
    OBJECT,
    FLOOR,
    WALL,
    DOOR,
    PREFAB,
    COMPOSITEOBJECT,
    ROOM,
    NONE
}

/// <summary>
/// Its only member, CLONE, is 0 and so is also the default.
/// </summary>
public enum ConfigurableKey {
    CLONE
}

/// <summary>
/// None = 0 is the default, with Options at 10.
/// </summary>
public enum DialogType {
    None,
    New,
    Load,
    LoadScenario,
    LoadDevScenario,
    Save,
    SaveScenario,
    CreateScenario,
    SavePrefab,
    PauseMenu,
    Options
}

/// <summary>
/// DOCTORS_NURSES (5) and ALL_EMPLOYEES (9) are plain values, not bit combinations of the single
/// roles, so comparing with DOCTOR does not match them.
/// </summary>
public enum DisplayedCharacterType {
    DOCTOR,
    NURSE,
    LAB_SPECIALIST,
    JANITOR,
    PARAMEDIC,
    DOCTORS_NURSES,
    DOCTOR_CLINIC,
    DOCTOR_HOSPITALIZATION,
    PATIENT,
    ALL_EMPLOYEES
}

public enum DisplayedSpecializationLevel {
    DOCTOR_FIRST,
    DOCTOR_SECOND,
    NURSE,
    LAB_SPECIALIST,
    JANITOR
}

public enum ExaminationType {
    EXAMINATION,
    OBSERVATION,
    INTERVIEW
}

/// <summary>
/// BELOW = 0 is the default, not NORMAL (1).
/// </summary>
public enum FloorRenderMode {
    BELOW,
    NORMAL,
    ABOVE_HIDDEN
}

public enum GameDBWorldEventModifierType {
    MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT,
    MODIFIED_PATIENT_NUMBERS_PERCENT,
    MODIFIED_INSURANCE_PAYMENTS_PERCENT,
    MODIFIED_DIAGNOSIS_TYPES,
    MODIFIED_STAFF_EFFICIENCY
}

public enum GameModeUILevel {
    DEBUG,
    NORMAL,
    HIDDEN
}

/// <summary>
/// There are thirty-nine members numbered 0 to 38. Appending keeps existing numbers, while
/// inserting shifts every later one; for example, SUCCESSFUL_EVENTS_IN_ROW_OF_TYPE would move from
/// 38 to 39.
/// </summary>
public enum InsuranceCompanyConditionType {
    TREATED_PATIENTS,
    TREATED_IMMOBILE_PATIENTS,
    TREATED_PATIENTS_PER_DAY,
    TREATMENT_SUCCESS_RATE,
    TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT,
    WORKING_ROOMS,
    WORKING_CLINIC_AT_DEPARTMENT,
    WORKING_HOSPITALIZATION_AT_DEPARTMENT,
    PRESTIGE,
    PRESTIGE_AT_DEPARTMENT,
    NUMBER_OF_AMBULANCES,
    BALANCE,
    BANK_BALANCE,
    PROFITABLE_DAYS,
    PROFIT_PER_DAY_AT_DEPARTMENT,
    SAVE_PATIENT_AFTER_COLLAPSES,
    WORKING_CLINIC_AT_ANY_SPECIALIZED_DEPARTMENT,
    WORKING_HOSPITALIZATION_AT_ANY_SPECIALIZED_DEPARTMENT,
    PRESTIGE_AT_ANY_SPECIALIZED_DEPARTMENT,
    TREATED_PATIENTS_PER_DAY_AT_ANY_SPECIALIZED_DEPARTMENT,
    PERFORM_SURGERY,
    SUCCESSFUL_EVENTS_OF_TYPE,
    SUCCESSFUL_EVENTS_IN_ROW,
    NUMBER_OF_FULLY_WORKING_DEPARTMENTS,
    NO_PATIENTS_SENT_AWAY_OR_WENT_AWAY_DAYS,
    NO_DEAD_PATIENTS_DAYS,
    CREATED_DOCTORS,
    CREATED_DOCTORS_AT_DEPARTMENT,
    TREATED_PATIENTS_WITH_INTERN_MODE_AT_DEPARTMENT,
    TREATED_PATIENTS_WITH_RESIDENT_MODE_AT_DEPARTMENT,
    TREATED_PATIENTS_WITH_SPECIALIST_MODE_AT_DEPARTMENT,
    TREATED_CONTROLLED_PATIENTS_AT_DEPARTMENT,
    REACHED_CERTAIN_LEVEL_WITH_CREATED_CHARACTER,
    NO_DEAD_CONTROLLED_PATIENTS_DAYS,
    TREATED_CONTROLLED_DOCTORS_PATIENTS,
    CORRECTLY_DIAGNOSED_CONTROLLED_DOCTORS_PATIENTS,
    REACHED_DOCTORS_RATING,
    PERFORM_SURGERY_AT_DEPARTMENT,
    SUCCESSFUL_EVENTS_IN_ROW_OF_TYPE
}

/// <summary>
/// NONE = 0 is the default, and the nineteen members run to
/// EXPERIENCE_POINTS_FOR_CREATED_CHARACTERS = 18.
/// </summary>
public enum InsuranceCompanyReward {
    NONE,
    UNLOCK_ROOM,
    UNLOCK_DEPARTMENT,
    UNLOCK_DEPARTMENT_HOSPITALIZATION,
    MONEY_GRANT,
    MORE_MOBILE_PATIENTS,
    MORE_IMMOBILE_PATIENTS,
    UNLOCK_AMBULANCES,
    UNLOCK_EVENT,
    GET_GREAT_INTERNS,
    FINISH_DEMO,
    PRESTIGE_BONUS,
    UNLOCK_ALL_HOSPITALIZATIONS,
    SET_MOBILE_PATIENT_COUNT,
    SET_IMMOBILE_PATIENT_COUNT,
    UNLOCK_EVENTS,
    UNLOCK_RANDOM_EVENTS,
    EXPERIENCE_POINTS_FOR_CONTROLLED_DOCTORS,
    EXPERIENCE_POINTS_FOR_CREATED_CHARACTERS
}

public enum LevelCategory {
    HIDDEN,
    CAMPAIGN,
    SANDBOX,
    SCENARIO,
    SCENARIO_WORKSHOP,
    DLC_CAMPAIGN
}

/// <summary>
/// None = 0 is the default, and the other three take 1, 2 and 3 in declaration order.
/// </summary>
public enum LoadingState {
    None,
    EnableLoadScreen,
    Load,
    DisableLoadScreen
}

public enum LogisticsUIControllerMode {
    ACTIVE_DEPARTMENT,
    ALL_DEPARTMENT_WORKSPACES
}

/// <summary>
/// None = 0 is the default, and thirty members run to SelectingRoomForJanitor = 29.
/// </summary>
public enum MapEditorState {
    None,
    PlacingFoundations,
    PlacingFloor,
    CloningFloor,
    PlacingWall,
    PlacingWallRectangle,
    CloningWall,
    PlacingDoor,
    CloningDoor,
    PlacingRoom,
    PlacingObject,
    PlacingObjectToWall,
    PlacingCharacter,
    CreatingPrefab,
    PlacingPrefab,
    PlacingPrefabObject,
    PlacingPrefabDoor,
    AssigningWorkspace,
    SettingAccessRights,
    Bulldozing,
    BulldozingFoundations,
    DeletingObjects,
    MovingObject,
    MovingCompositeObject,
    CloningObject,
    CreatingPrefabToMove,
    MovingPrefab,
    LockingArea,
    UnlockingArea,
    SelectingRoomForJanitor
}

public enum ObjectCut {
    Full,
    LeftHalf,
    RightHalf
}

public enum ObjectPlacement {
    UNLIMITED,
    INDOORS,
    OUTDOORS,
    ROOF
}

/// <summary>
/// ANY is an ordinary value, 3, not a combination of the three members before it; HELICOPTER
/// follows it at 4.
/// </summary>
public enum PatientMobility {
    MOBILE,
    IMOBILE,
    INTUBATED,
    ANY,
    HELICOPTER
}

public enum PatientsTableCategory {
    DEPARTMENT,
    UNTREATED,
    BOOKMARKED,
    HOSPITALIZED,
    CLINIC,
    BOOKMARKED_ALL_DEPARTMENTS
}

public enum PerkType {
    NEUTRAL,
    POSITIVE,
    NEGATIVE
}

public enum PopupButtonAction {
    POPUP_HIDDEN_BUTTON,
    POPUP_CUSTOM_DELEGATE,
    POPUP_OK,
    POPUP_TRY,
    POPUP_CONTINUE,
    POPUP_GOTO,
    POPUP_SEND_HOME,
    POPUP_OPEN_INSURANCE,
    POPUP_ACCEPT_EVENT,
    POPUP_DECLINE_EVENT,
    POPUP_OPEN_DEPARTMENT_STATISTIC,
    POPUP_TAKE_OVER_EVENT_PATIENTS,
    POPUP_ACCEPT_EVENT_TAKE_OVER_EVENT_PATIENTS
}

public enum ProcedureAnimationState {
    SITTING,
    LYING,
    STANDING
}

public enum ReceiptType {
    PILLS,
    IV_BAG,
    BLOOD_BAG,
    OXYGEN_MASK
}

/// <summary>
/// NONE is last at 3, so an unassigned field reads as INTERACTIVE.
/// </summary>
public enum SegmentItemInteractivity {
    INTERACTIVE,
    DISABLED,
    CHECKBOX,
    NONE
}

public enum SegmentItemType {
    AUTOMATICALLY_RESIZED,
    AUTOMATICALLY_RESIZED_PERCENTAGE,
    AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT,
    SKILL,
    PORTRAIT_DOCTOR,
    PORTRAIT_NURSE,
    PORTRAIT_DOCTOR_SELECTABLE,
    PORTRAIT_NURSE_SELECTABLE,
    PORTRAIT_PATIENT,
    CHARACTER_LEVEL_DOCTOR,
    CHARACTER_LEVEL_NURSE,
    CHARACTER_LEVEL_LAB_SPECIALIST,
    CHARACTER_LEVEL_JANITOR
}

public enum SegmentPanelType {
    NO_SEPARATOR,
    LEFT_SEPARATOR
}

public enum SegmentResizing {
    AUTO_SIZE,
    FIXED
}

/// <summary>
/// The explicit values 1, 2 and 4 leave 0 and 3 unnamed. default(SegmentSize) is 0, which matches
/// no member, and Enum.IsDefined reports false for it.
/// </summary>
public enum SegmentSize {
    SMALL = 1,
    MEDIUM = 2,
    BIG = 4
}

public enum SelectionValidationHighlighting {
    VALID,
    INVALID,
    WARNING,
    ONLY_INDOORS_VALID,
    ONLY_OUTDOORS_VALID,
    NOT_LOCKED,
    CUSTOM_COLOR
}

public enum SpriteShape {
    SHAPE_1_X_1,
    SHAPE_1_X_2,
    SHAPE_1_X_4,
    SHAPE_2_X_4
}

public enum StaffSelectionRules {
    REQUIRED_ROOM,
    REQUIRED_ROOM_RANDOM,
    DEFAULT_ROOMS,
    REQUIRED_ROOM_IGNORE_DOCTOR,
    REQUIRED_ROOM_OR_DEFAULT_ROOM,
    IGNORE
}

/// <summary>
/// It is internal, so it can only be used inside this assembly; PRESSED = 0 is the default.
/// </summary>
internal enum State {
    PRESSED,
    RELEASED
}

public enum StatisticsPanelControllerMode {
    BALANCE,
    PROFIT
}

public enum StatisticsRange {
    DAY,
    WEEK,
    MONTH
}

/// <summary>
/// Unknown = 0 is the default, so an unset hazard reads as Unknown rather than None (1).
/// </summary>
public enum SymptomHazard {
    Unknown,
    None,
    Low,
    Medium,
    High,
    Positive
}

public enum TableItemType {
    ICON_TEXT_SMALL,
    ICON_TEXT_MEDIUM,
    BUTTON_TEXT,
    TEXT,
    ICON,
    STARS,
    ICON_LIST,
    BUTTON_PORTRAIT,
    LEVEL_DOCTOR,
    ICON_BUTTON
}

public enum TextureAtlasLayout {
    LAYOUT_8_X_3_PLUS_CROSSECTION,
    LAYOUT_8_X_8,
    LAYOUT_16_X_8,
    LAYOUT_16_X_9,
    LAYOUT_16_X_16,
    LAYOUT_16_X_32,
    LAYOUT_16_X_64
}

/// <summary>
/// NONE = 0 makes an unassigned treatment read as NONE.
/// </summary>
public enum TreatmentType {
    NONE,
    RECEIPT,
    PRESCRIPTION,
    HOSPITALIZATION,
    SURGERY,
    PROCEDURE
}
