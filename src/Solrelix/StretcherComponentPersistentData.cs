/*
 * Saved state of a stretcher: its current state and time in it, the carried character, the
 * destination position and floor, the target bed and lying state, the stretcher's original
 * position, orientation and floor, and the tile objects at each end.
 */
using System.Xml.Serialization;
using UnityEngine;

using GLib;

namespace Solrelix
{
	[XmlRootAttribute]
	public class StretcherComponentPersistentData
	{
		public StretcherComponentState m_stretcherState;
		public EntityIDPointer<Entity> m_movingCharacter;
		public Vector2f m_destination;
		public int m_destinationFloor;
		public Vector2f m_originalStretcherPosition;
		public Direction m_originalStretcherOrientation;
		public int m_originalStretcherFloor;
		public StretcherUse m_stretcherUse;
		public BedReservation m_bedReservation;

		public EntityIDPointer<TileObject> m_destinationBed;
		public LyingState m_destinationlyingState;
		public MovementType m_movementType;

		public EntityIDPointer<TileObject> m_stretcherPatientSide;
		public EntityIDPointer<TileObject> m_stretcherMovingCharacterSide;

		// The total amount of time we've been in this state
		public float m_timeInState;

		public Vehicle m_vehicle;
		public int m_floorIndex;
	}
}
