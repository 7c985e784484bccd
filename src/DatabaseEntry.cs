using System.ComponentModel;
using System.Xml.Serialization;

public abstract class DatabaseEntry : DatabaseItem
{
    protected DatabaseEntry() {}

    [XmlIgnore]
    public ID DatabaseID { get; set; }

    /// <summary>
    /// This property is just a surrogate get/set for the sake of XML serialization.  It
    /// it hides the ID field from the XML Editor, yet allows it to be serialized.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlAttribute("ID")]
    public string _DatabaseIDSurrogate
    {
        // A null ID is written as ID.NoID, so the attribute always has a value.
        get { return (ID.IsNullOrNoID(DatabaseID) ? ID.NoID : DatabaseID).ToString(); }
        set { DatabaseID = ID.CreateID(value); }
    }

    [XmlIgnore]
    public Database Database { get; private set; }

    /// <summary>
    /// Database is assigned first because OnPostLoad overrides may read it.
    /// </summary>
    public void PostLoad(Database db)
    {
        this.Database = db;
        OnPostLoad();
    }
}
