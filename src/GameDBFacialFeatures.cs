/*
 * Groups references to facial feature entries by category, with one XML array per category.
 * GameDBGender points at such an entry through GameDBFacialFeaturesRef. Every category uses the
 * same child element name, GameDBFacialFeatureRef, so only the wrapper element tells the lists
 * apart.
 */
using System.Xml.Serialization;

[XmlRoot]
public class GameDBFacialFeatures : DatabaseEntry
{
    /// <summary>
    /// References keep the order of their child elements in the XML.
    /// </summary>
    [XmlArray("HeadShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] HeadShapes { get; set; }

    [XmlArray("HairStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] HairStyles { get; set; }

    [XmlArray("BeardStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] BeardStyles { get; set; }

    [XmlArray("EyeShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] EyeShapes { get; set; }

    [XmlArray("NoseTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] NoseTypes { get; set; }

    [XmlArray("MouthTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] MouthTypes { get; set; }

    [XmlArray("Glasses")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] Glasses { get; set; }

    [XmlArray("WrinkleTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] WrinkleTypes { get; set; }
}
