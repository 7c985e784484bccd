using System;

/// <summary>
/// Layers a GameDBPrefabObject pastes (GetLayers). The mask is passed to Prefab.Instantiate as its
/// component mask, so each layer has the bit of the Solrelix.PrefabComponents part it pastes:
/// FLOOR the foundations and floor tiles, WALL the doors set into walls, ATTACHED_TO_WALL the
/// walls, MAIN the objects.
/// </summary>
[Flags]
public enum ObjectLayer
{
	MAIN				= 0x01,
	ATTACHED_TO_WALL	= 0x02,
	WALL				= 0x04,
	FLOOR				= 0x08,
}
