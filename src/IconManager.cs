/*
 * Builds and serves the game's icon sprites as a singleton kept across scene loads. Awake
 * registers the first instance, and Start allocates a 32 by 96 grid and a custom sprite map.
 * Update waits for the streaming assets to be ready, then LateInit cuts every cell from the shared
 * icon texture and creates a sprite for each custom sprite asset in the database. m_initialized is
 * raised after that, and the icon controllers poll it before asking for icons. GetIcon maps a flat
 * index or an asset ID to a sprite.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class to hold the sprsheets of each icon
/// </summary>
public class IconManager : MonoBehaviour
{
    /// <summary>
    /// Sheet size in cells. Valid flat indices run from 0 to 32 * 96 - 1, that is, 0 to 3071.
    /// </summary>
    private const int SPRITES_X = 32;
    private const int SPRITES_Y = 96;

    public static readonly string ICON_TEXTURE_ASSET_ID = "ASSET_TEX_UI_ICONS";

    /// <summary>
    /// Flat indices into the icon sheet, passed to GetIcon(int). Some names share a value.
    /// </summary>
    public static int ICON_PLUS = 8;
    public static int ICON_PLUS_DISABLED = 317;
    public static int ICON_THREE_DOTS_VERTICAL = 107;
    public static int ICON_HIDDEN_SYMPTOM = 53;
    public static int ICON_NONE_WHITE = 212;
    public static int ICON_NONE = 213;
    public static int ICON_BUTTON = 1024;
    public static int ICON_BUTTON_HIDDEN = 2559;
    public static int ICON_BULLDOZE = 35;
    public static int ICON_CHECKED = 186;
    public static int ICON_UNCHECKED = 187;
    public static int ICON_WARNING_YELLOW = 169;
    public static int ICON_WARNING_RED = 170;
    public static int ICON_FOUNDATIONS_PLACE = 284;
    public static int ICON_FOUNDATIONS_REMOVE = 892;
    public static int ICON_DELETE = 37;
    public static int ICON_DELETE_WALLS = 898;
    public static int ICON_DELETE_DOORS = 899;
    public static int ICON_CLONE = 901;
    public static int ICON_PALETTE_ITEM = 921;

    public static int ICON_DOCTOR = 128;
    public static int ICON_NURSE = 133;
    public static int ICON_LAB = 138;
    public static int ICON_JANITOR = 143;
    public static int ICON_WAITING = 151;
    public static int ICON_HOSPITALIZED = 148;

    public static int ICON_DOCTOR_MANAGEMENT = 2309;
    public static int ICON_SURGEON_MANAGEMENT = 2393;
    public static int ICON_ANESTEZIOLOGIST_MANAGEMENT = 2357;
    public static int ICON_NURSE_MANAGEMENT = 2363;
    public static int ICON_RECEPTIONOIST_MANAGEMENT = 2369;
    public static int ICON_SURGERY_NURSE_MANAGEMENT = 2405;
    public static int ICON_TECHNOLOGIST_MANAGEMENT = 2321;
    public static int ICON_USG_TECHNOLOGIST_MANAGEMENT = 2387;
    public static int ICON_CARDIOLOGIST_MANAGEMENT = 2339;
    public static int ICON_NEUROLOG_MANAGEMENT = 2345;
    public static int ICON_RADIOLOGIST_MANAGEMENT = 443;
    public static int ICON_JANITOR_MANAGEMENT = 2375;
    public static int ICON_USG_PHARMACOLOGIST_MANAGEMENT = 2441;
    public static int ICON_JANITOR_VENDOR_MANAGEMENT = 2453;
    public static int ICON_JANITOR_MANAGER_MANAGEMENT = 2447;

    public static int ICON_PLACEMENT_ALLOWED = 172;
    public static int ICON_PLACEMENT_WARNING = 169;
    public static int ICON_PLACEMENT_ERROR = 170;

    private Sprite[,] m_iconSprites;

    private Dictionary<string, Sprite> m_customIconSprites;

	/// <summary>
	/// Raised by Update after LateInit; icon controllers wait for it.
	/// </summary>
	public bool m_initialized;

    private static IconManager sm_instance = null;
    public static IconManager Instance
    {
        get { return sm_instance; }
    }

    public void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            // A second instance removes its own GameObject, so the first one keeps serving
            // Instance.
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    public void Start () {
        // Start runs before the first Update, so these exist before LateInit fills them.
        m_iconSprites = new Sprite[SPRITES_X, SPRITES_Y];
        m_customIconSprites = new Dictionary<string, Sprite>();
    }

    public void Update()
    {
        if (StreamingAssetManager.GetInstance().IsReady() && !m_initialized)
        {
            LateInit();
            m_initialized = true;
        }
    }

    public void LateInit()
    {
        for(int x = 0; x < SPRITES_X; x++)
        {
            for(int y = 0; y < SPRITES_Y; y++)
            {
                // Each cell is 64 pixels square, and a 2-pixel border is skipped, leaving 60 by
                // 60. Texture rows count from the bottom, so row y is stored at SPRITES_Y - 1 - y,
                // which makes row 0 of the grid the top of the texture. Example: x = 3, y = 0 cuts
                // Rect(194, 2, 60, 60) and stores it at [3, 95].
                m_iconSprites[x, SPRITES_Y - 1 - y] = StreamingAssetManager.GetInstance().CreateSprite(ICON_TEXTURE_ASSET_ID, new Rect(x * 64 + 2, y * 64 + 2, 60, 60));
            }
        }

        foreach (GameDBAsset entry in Database.Instance.GetEntries<GameDBAsset>())
        {
            if(entry.Type == AssetType.TEXTURE_CUSTOM_SPRITE)
            {
                // Custom sprites are keyed by the asset's database ID string. Each is cut from the
                // same 2-pixel inset of its own texture.
                m_customIconSprites[entry.DatabaseID.ToString()] = StreamingAssetManager.GetInstance().CreateSprite(entry.DatabaseID.ToString(), new Rect(2, 2, 60, 60));
            }
        }
    }

    public Sprite GetIcon(int index)
    {
        // Indices past the grid log a warning and return the last cell.
        if(index >= SPRITES_X * SPRITES_Y)
        {
            Debug.LogWarning("Icon out of range: " + index);
            return m_iconSprites[SPRITES_X - 1, SPRITES_Y - 1];        
        }

        // The column is index % 32 and the row is index / 32. Index 70 gives column 6, row 2.
        return m_iconSprites[index % SPRITES_X, index / SPRITES_X];
    }

    public Sprite GetIcon(string customIconAssetID)
    {
        if(m_customIconSprites.ContainsKey(customIconAssetID))
        {
            return m_customIconSprites[customIconAssetID];
        }

        // An unknown ID logs an error and falls back to the first cell instead of returning null.
        Debug.LogError("Custom icon doesn't exist: " + customIconAssetID);
        return m_iconSprites[0, 0];
    }
}
