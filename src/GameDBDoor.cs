using System.Xml.Serialization;


/// <summary>
/// Door database data
/// </summary>


[XmlRoot("GameDBDoor")]
public class GameDBDoor : DatabaseEntry
{
    [XmlElement] public string AbbreviationLocID { get; private set; }
    [XmlElement] public int TextureIDSW { get; private set; }
    [XmlElement] public int TextureIDBackSW { get; private set; }
    [XmlElement] public int TextureIDSE { get; private set; }
    [XmlElement] public int TextureIDBackSE { get; private set; }
    [XmlElement] public int FrameTextureID { get; private set; }
    [XmlElement] public int FrameCrossSectionTextureID { get; private set; }
    [XmlElement] public bool Passable { get; private set; }
    [XmlElement] public int AnimationFrames { get; private set; }
    [XmlElement] public int SlideDirection { get; private set; }
    [XmlElement] public float OpeningZOffsetSW { get; private set; }
    [XmlElement] public float OpeningZOffsetSE { get; private set; }
    [XmlElement] public int Cost { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBSoundEvent> SoundEventOpen { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBSoundEvent> SoundEventClose { get; private set; }
    [XmlElement] public int IconIndex { get; private set; }
    [XmlElement] public bool HiddenInUI { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBDoor> InverseDoorType { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; private set; }
    [XmlElement] public DatabaseEntryRef<GameDBPrefabObject> PrefabParentRef { get; private set; }

    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // A zero SE texture falls back to the SW one shifted by the frame count, e.g. SW 120 with
        // 8 frames gives SE 128, so SE frames must directly follow SW frames.
        if (TextureIDSE == 0)
        {
            TextureIDSE = TextureIDSW + AnimationFrames;
        }

        // Same fallback for the back side; an SE id that really is 0 can never be kept.
        if(TextureIDBackSE == 0)
        {
            TextureIDBackSE = TextureIDBackSW + AnimationFrames;
        }
    }
}
