/*
 * Keeps a tile map's per-cell grids (tiles, walls, access rights and foundation bytes) and saves
 * them to XML and loads them back through IXmlSerializable. The size constructor and ReadXml both
 * allocate the grids through CreateEmpty; ReadXml then fills only the cells found in the XML and
 * gives every other cell a default. Clone builds a separate set of grids for a simulation, and
 * ApplyClone adopts a clone's grids and relinks door parents. WriteXml writes the sections in the
 * order Tiles, Walls, AccessRights, Foundations, and ReadXml expects that order because it moves
 * forward with ReadToNextSibling.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
	public class MapLogisticsLayer
	{
		public AccessRights[,] m_accessRights; // 2nd gen access rights of the tiles

		public MapLogisticsLayer ()
		{
		}

		public MapLogisticsLayer Clone ()
		{
			MapLogisticsLayer ret = new MapLogisticsLayer ();
			// Array.Clone makes a new array with the same element values, so writing to a cell of
			// the copy leaves this layer unchanged; m_accessRights must already be allocated, as
			// CreateEmpty does.
			ret.m_accessRights = (AccessRights[,])m_accessRights.Clone ();
			return ret;
		}
	}

	public class FoundationsLayer
	{
		// Environment types for foundations
		public const byte OUTDOORS = 0;
		public const byte EDGE = 1;
		public const byte FOUNDATIONS = 2;
		public const byte LOCKED = 3;
		
		/// <summary>
		/// Each cell holds one of the constants above. A new array starts at 0, which is OUTDOORS,
		/// and WriteXml writes only cells above 0.
		/// </summary>
		public byte[,] m_foundations; // foundations of the tiles for detecting exterior and interior

		public FoundationsLayer ()
		{
		}

		public FoundationsLayer Clone ()
		{
			FoundationsLayer ret = new FoundationsLayer ();
			ret.m_foundations = (byte[,])m_foundations.Clone ();
			return ret;
		}
	}

	public class MapPersistentData : IXmlSerializable
	{
		// Persisted layers
		public Tile[,] m_tiles;
		public TileWalls[,] m_tileWalls;
		/// <summary>
		/// Every grid is m_size.m_x by m_size.m_y and indexed [x, y]; all the loops below take
		/// their bounds from this value.
		/// </summary>
		public Vector2i m_size;

		// Gameplay layers
		public MapLogisticsLayer m_mapLogisticsLayer;
		public FoundationsLayer m_foundationsLayer;

		public MapPersistentData ()
		{
		}

		public MapPersistentData (Vector2i size)
		{
			m_size = size;
			CreateEmpty ();
		}

		/**
		 * Blueprints are used for multiple gameplay tests, if these are clones, they can participate in simulations
		 **/
		public MapPersistentData Clone ()
		{
			MapPersistentData ret = new MapPersistentData ();
			ret.m_tiles = CollectionUtils.CloneArray<Tile> (m_tiles);
			ret.m_tileWalls = CollectionUtils.CloneArray<TileWalls> (m_tileWalls);
			// Each layer copies its own array through its Clone, so both layers need their arrays
			// set before this call.
			ret.m_mapLogisticsLayer = m_mapLogisticsLayer.Clone ();
			ret.m_foundationsLayer = m_foundationsLayer.Clone ();
			return ret;
		}

		/// <summary>
		/// The clone's arrays are taken by reference, not copied, so this object and the clone
		/// share them afterwards.
		/// </summary>
		public void ApplyClone (MapPersistentData clone)
		{
			m_tiles = clone.m_tiles;
			m_tileWalls = clone.m_tileWalls;
			m_mapLogisticsLayer = clone.m_mapLogisticsLayer;
			m_foundationsLayer = clone.m_foundationsLayer;

			// Points each door's m_parent at the TileWalls now stored in its cell. The loop runs
			// over this object's m_size, so every cell of the adopted wall grid must be non-null.
			for (int x = 0; x < m_size.m_x; ++x)
			{
				for (int y = 0; y < m_size.m_y; ++y)
				{
					if (m_tileWalls [x, y].m_doorSE != null)
					{
						m_tileWalls [x, y].m_doorSE.m_parent = m_tileWalls [x, y];
					}

					if (m_tileWalls [x, y].m_doorSW != null)
					{
						m_tileWalls [x, y].m_doorSW.m_parent = m_tileWalls [x, y];
					}
				}
			}
		}

		/// <summary>
		/// Allocates all four grids at m_size. With defaultTilesAndWalls false, the tile and wall
		/// cells stay null so that ReadXml can tell which cells it loaded.
		/// </summary>
		void CreateEmpty (bool defaultTilesAndWalls = true)
		{
			m_tiles = new Tile[m_size.m_x, m_size.m_y];
			m_tileWalls = new TileWalls[m_size.m_x, m_size.m_y];
			m_mapLogisticsLayer = new MapLogisticsLayer ();
			m_mapLogisticsLayer.m_accessRights = new AccessRights[m_size.m_x, m_size.m_y];
			m_foundationsLayer = new FoundationsLayer ();
			m_foundationsLayer.m_foundations = new byte[m_size.m_x, m_size.m_y];

			if (defaultTilesAndWalls)
			{
				// Creates a tile and a wall set for every cell and marks each wall set dirty.
				for (int x = 0; x < m_size.m_x; x++)
				{
					for (int y = 0; y < m_size.m_y; y++)
					{
						m_tiles [x, y] = new Tile (new Vector2i (x, y));
						m_tileWalls [x, y] = new TileWalls (new Vector2i (x, y));
						m_tileWalls [x, y].SetDirty (true);
					}
				}
					
				GameDBFloorType floorTypeConcreteBrick = Database.Instance.GetEntry<GameDBFloorType> ("FLOOR_TYPE_CONCRETE_BRICK");
				GameDBFloorType floorTypeRoad = Database.Instance.GetEntry<GameDBFloorType> ("FLOOR_TYPE_ROAD");
				GameDBFloorType floorTypeGrass = Database.Instance.GetEntry<GameDBFloorType> ("FLOOR_TYPE_GRASS");
						
				// Creates the tiles again and gives each a floor by row: y 0–2 concrete brick, 3–8
				// road, 9–11 concrete brick, 12 and up grass. For example, y = 10 gets concrete
				// brick.
				for (int x = 0; x < m_size.m_x; x++)
				{
					for (int y = 0; y < m_size.m_y; y++)
					{
						m_tiles [x, y] = new Tile (new Vector2i (x, y));

						if (y < 3)
						{
							m_tiles [x, y].FloorType = floorTypeConcreteBrick;
						}
						else if (y < 9)
						{
							m_tiles [x, y].FloorType = floorTypeRoad;
						}
						else if (y < 12)
						{
							m_tiles [x, y].FloorType = floorTypeConcreteBrick;
						}
						else
						{
							m_tiles [x, y].FloorType = floorTypeGrass;
						}

					}
				}
			}
						
			// Set default access rights
			for (int x = 0; x < m_size.m_x; ++x)
			{
				for (int y = 0; y < m_size.m_y; ++y)
				{
					// Every cell starts as PEDESTRIAN, whatever the flag. WriteXml skips values at
					// or below PEDESTRIAN, so after a save and load those cells come back as this
					// default.
					m_mapLogisticsLayer.m_accessRights [x, y] = AccessRights.PEDESTRIAN;
				}
			}
		}

		/// <summary>
		/// Picks floor types by their index in the database list. Columns x &lt; 2 or x &gt; width
		/// − 3 get index 2; with width 10 these are x = 0, 1, 8 and 9. Other cells with x &gt; 5
		/// and y &gt; 5 get index 1 when Random.Range(0, 100), which returns 0–99, is below 20, a
		/// 20% chance. All remaining cells get index 0.
		/// </summary>
		public void DebugGenerateFloorTiles ()
		{
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					m_tiles [x, y] = new Tile (new Vector2i (x, y));
					
					// LEFT/RIGHT edge
					if (x < 2 || x > m_size.m_x - 3)
					{	
						m_tiles [x, y].FloorType = Database.Instance.GetEntries<GameDBFloorType> () [2];
					} else if (Random.Range (0, 100) < 20 && y > 5 && x > 5)
					{
						m_tiles [x, y].FloorType = Database.Instance.GetEntries<GameDBFloorType> () [1];
					} else
					{
						m_tiles [x, y].FloorType = Database.Instance.GetEntries<GameDBFloorType> () [0];
					}
				}
			}
		}

		public void GenerateRandomWalls ()
		{
			for (int x = 0; x < m_size.m_x; ++x)
			{
				for (int y = 0; y < m_size.m_y; ++y)
				{
					// skew is 1 when y % 32 is 17–31 and 0 otherwise. For example, y = 16 gives 0
					// and y = 17 gives 1. It chooses between the first two wall entries.
					int skew = (y % 32 > 16) ? 1 : 0;
					
					// The SE and SW sides each get a wall on their own 10% roll. A side that
					// misses its roll keeps what it had, and the wall cells must already exist.
					if (Random.Range (0, 100) < 10)
					{
						m_tileWalls [x, y].m_wallSE = Database.Instance.GetEntries<GameDBWall> () [0 + skew];
					}
					if (Random.Range (0, 100) < 10)
					{
						m_tileWalls [x, y].m_wallSW = Database.Instance.GetEntries<GameDBWall> () [0 + skew];
					}

					m_tileWalls [x, y].SetDirty (true);
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////////
		// Serialization
		///////////////////////////////////////////////////////////////////////////////////////////
		public XmlSchema GetSchema ()
		{
			return null;
		}
		
		/// <summary>
		/// The caller has already opened the map element, so the size attributes are written before
		/// any child element.
		/// </summary>
		public void WriteXml (XmlWriter writer)
		{
			// Map size
			writer.WriteAttributeString ("Width", "" + m_size.m_x);
			writer.WriteAttributeString ("Height", "" + m_size.m_y);
			
			// Tiles
			writer.WriteStartElement ("Tiles");
			GameDBFloorType floorTypeNone = Database.Instance.GetEntry<GameDBFloorType> ("FLOOR_TYPE_NONE");
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					// This compares against the NONE database entry, and tiles with that floor are
					// left out. ReadXml later fills the missing cells with NONE tiles.
					if (m_tiles [x, y].m_floorType != floorTypeNone)
					{
						m_tiles [x, y].WriteXml (writer);
					}
				}
			}
			writer.WriteEndElement ();
			
			// Walls
			writer.WriteStartElement ("Walls");
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					if (m_tileWalls [x, y] != null)
					{
						// A cell is written only if it has a wall on at least one side. A wall set
						// with neither wall gets no TileWalls element.
						if (m_tileWalls [x, y].m_wallSE != null || m_tileWalls [x, y].m_wallSW != null)
						{
							m_tileWalls [x, y].WriteXml (writer);
						}
					}
				}
			}
			writer.WriteEndElement ();

			// Access rights
			writer.WriteStartElement ("AccessRights");
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					// Only levels above PEDESTRIAN are written, as their int value. ReadXml casts
					// them back, and unwritten cells keep the PEDESTRIAN default.
					if (m_mapLogisticsLayer.m_accessRights [x, y] > AccessRights.PEDESTRIAN)
					{
						writer.WriteStartElement ("TileAccessRights");
						writer.WriteAttributeString ("X", x.ToString ());
						writer.WriteAttributeString ("Y", y.ToString ());
						writer.WriteAttributeString ("AccessRightsLevel", ((int)m_mapLogisticsLayer.m_accessRights [x, y]).ToString ());
						writer.WriteEndElement ();
					}
				}
			}
			writer.WriteEndElement ();

			// Foundations
			writer.WriteStartElement ("Foundations");
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					// Only non-zero foundation types are written. A zero cell (OUTDOORS) comes
					// back as 0 from the new array.
					if (m_foundationsLayer.m_foundations [x, y] > 0)
					{
						writer.WriteStartElement ("Foundation");
						writer.WriteAttributeString ("X", x.ToString ());
						writer.WriteAttributeString ("Y", y.ToString ());
						writer.WriteAttributeString ("FoundationsType", ((int)m_foundationsLayer.m_foundations [x, y]).ToString ());
						writer.WriteEndElement ();
					}
				}
			}
			writer.WriteEndElement ();
		}
		
		public void ReadXml (XmlReader readerMap)
		{
			// The starting depth lets the end of the method skip any content it did not read, so
			// the reader ends after this element.
			int depth = readerMap.Depth;
			// Read the map size and create it
			int width = int.Parse (readerMap.GetAttribute ("Width"));
			int height = int.Parse (readerMap.GetAttribute ("Height"));

			Debug.Log ("Loading map persistent data, size: " + width + ", " + height);

			m_size = new Vector2i (width, height);
			// The grids are allocated without default content, so tile and wall cells are null
			// until the XML or the backfill loops below set them.
			CreateEmpty (false);

			if (readerMap.ReadToDescendant ("Tiles"))
			{
				// ReadSubtree starts before the Tiles node, so Read moves onto it. Closing the
				// subtree reader leaves readerMap at the end of Tiles, and that is where
				// ReadToNextSibling("Walls") starts.
				XmlReader readerTiles = readerMap.ReadSubtree ();
				readerTiles.Read ();
				
				if (readerTiles.ReadToDescendant ("Tile"))
				{
					do
					{
						XmlReader subReader = readerTiles.ReadSubtree ();
						subReader.Read ();

						// Load the data and add it to the map
						int x = int.Parse (subReader.GetAttribute ("X"));
						int y = int.Parse (subReader.GetAttribute ("Y"));
						// X and Y are not range-checked against m_size, so a coordinate outside
						// the grid throws IndexOutOfRangeException.
						m_tiles [x, y] = new Tile (new Vector2i (x, y));
						m_tiles [x, y].ReadXml (subReader);
						m_tiles [x, y].SetDirty (true);
						subReader.Close ();
					} while (readerTiles.ReadToNextSibling ("Tile"));
				}
				
				readerTiles.Close ();
			}

			// Not all tiles are persisted, fill the missing ones with empty floor
			GameDBFloorType floorTypeNone = Database.Instance.GetEntry<GameDBFloorType> ("FLOOR_TYPE_NONE");
			for (int x = 0; x < m_size.m_x; x++)
			{
				for (int y = 0; y < m_size.m_y; y++)
				{
					// Only cells that no Tile element filled get a NONE-floor tile, which matches
					// the tiles WriteXml left out.
					if (m_tiles [x, y] == null)
					{
						m_tiles [x, y] = new Tile(new Vector2i(x, y));
						m_tiles [x, y].m_floorType = floorTypeNone;
						m_tiles [x, y].SetDirty (true);
					}
				}
			}
			
			// Walls
			if (readerMap.ReadToNextSibling ("Walls"))
			{
				XmlReader readerWalls = readerMap.ReadSubtree ();
				
				if (readerWalls.ReadToDescendant ("TileWalls"))
				{
					do
					{
						XmlReader readerSub = readerWalls.ReadSubtree ();
						readerSub.Read ();
						
						// Load the data and add it to the map
						int x = int.Parse (readerSub.GetAttribute ("X"));
						int y = int.Parse (readerSub.GetAttribute ("Y"));
						m_tileWalls [x, y] = new TileWalls (new Vector2i (x, y));
						m_tileWalls [x, y].ReadXml (readerSub);
						readerSub.Close ();
					} while (readerWalls.ReadToNextSibling ("TileWalls"));
				}				
				readerWalls.Close ();
			}
			
			// Init empty tiles
			for (int x = 0; x < m_size.m_x; ++x)
			{
				for (int y = 0; y < m_size.m_y; ++y)
				{
					if (m_tileWalls [x, y] == null)
					{
						// Cells without a TileWalls element get an empty wall set, so later code
						// can index any cell without a null check.
						m_tileWalls [x, y] = new TileWalls (new Vector2i (x, y));
					}
				}
			}

			// Access rights
			if (readerMap.ReadToNextSibling ("AccessRights"))
			{
				XmlReader readerAccessRights = readerMap.ReadSubtree ();
				
				if (readerAccessRights.ReadToDescendant ("TileAccessRights"))
				{
					do
					{
						XmlReader readerSub = readerAccessRights.ReadSubtree ();
						readerSub.Read ();
						
						// Load the data and add it to the map
						int x = int.Parse (readerSub.GetAttribute ("X"));
						int y = int.Parse (readerSub.GetAttribute ("Y"));
						int accessRightsLevel = int.Parse (readerSub.GetAttribute ("AccessRightsLevel"));

						// The level is cast to AccessRights without checking that the value is a
						// defined member.
						m_mapLogisticsLayer.m_accessRights [x, y] = (AccessRights)accessRightsLevel;
						readerSub.Close ();
					} while (readerAccessRights.ReadToNextSibling ("TileAccessRights"));
				}
			}

			// Foundations
			if (readerMap.ReadToNextSibling ("Foundations"))
			{
				XmlReader readerFoundations = readerMap.ReadSubtree ();
				
				if (readerFoundations.ReadToDescendant ("Foundation"))
				{
					do
					{
						XmlReader readerSub = readerFoundations.ReadSubtree ();
						readerSub.Read ();
						
						// Load the data and add it to the map
						int x = int.Parse (readerSub.GetAttribute ("X"));
						int y = int.Parse (readerSub.GetAttribute ("Y"));
						// byte.Parse throws OverflowException for values above 255, and the value
						// is stored without checking it against the type constants.
						byte foundationsType = byte.Parse (readerSub.GetAttribute ("FoundationsType"));
						
						m_foundationsLayer.m_foundations [x, y] = foundationsType;
						readerSub.Close ();
					} while (readerFoundations.ReadToNextSibling ("Foundation"));
				}
			}

			// XmlSerializer reads on after the element: leave the reader past its end tag.
			while (readerMap.Depth > depth) readerMap.Read ();
			readerMap.Read ();
		}
	}
}
