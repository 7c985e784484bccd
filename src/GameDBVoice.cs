using System;
using System.Xml.Serialization;

[XmlRoot]
public class GameDBVoice : DatabaseEntry
{
    [XmlElement]
    public string SoundEventSuffix { get; set; }
    
    // Xml De/Serialization limitation - do not rename to match the property
    [XmlArray("Tags")]
    [XmlArrayItem("Tag")]
    public string[] Tags { get; set; }

    /// <summary>
    /// Exact, case-sensitive match; a voice with no Tags element has no tags rather than throwing.
    /// </summary>
    public bool HasTag(string tag)
    {
        if (this.Tags == null)
        {
            return false;
        }
        return Array.IndexOf(this.Tags, tag) > -1;
    }
}
