/*
 * XML-serialized facial feature entry with its texture offsets and three lists of references to
 * the body types, age categories and races it is incompatible with.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBFacialFeature : DatabaseEntry
{
    [XmlArray("TextureOffsets")]
    [XmlArrayItem("GameDBTextureOffset")]
    public GameDBTextureOffset[] TextureOffsets { get; set; }

    /// <summary>
    /// Each list is a wrapper element whose children use the singular item name, for example
    /// IncompatibleBodyTypes holding IncompatibleBodyType elements.
    /// </summary>
    [XmlArray("IncompatibleBodyTypes")]
    [XmlArrayItem("IncompatibleBodyType")]
    public DatabaseEntryRef<GameDBBodyType>[] IncompatibleBodyTypes { get; set; }

    [XmlArray("IncompatibleAgeCategories")]
    [XmlArrayItem("IncompatibleAgeCategory")]
    public DatabaseEntryRef<GameDBAgeCategory>[] IncompatibleAgeCategories { get; set; }

    [XmlArray("IncompatibleRaces")]
    [XmlArrayItem("IncompatibleRace")]
    public DatabaseEntryRef<GameDBRace>[] IncompatibleRaces { get; set; }
}
