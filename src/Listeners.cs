/// <summary>
/// Declares a delegate that builds a DatabaseEntry from an XmlReader, plus three single-method
/// callback interfaces.
/// </summary>
public delegate DatabaseEntry DatabaseEntryFactoryDelegate(System.Xml.XmlReader reader);

public interface Flag {
    string GetName();
}

public interface SelectDepartmentListener {
    bool OnDepartmentSelected(int index);
}

public interface TableSelectionListener {
    void OnRowSelected(int index);
}
