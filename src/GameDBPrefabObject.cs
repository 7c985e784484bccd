/*
 * Describes a prefabricated object loaded from XML, with cost, tags, placement limits and layer
 * flags. Of the four prefab names, only PrefabNW is serialized. The other three are XmlIgnore with
 * private setters, so they stay null until code calls SetPrefabNE, SetPrefabSE or SetPrefabSW.
 * GetLayers packs the four layer booleans into one ObjectLayer bit mask.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System;
using GLib;

[XmlRootAttribute]
public class GameDBPrefabObject : DatabaseEntry
{
	[XmlElement]
	public string AbbreviationLocID { get; set; }
	[XmlIgnore]
	public string PrefabNE { get; private set; }
	[XmlElement]
	public string PrefabNW { get; set; }
	[XmlIgnore]
	public string PrefabSW { get; private set; }
	[XmlIgnore]
	public string PrefabSE { get; private set; }

	public void SetPrefabNW( string prefabNW )
	{
		PrefabNW = prefabNW;
	}

	public void SetPrefabNE( string prefabNE )
	{
		PrefabNE = prefabNE;
	}

	public void SetPrefabSE( string prefabSE )
	{
		PrefabSE = prefabSE;
	}

	public void SetPrefabSW( string prefabSW )
	{
		PrefabSW = prefabSW;
	}

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> PrefabAssetRef { get; set; }

	[XmlElement]
	public int Cost { get; set; }
	[XmlElement]
	public int IconIndex { get; set; }
	[XmlElement]
	public bool AllFloors { get; set; }                // must place on all floors for stairwell, can not be moved or rotated if true
	[XmlElement]
	public bool NoRoofAbove { get; set; }            // must not be a roof above this object
	[XmlElement]
	public bool SpecialMessageRoof { get; set; }        // there was no room above

	[XmlArray( "Tags" )]
	[XmlArrayItem( "Tag" )]
	public string[] Tags { get; set; }

	[XmlElement]
	public bool LayerFloors { get; set; }
	[XmlElement]
	public bool LayerWalls { get; set; }
	[XmlElement]
	public bool LayerDoors { get; set; }
	[XmlElement]
	public bool LayerObjects { get; set; }


	/// <summary>
	/// These are public fields rather than properties, but XmlElement still maps them. An absent
	/// element leaves 0.
	/// </summary>
	[XmlElement]
	public int ForcedX;
	[XmlElement]
	public int MinX;
	[XmlElement]
	public int MinXFromTopEdge;

	[XmlElement]
	public int MinY;
	[XmlElement]
	public int MinYFromTopEdge;

	[XmlElement]
	public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }
	[XmlElement]
	public bool NoRotation { get; set; }

	[XmlElement]
	public int DisplayedSizeX { get; set; }
	[XmlElement]
	public int DisplayedSizeY { get; set; }

	public bool HasTag( string tag )
	{
		if ( this.Tags == null ) {
			return false;
		}

		return System.Array.IndexOf( this.Tags, tag ) > -1;
	}

	/// <summary>
	/// Delegates to HasTag, so a null Tags array gives false for every tag. An empty argument array
	/// also gives false.
	/// </summary>
	public bool HasAnyTag( string[] tags )
	{
		foreach ( var tag in tags ) {
			if ( HasTag( tag ) ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each true flag ORs in one bit. LayerDoors sets the WALL bit and LayerWalls sets
	/// ATTACHED_TO_WALL. With only LayerFloors and LayerObjects set, the result is FLOOR | MAIN,
	/// and with none set it is 0.
	/// </summary>
	public int GetLayers()
	{
		int layers = 0;

		if ( LayerFloors ) {
			layers |= (int)ObjectLayer.FLOOR;
		}

		if ( LayerDoors ) {
			layers |= (int)ObjectLayer.WALL;
		}

		if ( LayerWalls ) {
			layers |= (int)ObjectLayer.ATTACHED_TO_WALL;
		}

		if ( LayerObjects ) {
			layers |= (int)ObjectLayer.MAIN;
		}

		return layers;
	}
}
