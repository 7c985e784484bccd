/*
 * Defines the XML-serialized record types of the game database, most deriving from DatabaseEntry,
 * with each XmlElement or XmlArray property mapped to a child element and DatabaseEntryRef
 * properties pointing at other entries. Plain data holders such as GameDBColor,
 * GameDBTextureOffset and GameDBCompositeObjectPart appear only nested inside other records. The
 * OnPostLoad and OnLoad overrides do the work that deserialization alone cannot: an addon rejects
 * itself when it needs a newer game version, a model controller turns each animation set's name
 * and configuration into file paths, and an asset records the directory that was current when it
 * was loaded.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using UnityEngine;
using GLib;

/// <summary>
/// Achievement definition loaded from XML. Properties have setters that only the serializer
/// fills.
/// </summary>
[XmlRoot]
public class GameDBAchievement : DatabaseEntry {
    public GameDBAchievement() { }

    [XmlElement]
    public DatabaseEntryRef<GameDBStatistic> StatisticRef { get; set; }

    [XmlElement]
    public int StatisticValue { get; set; }

    [XmlElement]
    public string PlatformValue { get; set; }

    [XmlElement]
    public int IconIndex { get; set; }

    [XmlElement]
    public bool Hidden { get; set; }
}
[XmlRoot]
public class GameDBAddon : DatabaseEntry
{
    /// <summary>
    /// XmlIgnore keeps this flag out of the addon XML, so its value is never read from or written
    /// to file.
    /// </summary>
    [XmlIgnore]
    public bool m_incompatible = false;

    public GameDBAddon() { }

    [XmlElement]
    public string Author { get; set; }

    [XmlElement]
    public int MinRequiredGameVersion { get; set; }

    /// <summary>
    /// Rejects the addon after the base post-load step has run, so a failing addon still gets that
    /// base work before the exception leaves.
    /// </summary>
    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // A value of 0 or less means no requirement and never rejects; for example 12 against a
        // VERSION_NUMBER of 10 fails, while 10 against 10 passes.
        if (MinRequiredGameVersion > 0 &&  MinRequiredGameVersion > DebugControllerEngine.VERSION_NUMBER)
        {
            // The text goes both into Database.sm_errors and into the exception, so the message
            // stays in the list even if a caller catches the exception.
            string error = "\n" + DatabaseID + " - addon requires later game version (" + MinRequiredGameVersion + ")!";
            Database.sm_errors.Add(error);
            throw new System.Exception(error);
        }
    }

}
[XmlRoot]
public class GameDBAgeCategory : DatabaseEntry {
    [XmlElement]
    public int MinAge {
        get;
        set;
    }
    [XmlElement]
    public int MaxAge {
        get;
        set;
    }
    [XmlElement]
    public float HairSaturationMin {
        get;
        set;
    }
    [XmlElement]
    public float HairSaturationMax {
        get;
        set;
    }
    [XmlElement]
    public float HairValueMin {
        get;
        set;
    }
    [XmlElement]
    public float HairValueMax {
        get;
        set;
    }
    [XmlElement]
    public int GlassesProbablility {
        get;
        set;
    }
}
[XmlRoot]
public class GameDBAnimationSet : DatabaseItem {
    /// <summary>
    /// Guards AutofillAnimationNames so a second call changes nothing; without it the explicit-name
    /// branch would prepend the folder a second time.
    /// </summary>
    [XmlIgnore]
    private bool m_namesFilled = false;
    /// <summary>
    /// The serializer calls this constructor before reading elements, so a set whose XML has no
    /// Configuration element stays FOUR_DIR_MIRRORED.
    /// </summary>
    public GameDBAnimationSet() {
        Configuration = AnimationSetConfiguration.FOUR_DIR_MIRRORED;
    }

    [XmlElement]
    public string Name { get; set; }

    [XmlElement]
    public AnimationSetConfiguration Configuration { get; set; }

    [XmlElement]
    public string Folder { get; set; }

    [XmlElement]
    public string AnimS { get; set; }

    [XmlElement]
    public string AnimSW { get; set; }

    [XmlElement]
    public string AnimW { get; set; }

    [XmlElement]
    public string AnimNW { get; set; }

    [XmlElement]
    public string AnimN { get; set; }

    [XmlElement]
    public string AnimNE { get; set; }

    [XmlElement]
    public string AnimE { get; set; }

    [XmlElement]
    public string AnimSE { get; set; }

    [XmlElement]
    public string AnimLyingSW { get; set; }

    [XmlElement]
    public string AnimLyingNW { get; set; }

    [XmlElement]
    public string AnimLyingNE { get; set; }

    [XmlElement]
    public string AnimLyingSE { get; set; }

    /// <summary>
    /// Builds each animation path as folder, prefix, direction code, Name and ".xml", filling only
    /// the directions the configuration uses; other fields keep whatever the XML gave them.
    /// </summary>
    public void AutofillAnimationNames(string animationFilenamePrefix) {
        if (!m_namesFilled) {
            // A null Folder adds nothing and no slash; a set Folder gets a trailing slash, so
            // Folder must not already end with one.
            string folderPrefix = Folder == null ? string.Empty : Folder + "/";
            // Example: Folder "a", prefix "p_", Name "walk" gives AnimSW "a/p_sw_walk.xml" and
            // AnimNE "a/p_ne_walk.xml".
            if (Configuration == AnimationSetConfiguration.FOUR_DIR) {
                AnimSW = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimSE = folderPrefix + animationFilenamePrefix + "se_" + Name + ".xml";
                AnimNW = folderPrefix + animationFilenamePrefix + "nw_" + Name + ".xml";
                AnimNE = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
            } else if (Configuration == AnimationSetConfiguration.FOUR_DIR_MIRRORED) {
                // Mirrored sets load only two files: south-east reuses the "sw_" file and
                // north-west reuses the "ne_" file.
                AnimSW = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimSE = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimNW = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
                AnimNE = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
            } else if (Configuration == AnimationSetConfiguration.FOUR_DIR_LYING) {
                // Same sw/ne reuse as the mirrored case, but written to the lying fields; the
                // standing fields are left untouched.
                AnimLyingSW = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimLyingSE = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimLyingNW = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
                AnimLyingNE = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
            } else if (Configuration == AnimationSetConfiguration.EIGHT_DIR_MIRRORED) {
                // Eight-direction mirrored adds four straight directions on top of the mirrored
                // diagonals.
                AnimSW = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimSE = folderPrefix + animationFilenamePrefix + "sw_" + Name + ".xml";
                AnimNW = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";
                AnimNE = folderPrefix + animationFilenamePrefix + "ne_" + Name + ".xml";

                AnimN = folderPrefix + animationFilenamePrefix + "n_" + Name + ".xml";
                AnimE = folderPrefix + animationFilenamePrefix + "e_" + Name + ".xml";
                AnimS = folderPrefix + animationFilenamePrefix + "s_" + Name + ".xml";
                // West has no file of its own and reuses the "e_" file.
                AnimW = folderPrefix + animationFilenamePrefix + "e_" + Name + ".xml";
            } else {
                // Any other configuration keeps the filenames given in XML and only prefixes the
                // folder; null entries stay null.
                if (AnimSW != null) {
                    AnimSW = folderPrefix + AnimSW;
                }
                if (AnimSE != null) {
                    AnimSE = folderPrefix + AnimSE;
                }
                if (AnimNW != null) {
                    AnimNW = folderPrefix + AnimNW;
                }
                if (AnimNE != null) {
                    AnimNE = folderPrefix + AnimNE;
                }

                if (AnimLyingSW != null) {
                    AnimLyingSW = folderPrefix + AnimLyingSW;
                }
                if (AnimLyingSE != null) {
                    AnimLyingSE = folderPrefix + AnimLyingSE;
                }
                if (AnimLyingNW != null) {
                    AnimLyingNW = folderPrefix + AnimLyingNW;
                }
                if (AnimLyingNE != null) {
                    AnimLyingNE = folderPrefix + AnimLyingNE;
                }

                if (AnimN != null) {
                    AnimN = folderPrefix + AnimN;
                }
                if (AnimE != null) {
                    AnimE = folderPrefix + AnimE;
                }
                if (AnimS != null) {
                    AnimS = folderPrefix + AnimS;
                }
                if (AnimW != null) {
                    AnimW = folderPrefix + AnimW;
                }
            }
        }
        // Set outside the check, so the flag is true after any call, whichever branch ran.
        m_namesFilled = true;
    }
}
[XmlRoot]
public class GameDBAnimatedModel8DirController : DatabaseEntry {
    public GameDBAnimatedModel8DirController() { }

    [XmlElement]
    public float Scale { get; set; }

    [XmlElement]
    public string AnimationFilenamePrefix { get; set; }

    [XmlElement]
    public string ModelS { get; set; }

    [XmlElement]
    public string ModelSW { get; set; }

    [XmlElement]
    public string ModelW { get; set; }

    [XmlElement]
    public string ModelNW { get; set; }

    [XmlElement]
    public string ModelN { get; set; }

    [XmlElement]
    public string ModelNE { get; set; }

    [XmlElement]
    public string ModelE { get; set; }

    [XmlElement]
    public string ModelSE { get; set; }

    [XmlElement]
    public string ModelLyingSW { get; set; }

    [XmlElement]
    public string ModelLyingNW { get; set; }

    [XmlElement]
    public string ModelLyingNE { get; set; }

    [XmlElement]
    public string ModelLyingSE { get; set; }

    [XmlElement]
    public bool MirrorS { get; set; }

    [XmlElement]
    public bool MirrorSW { get; set; }

    [XmlElement]
    public bool MirrorW { get; set; }

    [XmlElement]
    public bool MirrorNW { get; set; }

    [XmlElement]
    public bool MirrorN { get; set; }

    [XmlElement]
    public bool MirrorNE { get; set; }

    [XmlElement]
    public bool MirrorE { get; set; }

    [XmlElement]
    public bool MirrorSE { get; set; }

    [XmlElement]
    public bool MirrorLyingSW { get; set; }

    [XmlElement]
    public bool MirrorLyingNW { get; set; }

    [XmlElement]
    public bool MirrorLyingNE { get; set; }

    [XmlElement]
    public bool MirrorLyingSE { get; set; }

    /// <summary>
    /// Expects XML of the form AnimationSets containing AnimationSet elements.
    /// </summary>
    [XmlArray("AnimationSets")]
    [XmlArrayItem("AnimationSet")]
    public GameDBAnimationSet[] AnimationSets { get; set; }

    /// <summary>
    /// Linear search by each set's Name, returning the first match or null when none matches;
    /// AnimationSets must be non-null.
    /// </summary>
    public GameDBAnimationSet GetAnimationSet(string ID) {
        for (int i = 0; i < AnimationSets.Length; i++) {
            if (AnimationSets[i].Name == ID) {
                return AnimationSets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Passes the controller's shared prefix into every animation set, so all sets of one
    /// controller use the same filename prefix; a null prefix concatenates as an empty string.
    /// </summary>
    protected override void OnPostLoad() {
        for (int i = 0; i < AnimationSets.Length; i++) {
            AnimationSets[i].AutofillAnimationNames(AnimationFilenamePrefix);
        }
        
    }
}
[XmlRoot]
public class GameDBAsset : DatabaseEntry {
    /// <summary>
    /// A public field rather than a property, still serialized as a child element.
    /// </summary>
    [XmlElement]
    public AssetType Type;

    /// <summary>
    /// Not serialized, because it is private; it gets its value only in OnLoad.
    /// </summary>
    private string m_rootPath;
    public GameDBAsset() { }

    [XmlElement]
    public string File { get; set; }

    /// <summary>
    /// Captures Database.sm_currentDirectory on the first call only; later calls keep the first
    /// directory even if the current one has changed.
    /// </summary>
    public override void OnLoad() {
        if (string.IsNullOrEmpty(m_rootPath)) {
            m_rootPath = Database.sm_currentDirectory;
        }
    }

    /// <summary>
    /// Read-only and XmlIgnore, so the root path is never written to or read from XML.
    /// </summary>
    [XmlIgnore]
    public string RootPath { get { return m_rootPath; } }
}
[XmlRoot]
public class GameDBAnimatedModelTextureOverride : DatabaseEntry {
    public GameDBAnimatedModelTextureOverride() { }

    [XmlElement]
    public string TextureFile { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBAsset> TextureAssetRef { get; set; }
}
[XmlRoot]
public class GameDBBodyType : DatabaseEntry {
    public GameDBBodyType() { }

    [XmlElement]
    public string Name { get; set; }
}
[XmlRoot]
public class GameDBCampaignLevel : DatabaseEntry {
    [XmlElement]
    public bool UseScenarioConfiguration;
    public GameDBCampaignLevel() { }

    [XmlElement]
    public string DescriptionLocID { get; set; }

    [XmlElement]
    public string MapFile { get; set; }

    [XmlElement]
    public string AddonFolder { get; set; }

    [XmlElement]
    public string LevelScript { get; set; }

    [XmlElement]
    public string AchievementToUnlock { get; set; }

    [XmlElement]
    public string DepartmentType { get; set; }

    [XmlElement]
    public bool UnlockedByDefault { get; set; }

    [XmlElement]
    public int PatientCount { get; set; }

    [XmlElement]
    public int PercentageToKeep { get; set; }

    /// <summary>
    /// XML shape is a MedicalConditions element containing MedicalConditionRef items.
    /// </summary>
    [XmlArray("MedicalConditions")]
    [XmlArrayItem("MedicalConditionRef")]
    public DatabaseEntryRef<GameDBMedicalCondition>[] MedicalConditions { get; set; }

    [XmlElement]
    public LevelCategory LevelCategory { get; set; }

    [XmlElement]
    public string DisplayedSize { get; set; }

    [XmlElement]
    public string PreviewTexture { get; set; }

    [XmlElement]
    public bool Dlc { get; set; }
}
[XmlRoot]
public class GameDBCharacterFilter : DatabaseEntry {
    public GameDBCharacterFilter() { }

    [XmlElement]
    public GameDBColor Color { get; set; }

    [XmlElement]
    public bool ColorSpectrum { get; set; }

    [XmlElement]
    public bool Exclusive { get; set; }
}
[XmlRoot]
public class GameDBClothes : DatabaseEntry {
    public GameDBClothes() { }

    /// <summary>
    /// Each item element is named GameDBTextureOffset inside a TextureOffsets wrapper.
    /// </summary>
    [XmlArray("TextureOffsets")]
    [XmlArrayItem("GameDBTextureOffset")]
    public GameDBTextureOffset[] TextureOffsets { get; set; }

    [XmlElement]
    public bool SingleColor { get; set; }
}
[XmlRoot]
public sealed class GameDBTextureOffset : DatabaseItem {
    public GameDBTextureOffset() { }

    [XmlElement]
    public string SliceID { get; set; }

    [XmlElement]
    public int TextureID { get; set; }
}
[XmlRoot]
public class GameDBClothingStyle : DatabaseEntry {
    public GameDBClothingStyle() { }

    /// <summary>
    /// The three clothing lists share the item name GameDBClothesRef and differ only by wrapper
    /// element.
    /// </summary>
    [XmlArray("AllowedTops")]
    [XmlArrayItem("GameDBClothesRef")]
    public DatabaseEntryRef<GameDBClothes>[] AllowedTops { get; set; }

    [XmlArray("AllowedBottoms")]
    [XmlArrayItem("GameDBClothesRef")]
    public DatabaseEntryRef<GameDBClothes>[] AllowedBottoms { get; set; }

    [XmlArray("AllowedShoes")]
    [XmlArrayItem("GameDBClothesRef")]
    public DatabaseEntryRef<GameDBClothes>[] AllowedShoes { get; set; }

    [XmlArray("CompatibleGenders")]
    [XmlArrayItem("GameDBGenderRef")]
    public DatabaseEntryRef<GameDBGender>[] CompatibleGenders { get; set; }

    /// <summary>
    /// Two separate colour-range references, A and B, each pointing at a GameDBColorRangeSettings
    /// entry.
    /// </summary>
    [XmlElement]
    public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsA { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsB { get; set; }
}
[XmlRoot]
public class GameDBColorRangeSettings : DatabaseEntry {
    public GameDBColorRangeSettings() { }

    [XmlElement]
    public float HueMin { get; set; }

    [XmlElement]
    public float HueMax { get; set; }

    [XmlElement]
    public float SaturationMin { get; set; }

    [XmlElement]
    public float SaturationMax { get; set; }

    [XmlElement]
    public float ValueMin { get; set; }

    [XmlElement]
    public float ValueMax { get; set; }
}
/// <summary>
/// Carries no XmlRoot and no DatabaseEntry base, so it appears only inline, as in
/// GameDBCharacterFilter.Color and GameDBColorSet.Colors.
/// </summary>
public class GameDBColor {
    public GameDBColor() { }

    [XmlElement]
    public float R { get; set; }

    [XmlElement]
    public float G { get; set; }

    [XmlElement]
    public float B { get; set; }
}
[XmlRoot]
public class GameDBColorSet : DatabaseEntry {
    public GameDBColorSet() { }

    [XmlArray("Colors")]
    [XmlArrayItem("GameDBColor")]
    public GameDBColor[] Colors { get; set; }
}
[XmlRoot]
public class GameDBCompositeObjectPart : DatabaseItem {
    public GameDBCompositeObjectPart() { }

    [XmlElement]
    public Vector2i TileOffset { get; set; }

    [XmlElement]
    public float ZOffset { get; set; }

    [XmlElement]
    public Direction Orientation { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBObject> ObjectRef { get; set; }
}
[XmlRoot]
public class GameDBCompositeObject : DatabaseEntry {
    public GameDBCompositeObject() { }

    [XmlElement]
    public string AbbreviationLocID { get; set; }

    /// <summary>
    /// The wrapper element is named Parts, not after the property.
    /// </summary>
    [XmlArray("Parts")]
    [XmlArrayItem("GameDBCompositeObjectPart")]
    public GameDBCompositeObjectPart[] CompositeObjectParts { get; set; }

    [XmlElement]
    public int Cost { get; set; }

    [XmlElement]
    public int IconIndex { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }

    [XmlArray("Tags")]
    [XmlArrayItem("Tag")]
    public string[] Tags { get; set; }

    [XmlElement]
    public int ForceRefundPercent { get; set; }

    /// <summary>
    /// Uses Array.IndexOf, so matching is exact, case-sensitive string equality; a missing Tags
    /// array means no tags.
    /// </summary>
    public bool HasTag(string tag) {
        if (Tags == null) {
            return false;
        }
        return Array.IndexOf(Tags, tag) > -1;
    }

    /// <summary>
    /// Returns true on the first match; an empty array returns false, and tags must not be null.
    /// </summary>
    public bool HasAnyTag(string[] tags) {
        foreach (string tag in tags) {
            if (HasTag(tag)) {
                return true;
            }
        }
        return false;
    }
}
