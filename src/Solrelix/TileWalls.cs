/*
 * Stores the walls on a tile's SW and SE edges: for each edge a wall entry and color for the
 * facing side and the opposite side, plus an optional door. The color properties keep an HSV copy
 * of each RGB color in step, and ReadXml assigns through them, so parsed colors get their HSV copy
 * too. WriteXml and ReadXml move wall entries and colors through XML attributes, while the
 * position comes from the constructor before reading.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using GLib;
using System.Globalization;

namespace Solrelix
{
	public class TileWalls : GLib.Entity, IXmlSerializable, ICloneable
	{
		/// <summary>
		/// Copies wall entries, colors with their HSV copies, and position; the doors are shared
		/// references, not new Door objects.
		/// </summary>
		public object Clone()
		{
			TileWalls clonedWall = new TileWalls();
			clonedWall.m_wallSW = m_wallSW;
			clonedWall.m_wallColorSW = m_wallColorSW;
			clonedWall.m_wallColorSWHSV = m_wallColorSWHSV;
			clonedWall.m_wallSE = m_wallSE;
			clonedWall.m_wallColorSE = m_wallColorSE;
			clonedWall.m_wallColorSEHSV = m_wallColorSEHSV;
			clonedWall.m_wallSWOpposite = m_wallSWOpposite;
			clonedWall.m_wallColorSWOpposite = m_wallColorSWOpposite;
			clonedWall.m_wallColorSWOppositeHSV = m_wallColorSWOppositeHSV;
			clonedWall.m_wallSEOpposite = m_wallSEOpposite;
			clonedWall.m_wallColorSEOpposite = m_wallColorSEOpposite;
			clonedWall.m_wallColorSEOppositeHSV = m_wallColorSEOppositeHSV;
			clonedWall.m_doorSW = m_doorSW;
			clonedWall.m_doorSE = m_doorSE;
			clonedWall.m_position = m_position;
			return clonedWall;
		}

		/// <summary>
		/// Destroys only the doors; wall entries are database records held by reference.
		/// </summary>
		public override void Destroy()
		{
			if (m_doorSE != null)
				m_doorSE.Destroy();
			if (m_doorSW != null)
				m_doorSW.Destroy();
		}

		/// <summary>
		/// Setting the property also refreshes m_wallColorSEHSV; writing m_wallColorSE directly
		/// leaves that copy stale.
		/// </summary>
		[XmlIgnore]
		public Color WallColorSE
		{
			get { return m_wallColorSE; }
			set
			{
				m_wallColorSE = value; m_wallColorSEHSV = GLib.MathUtils.ConvertRGBToHSV(m_wallColorSE);
			}
		}
		[XmlIgnore]
		public Color WallColorSW
		{
			get { return m_wallColorSW; }
			set
			{
				m_wallColorSW = value; m_wallColorSWHSV = GLib.MathUtils.ConvertRGBToHSV(m_wallColorSW);
			}
		}
		[XmlIgnore]
		public Color WallColorSEOpposite
		{
			get { return m_wallColorSEOpposite; }
			set { m_wallColorSEOpposite = value; m_wallColorSEOppositeHSV = GLib.MathUtils.ConvertRGBToHSV(m_wallColorSEOpposite); }
		}
		[XmlIgnore]
		public Color WallColorSWOpposite
		{
			get { return m_wallColorSWOpposite; }
			set { m_wallColorSWOpposite = value; m_wallColorSWOppositeHSV = GLib.MathUtils.ConvertRGBToHSV(m_wallColorSWOpposite); }
		}

		/// <summary>
		/// Returning null is the usual IXmlSerializable answer when no schema is provided.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema() { return null; }


		/// <summary>
		/// Used by Clone and by XmlSerializer, which needs a public parameterless constructor.
		/// </summary>
		public TileWalls() { }
		public TileWalls(GLib.Vector2i position)
		{
			m_position = position;
		}


		/// <summary>
		/// Writes a TileWalls element only when the SE or SW wall exists; otherwise nothing is
		/// written, even if an opposite wall is set. Entries go out as DatabaseID, colors as r, g,
		/// b in InvariantCulture, so 0.5 is always "0.5"; alpha is not written.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			if (m_wallSE != null || m_wallSW != null)
			{
				writer.WriteStartElement("TileWalls");

				writer.WriteAttributeString("X", m_position.m_x.ToString());
				writer.WriteAttributeString("Y", m_position.m_y.ToString());

				if (m_wallSW != null)
				{
					writer.WriteAttributeString("WallSW", m_wallSW.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSWR", m_wallColorSW.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWG", m_wallColorSW.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWB", m_wallColorSW.b.ToString(CultureInfo.InvariantCulture));
				}

				if (m_wallSE != null)
				{
					writer.WriteAttributeString("WallSE", m_wallSE.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSER", m_wallColorSE.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEG", m_wallColorSE.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEB", m_wallColorSE.b.ToString(CultureInfo.InvariantCulture));
				}

				if (m_wallSWOpposite != null)
				{
					writer.WriteAttributeString("WallSWOpposite", m_wallSWOpposite.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSWOppositeR", m_wallColorSWOpposite.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWOppositeG", m_wallColorSWOpposite.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWOppositeB", m_wallColorSWOpposite.b.ToString(CultureInfo.InvariantCulture));
				}

				if (m_wallSEOpposite != null)
				{
					writer.WriteAttributeString("WallSEOpposite", m_wallSEOpposite.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSEOppositeR", m_wallColorSEOpposite.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEOppositeG", m_wallColorSEOpposite.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEOppositeB", m_wallColorSEOpposite.b.ToString(CultureInfo.InvariantCulture));
				}

				writer.WriteEndElement();
			}
		}


		/// <summary>
		/// Reads attributes of the reader's current element. Each wall is looked up by its ID
		/// string, and its color is applied only if all three channel attributes exist, else the
		/// color keeps its previous value. m_position must be set beforehand because doors are
		/// built with it; float.Parse throws on a malformed value.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			string WallSW = reader.GetAttribute("WallSW");

			if (WallSW != null)
			{
				m_wallSW = Database.Instance.GetEntry<GameDBWall>(WallSW);

				string WallColorSWR = reader.GetAttribute("WallColorSWR"); string WallColorSWG = reader.GetAttribute("WallColorSWG"); string WallColorSWB = reader.GetAttribute("WallColorSWB");
				if (WallColorSWR != null && WallColorSWG != null && WallColorSWB != null)
				{
					// Color(r, g, b) sets alpha to 1, so a read color is opaque.
					WallColorSW = new Color(float.Parse(WallColorSWR, CultureInfo.InvariantCulture), float.Parse(WallColorSWG, CultureInfo.InvariantCulture), float.Parse(WallColorSWB, CultureInfo.InvariantCulture));
				}

				// Door attributes are only read when the SW wall exists.
				string DoorSW = reader.GetAttribute("DoorSW");
				if (DoorSW != null)
				{
					string DoorSWOrientation = reader.GetAttribute("DoorSWOrientation");
					// A missing orientation or the text "None" falls back to Direction.SW; any
					// other value must be a Direction name, or Enum.Parse throws.
					if (DoorSWOrientation == null || DoorSWOrientation == Direction.None.ToString())
						m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(DoorSW), m_position, Direction.SW, 0, this, null);
					else
						m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(DoorSW), m_position, (Direction)Enum.Parse(typeof(Direction), DoorSWOrientation), 0, this, null);

					string DoorColorSWR = reader.GetAttribute("DoorColorSWR"); string DoorColorSWG = reader.GetAttribute("DoorColorSWG"); string DoorColorSWB = reader.GetAttribute("DoorColorSWB");
					if (DoorColorSWR != null && DoorColorSWG != null && DoorColorSWB != null)
					{
						m_doorSW.Color = new Color(float.Parse(DoorColorSWR, CultureInfo.InvariantCulture), float.Parse(DoorColorSWG, CultureInfo.InvariantCulture), float.Parse(DoorColorSWB, CultureInfo.InvariantCulture));
					}
				}
			}

			string WallSE = reader.GetAttribute("WallSE");
			if (WallSE != null)
			{
				m_wallSE = Database.Instance.GetEntry<GameDBWall>(WallSE);

				string WallColorSER = reader.GetAttribute("WallColorSER"); string WallColorSEG = reader.GetAttribute("WallColorSEG"); string WallColorSEB = reader.GetAttribute("WallColorSEB");
				if (WallColorSER != null && WallColorSEG != null && WallColorSEB != null)
				{
					WallColorSE = new Color(float.Parse(WallColorSER, CultureInfo.InvariantCulture), float.Parse(WallColorSEG, CultureInfo.InvariantCulture), float.Parse(WallColorSEB, CultureInfo.InvariantCulture));
				}

				// The SE door is likewise only read under an existing SE wall.
				string DoorSE = reader.GetAttribute("DoorSE");
				if (DoorSE != null)
				{
					string DoorSEOrientation = reader.GetAttribute("DoorSEOrientation");
					if (DoorSEOrientation == null || DoorSEOrientation == Direction.None.ToString())
						m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(DoorSE), m_position, Direction.SW, 0, this, null);
					else
						m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(DoorSE), m_position, (Direction)Enum.Parse(typeof(Direction), DoorSEOrientation), 0, this, null);
					string DoorColorSER = reader.GetAttribute("DoorColorSER"); string DoorColorSEG = reader.GetAttribute("DoorColorSEG"); string DoorColorSEB = reader.GetAttribute("DoorColorSEB");
					if (DoorColorSER != null && DoorColorSEG != null && DoorColorSEB != null)
					{
						m_doorSE.Color = new Color(float.Parse(DoorColorSER, CultureInfo.InvariantCulture), float.Parse(DoorColorSEG, CultureInfo.InvariantCulture), float.Parse(DoorColorSEB, CultureInfo.InvariantCulture));
					}
				}
			}

			// Opposite sides carry no door; their color is applied the same way as the main sides.
			string WallSWOpposite = reader.GetAttribute("WallSWOpposite");
			if (WallSWOpposite != null)
			{
				m_wallSWOpposite = Database.Instance.GetEntry<GameDBWall>(WallSWOpposite);

				string WallColorSWOppositeR = reader.GetAttribute("WallColorSWOppositeR"); string WallColorSWOppositeG = reader.GetAttribute("WallColorSWOppositeG"); string WallColorSWOppositeB = reader.GetAttribute("WallColorSWOppositeB");
				if (WallColorSWOppositeR != null && WallColorSWOppositeG != null && WallColorSWOppositeB != null)
				{
					WallColorSWOpposite = new Color(float.Parse(WallColorSWOppositeR, CultureInfo.InvariantCulture), float.Parse(WallColorSWOppositeG, CultureInfo.InvariantCulture), float.Parse(WallColorSWOppositeB, CultureInfo.InvariantCulture));
				}
			}

			string WallSEOpposite = reader.GetAttribute("WallSEOpposite");
			if (WallSEOpposite != null)
			{
				m_wallSEOpposite = Database.Instance.GetEntry<GameDBWall>(WallSEOpposite);

				string WallColorSEOppositeR = reader.GetAttribute("WallColorSEOppositeR"); string WallColorSEOppositeG = reader.GetAttribute("WallColorSEOppositeG"); string WallColorSEOppositeB = reader.GetAttribute("WallColorSEOppositeB");
				if (WallColorSEOppositeR != null && WallColorSEOppositeG != null && WallColorSEOppositeB != null)
				{
					WallColorSEOpposite = new Color(float.Parse(WallColorSEOppositeR, CultureInfo.InvariantCulture), float.Parse(WallColorSEOppositeG, CultureInfo.InvariantCulture), float.Parse(WallColorSEOppositeB, CultureInfo.InvariantCulture));
				}
			}

			// Runs after all attributes are read: a BothSidesSimilar wall replaces the opposite
			// entry and color with its own, overriding any opposite values from the XML.
			if (m_wallSE != null && m_wallSE.BothSidesSimilar)
			{
				m_wallSEOpposite = m_wallSE;
				WallColorSEOpposite = WallColorSE;
			}

			if (m_wallSW != null && m_wallSW.BothSidesSimilar)
			{
				m_wallSWOpposite = m_wallSW;
				WallColorSWOpposite = WallColorSW;
			}
		}

		public GameDBWall m_wallSW;
		public Color m_wallColorSW;
		/// <summary>
		/// HSV copy of m_wallColorSW stored in a Color, kept current by the WallColorSW setter.
		/// </summary>
		public Color m_wallColorSWHSV;
		public GameDBWall m_wallSE;
		public Color m_wallColorSE;
		public Color m_wallColorSEHSV;
		public GameDBWall m_wallSWOpposite;
		public Color m_wallColorSWOpposite;
		public Color m_wallColorSWOppositeHSV;
		public GameDBWall m_wallSEOpposite;
		public Color m_wallColorSEOpposite;
		public Color m_wallColorSEOppositeHSV;
		public Door m_doorSW;
		public Door m_doorSE;
		public GLib.Vector2i m_position;
	}
}
