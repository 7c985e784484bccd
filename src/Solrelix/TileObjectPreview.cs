/*
 * Holds the data for one previewed object placement: the database object, tile position, facing,
 * vertical and parent offsets, validation result, source flags and tint color. The constructor
 * copies each argument into the matching public field.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using GLib;

namespace Solrelix
{
	public class TileObjectPreview
	{
		public TileObjectPreview(GameDBPointer<GameDBObject> objectRef, Vector2i position, Direction orientation, float offsetY, Vector2f parentOffset, PlacementValidationResult valid, bool fromPrefab, bool fromCompositeObject, Color materialColor)
		{
			m_position = position;
			m_orientation = orientation;
			m_object = objectRef;
			m_offsetY = offsetY;
			m_parentOffset = parentOffset;
			m_valid = valid;
			m_fromPrefab = fromPrefab;
			m_fromCompositeObject = fromCompositeObject;
			m_materialColor = materialColor;
		}

		public GameDBPointer<GameDBObject> m_object;
		public GLib.Vector2i m_position;
		public Direction m_orientation;

		public float m_offsetY;
		public GLib.Vector2f m_parentOffset;

		/// <summary>
		/// Validation outcome as passed in by the caller; nothing here computes or updates it.
		/// </summary>
		public PlacementValidationResult m_valid;

		public bool m_fromPrefab;

		public bool m_fromCompositeObject;

		public Color m_materialColor;
	}
}
