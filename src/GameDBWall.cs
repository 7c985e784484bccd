/*
 * Holds the XML-loaded data for one wall type: texture indices for the plain and patterned look,
 * visibility switches, price, icon choice and appearance flags. It has no behavior of its own, and
 * other code reads these properties once the database has deserialized the entry.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot]
public class GameDBWall : DatabaseEntry
{
    [XmlElement]
    public string AbbreviationLocID { get; set; }

    [XmlElement]
    public int TextureID { get; set; }

    [XmlElement]
    public int TextureIDPattern { get; set; }

    [XmlElement]
    public bool AlwaysVisible { get; set; }

	[XmlElement]
    public bool Invisible { get; set; }

    [XmlElement]
    public int Cost { get; set; }

    [XmlElement]
    public int IconIndex { get; set; }

    /// <summary>
    /// UI won't list this item, but player can buy it
    /// </summary>
    [XmlElement]
    public bool Hidden { get; set; }

    [XmlElement]
    public string CustomIconAssetRef { get; set; }

    [XmlElement]
    public bool BothSidesSimilar { get; set; }

    [XmlElement]
    public bool Colored { get; set; }
}
