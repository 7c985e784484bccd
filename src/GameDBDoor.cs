/*
 * Describes a door type loaded from XML: textures for two facings and their backs, animation
 * length, slide and opening offsets, cost, sounds, UI flags and links to other entries. After
 * loading, any SE texture ID left at zero is derived from the matching SW ID.
 */
using System.Xml.Serialization;


/// <summary>
/// Door database data
/// </summary>


[XmlRoot("GameDBDoor")]
public class GameDBDoor : DatabaseEntry
{
    [XmlElement] public string AbbreviationLocID { get; set; }
    [XmlElement] public int TextureIDSW { get; set; }
    [XmlElement] public int TextureIDBackSW { get; set; }
    [XmlElement] public int TextureIDSE { get; set; }
    [XmlElement] public int TextureIDBackSE { get; set; }
    [XmlElement] public int FrameTextureID { get; set; }
    [XmlElement] public int FrameCrossSectionTextureID { get; set; }
    [XmlElement] public bool Passable { get; set; }
    [XmlElement] public int AnimationFrames { get; set; }
    [XmlElement] public int SlideDirection { get; set; }
    [XmlElement] public float OpeningZOffsetSW { get; set; }
    [XmlElement] public float OpeningZOffsetSE { get; set; }
    [XmlElement] public int Cost { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBSoundEvent> SoundEventOpen { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBSoundEvent> SoundEventClose { get; set; }
    [XmlElement] public int IconIndex { get; set; }
    [XmlElement] public bool HiddenInUI { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBDoor> InverseDoorType { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBPrefabObject> PrefabParentRef { get; set; }

    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // Zero means no SE texture was given, so it is set to the ID right after the SW animation
        // run. With TextureIDSW 40 and AnimationFrames 6, TextureIDSE becomes 46.
        if (TextureIDSE == 0)
        {
            TextureIDSE = TextureIDSW + AnimationFrames;
        }

        // Same derivation for the back face, done independently of the front.
        if(TextureIDBackSE == 0)
        {
            TextureIDBackSE = TextureIDBackSW + AnimationFrames;
        }
    }
}
