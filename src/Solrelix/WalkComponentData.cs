/*
 * Holds a character's saved walking state: walk state, positions, route progress, seat references,
 * elevator midpoints and clothing timer. WalkComponent reads and writes it directly, and XmlRoot
 * serialization keeps it across save and load.
 */
using UnityEngine;
using GLib;
using System.Xml.Serialization;
using System.IO.Compression;

namespace Solrelix
{
	public class WalkMidpoint
	{
		public Vector2f m_destination;
		public int m_destinationFloor;
	}

	[XmlRoot]
	public class WalkComponentPersistentData
	{
		//Walking variables
		public WalkState m_walkState;
		public float m_speedMultiplier = 1.0f;

		///////////////////////
		/// Basic data /////
		public Vector2f m_destination;
		public int m_destinationFloor;

		public Vector2f m_nextPosition;
		public Vector2f m_currentVelocity;

		public Vector2f m_currentPosition;
		public Vector3 m_worldPosition;

		public int m_routeIndex;

		public EntityIDPointer<TileObject> m_objectSittingOn;
		public EntityIDPointer<TileObject> m_objectToSitOn;

		public float m_slowTime;
		public float m_timeInState;

		/// <summary>
		/// Read only on load, where it is copied into m_walkMidpoint1.
		/// </summary>
		public WalkMidpoint m_walkMidpoint;
		public WalkMidpoint m_walkMidpoint1;
		public WalkMidpoint m_walkMidpoint2;

		/// Behavioral data
		public MovementType m_movementType;
		public bool m_lying;
		public float m_timeLeavingElevator;

		/// Public
		public AccessRights m_accessRightsBelow = AccessRights.PEDESTRIAN;

		public bool m_biohazardClothingStyle;
		public float m_clothingStyleChangeTimer;
	}
}
