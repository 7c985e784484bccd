/*
 * Holds the saved state of one floor tile: floor type with a chosen texture variation, a random
 * rotation and dirt variant, dirt type and level, a pointer to its user entity, and an RGB colour
 * with a cached HSV copy. The FloorType and Color setters keep these derived fields in step.
 * WriteXml writes one Tile element of attributes. ReadXml reads them back from the current element
 * and resolves the floor through the game database.
 */
using GLib;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Globalization;
using UnityEngine;

namespace Solrelix
{

	public class Tile :
		Entity,
		IXmlSerializable,
		ICloneable {

		#region data

		/// <summary>
		/// Starts at -1 until FloorType is assigned. ReadXml sets 0 when the attribute is absent.
		/// </summary>
		public int m_textureVariation = -1;

		public GameDBFloorType m_floorType;
		public int m_randomRotation;

		public DirtType m_dirtType;
		public float m_dirtLevel;
		public int m_randomDirtType;

		Vector2i m_position;

		public EntityIDPointer<Entity> m_user;

		public Color m_color;
		/// <summary>
		/// HSV form of m_color, refreshed only by the Color setter, so writing m_color directly
		/// leaves it stale.
		/// </summary>
		public Color m_colorHSV;

		#endregion

		#region lifecycle

		public Tile() {

			// Unity's integer Range excludes its upper bound, so rotation is 0 to 3 and the dirt
			// variant is 0 or 1.
			m_randomRotation = UnityEngine.Random.Range( 0, 4 );
			m_randomDirtType = UnityEngine.Random.Range( 0, 2 );
		}

		public Tile( Vector2i position ) {

			m_position = position;

			m_randomRotation = UnityEngine.Random.Range( 0, 4 );
			m_randomDirtType = UnityEngine.Random.Range( 0, 2 );
		}

		public object Clone() {

			// These assignments run after the parameterless constructor, so its random rolls are
			// replaced by this tile's values.
			return new Tile {

				m_position = m_position,
				m_floorType = m_floorType,
				m_textureVariation = m_textureVariation,
				m_randomRotation = m_randomRotation,

				m_dirtType = m_dirtType,
				m_dirtLevel = m_dirtLevel,
				m_randomDirtType = m_randomDirtType,

				m_user = m_user,

				m_color = m_color,
				m_colorHSV = m_colorHSV,
			};
		}

		#endregion

		#region properties

		public GameDBFloorType FloorType {

			set {

				m_floorType = value;

				// Picks 0 up to TextureVariations minus one, so reassigning the same floor may
				// still change the variation.
				m_textureVariation =
					(m_floorType != null)
					? UnityEngine.Random.Range ( 0, m_floorType.TextureVariations )
					: 0;

				SetDirty ( true );
			}
			get {

				return m_floorType;
			}
		}

		public Color Color {

			set {

				m_color = value;
				m_colorHSV = MathUtils.ConvertRGBToHSV( m_color );
			}
			get {

				return m_color;
			}
		}

		#endregion

		#region IXmlSerializable interface

		public XmlSchema GetSchema() {

			return null;
		}

		public void WriteXml(
			XmlWriter writer ) {

			writer.WriteStartElement( "Tile" );

			writer.WriteAttributeString( "X", m_position.m_x.ToString());
			writer.WriteAttributeString( "Y", m_position.m_y.ToString());
			writer.WriteAttributeString( "Floor", m_floorType.DatabaseID.ToString());

			writer.WriteAttributeString( "DirtType", m_dirtType.ToString());
			// Invariant culture keeps '.' as the decimal point, matching the parse in ReadXml
			// under any locale.
			writer.WriteAttributeString( "DirtLevel", m_dirtLevel.ToString( CultureInfo.InvariantCulture ));

			if ( m_textureVariation > 0 ) {

				writer.WriteAttributeString (
					"TextureVariation",
					m_textureVariation.ToString ());

			}

			// An all-zero colour is skipped; otherwise R, G and B are all written, since ReadXml
			// restores colour only when all three are present.
			if ( m_color.r > 0.0f || m_color.g > 0.0f || m_color.b > 0.0f ) {

				writer.WriteAttributeString(
					"R",
					m_color.r.ToString( CultureInfo.InvariantCulture ) );
			}

			if ( m_color.r > 0.0f || m_color.g > 0.0f || m_color.b > 0.0f ) {

				writer.WriteAttributeString(
					"G",
					m_color.g.ToString( CultureInfo.InvariantCulture ) );
			}

			if ( m_color.r > 0.0f || m_color.g > 0.0f || m_color.b > 0.0f ) {

				writer.WriteAttributeString(
					"B",
					m_color.b.ToString( CultureInfo.InvariantCulture ) );
			}

			writer.WriteEndElement();
		}

		public void ReadXml(
			XmlReader reader ) {

			String floorTypeId = reader.GetAttribute( "Floor" );

			m_floorType =
				 Database.Instance
					.GetEntry< GameDBFloorType > ( floorTypeId );

			// An unknown or missing id falls back to the construction floor with a warning, so the
			// tile still gets a floor.
			if ( m_floorType == null ) {

				Debug.LogWarning (
					"Missing floor " + floorTypeId +
					" changed to default"
				);

				m_floorType =
					 Database.Instance
						.GetEntry< GameDBFloorType > (
							"FLOOR_TYPE_CONSTRUCTION"
						);
			}

			// Absent dirt attributes leave the current values as they were, unlike
			// TextureVariation, which resets to 0.
			if ( reader.GetAttribute( "DirtLevel" ) != null ) {
				m_dirtLevel =
					 float.Parse(
						reader.GetAttribute( "DirtLevel" ),
						CultureInfo.InvariantCulture );
			}

			if ( reader.GetAttribute( "DirtType" ) != null ) {
				m_dirtType =
					 (DirtType)Enum.Parse(
						typeof( DirtType ),
						reader.GetAttribute( "DirtType" ),
						true );
			}

			if ( reader.GetAttribute( "TextureVariation" ) != null ) {
				m_textureVariation = int.Parse( reader.GetAttribute( "TextureVariation" ) );
			} else {
				m_textureVariation = 0;
			}

			String r = reader.GetAttribute( "R" );
			String g = reader.GetAttribute( "G" );
			String b = reader.GetAttribute( "B" );

			// Colour is applied through the Color property, so m_colorHSV is recomputed. Without
			// all three channels, both colour fields keep their prior values.
			if ( r != null && g != null && b != null ) {

				Color = new Color(
					float.Parse( r, CultureInfo.InvariantCulture ),
					float.Parse( g, CultureInfo.InvariantCulture ),
					float.Parse( b, CultureInfo.InvariantCulture ) );
			}
		}

		#endregion
	}

}
