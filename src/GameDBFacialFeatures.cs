using System.Xml.Serialization;

[XmlRoot]
public class GameDBFacialFeatures : DatabaseEntry
{
    /// <summary>
    /// Every pool uses the item element name GameDBFacialFeatureRef, so the data file must use that
    /// tag inside each array.
    /// </summary>
    [XmlArray("HeadShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] HeadShapes { get; private set; }

    [XmlArray("HairStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] HairStyles { get; private set; }

    [XmlArray("BeardStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] BeardStyles { get; private set; }

    [XmlArray("EyeShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] EyeShapes { get; private set; }

    [XmlArray("NoseTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] NoseTypes { get; private set; }

    [XmlArray("MouthTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] MouthTypes { get; private set; }

    /// <summary>
    /// Glasses and wrinkles are stored as pools like the other parts; whether a face may go without
    /// one is not decided here.
    /// </summary>
    [XmlArray("Glasses")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] Glasses { get; private set; }

    [XmlArray("WrinkleTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] WrinkleTypes { get; private set; }
}
