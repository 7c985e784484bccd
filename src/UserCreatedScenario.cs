/*
 * Stores a user-made scenario's name, description and map width and height as XML elements.
 */
using System.Xml.Serialization;
using GLib;

#region UserCreatedScenario
[XmlRootAttribute]
public class UserCreatedScenario
{
	[XmlElement]
	public string Name {
		get;
		set;
	}
	
	[XmlElement]
	public string Description {
		get;
		set;
	}
	
	[XmlElement]
	public int Width {
		get;
		set;
	}
	
	[XmlElement]
	public int Height {
		get;
		set;
	}
}
#endregion
