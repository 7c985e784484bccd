/*
 * Holds UI colors and layout numbers as public fields of one MonoBehaviour and publishes the first
 * instance to wake through the static Instance property. Awake keeps that instance in a static
 * field and destroys the GameObject of any later one, so only one set of values is reachable.
 * Because the fields are public and serialized, values saved on the component in a scene or prefab
 * replace the initializers written here. Fields without initializers start as zero, which for
 * Color is transparent black.
 */
using UnityEngine;

/// <summary>
/// Includes Constants and Default Values for the UI, can be fetched through Instance (to allow the use of an editor)
/// </summary>
public class UISettings : MonoBehaviour {


    /// <summary>
    /// This is null until the first Awake runs, so reading Instance from another script's Awake can
    /// return null when that script happens to run first.
    /// </summary>
    static UISettings sm_instance;

    public static UISettings Instance {
        get {
            return sm_instance;
        }
    }

    /// <summary>
    /// Once the kept instance is destroyed, Unity's overloaded null check treats the stale
    /// reference as null, so the next instance to wake takes its place.
    /// </summary>
    public void Awake() {
        // First we check if there are any other instances conflicting
        if (sm_instance != null) {
            // If that is the case, we destroy other instances
            if (sm_instance != this) {
                // This destroys the whole GameObject, with every other component on it, not only
                // this script; the instance already stored stays the one that Instance returns.
                Destroy(gameObject);
            }
        } else {
            // Here we save our singleton instance
            sm_instance = this;
        }
    }


    // Constants that should only be changed by devs, not to be changed in Editor

    public Color COLOR_ACTIVE = new Color(1.1f, 1.1f, 1.1f);
    /// <summary>
    /// The three-argument Color constructor sets alpha to 1. COLOR_ACTIVE uses 1.1, and Color keeps
    /// values above 1 without clamping them.
    /// </summary>
    public Color COLOR_DEFAULT = new Color(0.9f, 0.9f, 0.9f);
    public Color COLOR_DISABLED = new Color(0.6f, 0.6f, 0.6f);
    public Color COLOR_MAINTENANCE = new Color(0.7f, 0.7f, 0.5f);
    public Color COLOR_BROKEN = new Color(0.8f, 0.2f, 0.0f);

    public Color COLOR_OBJECT_USER_CHARACTER = new Color(0.4f, 0.9f, 0.5f);
    public Color COLOR_OBJECT_OWNER_CHARACTER = new Color(0.4f, 0.9f, 0.5f);
    public Color COLOR_OBJECT_USER_PROCEDURE = new Color(0.4f, 0.9f, 0.5f);
    public Color COLOR_OBJECT_MISSING_REQUIREMENT = new Color(0.6f, 0.7f, 1.0f);
    public Color COLOR_OBJECT_CONNECTED = new Color(0.6f, 0.7f, 1.0f);
    /// <summary>
    /// The explicit alpha of 1 gives the same result as the three-argument form used above.
    /// </summary>
    public Color COLOR_OBJECT_BLOCKED_WHEN_PLACING = new Color(1.0f, 0.5f, 0.5f, 1.0f);
    public Color COLOR_OBJECT_BLOCKED_PLACED = new Color(1.0f, 0.9f, 0.5f, 1.0f);
    public Color COLOR_OBJECT_NOT_ACCESSIBLE = new Color(1.0f, 0.75f, 0.25f, 1.0f);

    public Color COLOR_CONNECTED_ARROWS = new Color(0.4f, 0.5f, 1.0f);

    /// <summary>
    /// Alpha 0.3 makes these two colors mostly transparent, unlike the opaque ones before them.
    /// </summary>
    public Color COLOR_BUILDING_MODE_REQUIRED = new Color(1, 0.6f, 0.1f, 0.3f);
    public Color COLOR_BUILDING_MODE_OPTIONAL = new Color(1, 0.9f, 0.2f, 0.3f);

    public Color COLOR_BUDGET_RED = new Color(1.0f, 0.5f, 0.5f, 1.0f);
    public Color COLOR_BUDGET_YELLOW = new Color(1.0f, 0.9f, 0.4f);
    public Color COLOR_BUDGET_GREEN = new Color(0.6f, 1.0f, 0.6f);


    public int COLLAPSIBLE_PANEL_TOP_BORDER = 60;
    public int COLLAPSIBLE_PANEL_BOTTOM_BORDER = 16;
    public int COLLAPSIBLE_PANEL_VERTICAL_SPACING = 8;

    public int SEGMENTED_PANEL_LEFT_BORDER = 5;
    public int SEGMENTED_PANEL_HORIZONAL_SPACING = 100;
    public int SEGMENTED_PANEL_SEGMENT_HEIGHT = 120;

    /// <summary>
    /// The spacing doubles at each step: 25, 50, 100.
    /// </summary>
    public int SEGMENT_ITEM_VERTICAL_SPACING_SMALL = 25;
    public int SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM = 50;
    public int SEGMENT_ITEM_VERTICAL_SPACING_LARGE = 100;

    public int SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL = 5;
    public int SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM = 10;
    public int SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE = 15;

    /// <summary>
    /// All three static-item borders are 5, while the non-static ones above step through 5, 10 and
    /// 15.
    /// </summary>
    public int SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL = 5;
    public int SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM = 5;
    public int SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE = 5;
    public int SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT = 15;

    public int HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING = 100;
    public int HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER = 50;

    public int HOSPITAL_MANAGEMENT_INSURANCE_SPACING = 100;
    public int HOSPITAL_MANAGEMENT_INSURANCE_BORDER = 50;

    public int HOSPITAL_MANAGEMENT_BUDGET_SPACING = 60;
    public int HOSPITAL_MANAGEMENT_BUDGET_BORDER = 100;

    public int TABLE_FIRST_ROW_X = 30;
    public int TABLE_FIRST_ROW_Y = 70;
    public int TABLE_ROW_HEIGHT = 40;

    /// <summary>
    /// Thirty-two objects at 4 per row give 8 rows per page; 8 prefabs at 2 per row give 4 rows.
    /// </summary>
    public int BULIDING_MODE_OBJECTS_PER_ROW = 4;
    public int BULIDING_MODE_OBJECTS_PER_PAGE = 32;
    public int BULIDING_MODE_PREFABS_PER_ROW = 2;
    public int BULIDING_MODE_PREFABS_PER_PAGE = 8;

    public int BUILDING_MODE_BORDER_X = 31;
    /// <summary>
    /// With no initializer, this is 0 unless it is set on the component.
    /// </summary>
    public int BUILDING_MODE_BORDER_Y_TOP;
    public int BUILDING_MODE_BORDER_Y_BOTTOM = 8;
    public int BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS = 24;
    public int BUILDING_MODE_SPACING_X = 60;
    public int BUILDING_MODE_SPACING_X_PALETTE = 45;
    public int BUILDING_MODE_SPACING_Y_PALETTE = 55;
    public int BUILDING_MODE_SPACING_Y_FLOORS = 64;
    public int BUILDING_MODE_SPACING_Y_WALLS = 80;
    public int BUILDING_MODE_SPACING_Y_DOORS = 80;
    public int BUILDING_MODE_SPACING_Y_OBJECTS = 64;

    /// <summary>
    /// SINGLE, DOUBLE and TRIPLE are 1, 2 and 3 times 56, while NONE (8) and FOUNDATIONS (136) do
    /// not follow that step.
    /// </summary>
    public int BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE = 8;
    public int BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE = 56;
    public int BUILDING_MODE_CATEGORY_PANEL_HEIGHT_DOUBLE = 112;
    public int BUILDING_MODE_CATEGORY_PANEL_HEIGHT_TRIPLE = 168;
    public int BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS = 136;


    /// <summary>
    /// These Color fields, like most in this group, have no initializer and stay (0, 0, 0, 0),
    /// fully transparent black, unless they are set on the component.
    /// </summary>
    public Color LOGISTICS_COLOR_ALL;
    public Color LOGISTICS_COLOR_STAFF;
    public Color LOGISTICS_COLOR_QUARANTINE;
    public Color LOGISTICS_COLOR_CLOSED;
    public Color LOGISTICS_COLOR_OTHER_DEPARTMENT;
    public Color LOGISTICS_COLOR_OTHER_DEPARTMENT_TRANSPARENT;

    public Color SYMPTOM_COLOR_LIGHT_GRAY;
    public Color SYMPTOM_COLOR_DARK_GRAY;
    public Color SYMPTOM_COLOR_HAZARD_LOW;
    public Color SYMPTOM_COLOR_HAZARD_MEDIUM;
    public Color SYMPTOM_COLOR_HAZARD_HIGH;
    public Color SYMPTOM_COLOR_HAZARD_COLLAPSE;
    public Color EXAMINATION_COLOR_SUCCESSFUL;
    public Color EXAMINATION_COLOR_PROGRESS;
    public Color TREATMENT_COLOR_SUCCESSFUL;
    public Color PERK_COLOR_POSITIVE;
    public Color PERK_COLOR_NEGATIVE;
    public Color PERK_COLOR_NEUTRAL;
    public Color TUTORIAL_COLOR_INFO;
    public Color TUTORIAL_COLOR_OBJECTIVE;
    // Passed by the level scripts as ShowTextBox's icon argument; 384 is that method's default icon.
    public int TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE = 384;
    public Color WORKSPACE_COLOR_DAY;
    public Color WORKSPACE_COLOR_NIGHT;
    /// <summary>
    /// This is one of the few colors in this group given a default, and its alpha is 1.
    /// </summary>
    public Color LOGISTICS_COLOR_OUTDOORS = new Color(1.0f, 0.9f, 0.7f);
    public Color GAME_MODE_BUILDING;
    public Color GAME_MODE_MANAGEMENT_NIGHT;
    public Color GAME_MODE_MANAGEMENT_DAY;
    public Color THEME_COLOR_MAIN;
    public Color THEME_COLOR_PANEL_HEADING;
    public Color THEME_COLOR_SEGMENT_HEADING;
    public Color THEME_COLOR_GAUGE_BACK;
    public Color THEME_COLOR_GAUGE_FRONT;
    public Color THEME_COLOR_BUILDING_MODE_SELECTION;

    public Color HIRING_MISSING;
    public Color HIRING_OPTIONAL;
    public Color HIRING_BLOCKED;

    public int LOGISTICS_MODE_SPACING_Y_ROOMS = 64;

    public int ICON_PULSE_SCALE = 10;
    public float ICON_PULSE_FREQUENCY = 6.0f;
    public int ICON_PULSE_SCALE_NEW = 20;
    public float ICON_PULSE_TIME_NEW = 0.3f;
}
