/*
 * Animates doors set in walls between closed (0) and fully open (1), keeping all saved state in a
 * separate DoorPersistentData object. OpenDoor sets the door to Opening and restarts a 1.5 second
 * closing timer. It also opens a linked neighbour door once. Update counts the timer down, starts
 * closing a fully open door, moves the openness value, and reports whether anything changed.
 * DoorPreview and DoorPreviewBlockingObject hold shared static data for a placement preview that
 * sits on a wall edge.
 */
using GLib;
using System;
using UnityEngine;

namespace Solrelix
{
	public class DoorPersistentData : Entity
	{
		public Vector2i m_position;
		public int m_floorIndex;
		public GameDBPointer<GameDBDoor> m_gameDBDoor;
		public DoorState m_state;
		public float m_open;
		public float m_closingTimer;
		public Direction m_orientation;
		public EntityIDPointer<Door> m_neighbourDoor;
		public EntityIDPointer<PrefabInstance> m_prefabParent;

		public Color m_color;
	}

	public class Door : Entity
	{
		public Door( GameDBDoor doorType, Vector2i position, Direction orientation, int floorIndex, TileWalls parent, PrefabInstance prefabParent = null )
			: base( "Door", 64u )
		{
			// Door types with an inverse type store NE and NW facings as the inverse type with the
			// opposite direction.
			if ( doorType.InverseDoorType != null && ( orientation == Direction.NE || orientation == Direction.NW ) )
			{
				m_state = new DoorPersistentData {
					m_gameDBDoor = doorType.InverseDoorType.Entry,
					m_position = position,
					m_orientation = orientation.GetOppositeDirection(),
					m_floorIndex = floorIndex
				};
			}
			else
			{
				m_state = new DoorPersistentData {
					m_gameDBDoor = doorType,
					m_position = position,
					m_orientation = orientation,
					m_floorIndex = floorIndex
				};
			}
			// m_parent is not saved, and the loading constructor leaves it null, so it must be set
			// before OpenDoor runs.
			m_parent = parent;			
			m_state.m_prefabParent = prefabParent;
			AddComponent( new SoundSourceComponent( this, SoundPositioning.Isometric ) );
		}

		public Door( DoorPersistentData doorPersistentData )
		{
			m_state = doorPersistentData;

			// A deleted database entry falls back to the default door, so a loaded door always has
			// a type.
			if ( m_state.m_gameDBDoor.IsDeleted )
			{
				m_state.m_gameDBDoor = Database.Instance.GetEntry<GameDBDoor>( "DOOR_DEFAULT" );
			}

			AddComponent( new SoundSourceComponent( this, SoundPositioning.Isometric ) );

			// The Color setter keeps this HSV cache in step, so change the colour through the
			// property.
			m_colorHSV = MathUtils.ConvertRGBToHSV( m_state.m_color);
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public Color Color
		{
			get
			{
				return m_state.m_color;
			}
			set
			{
				m_state.m_color = value;
				m_colorHSV = MathUtils.ConvertRGBToHSV( m_state.m_color );
			}
		}

		public bool Open
		{
			get
			{
				// A door that is still moving counts as not open.
				return m_state.m_open >= 1f;
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			m_parent = null;
		}

		public bool CanBeOpenedBy( Entity character )
		{
			return m_state.m_gameDBDoor.Entry.Passable;
		}

		public void OpenDoor( bool openNeighbours = true )
		{
			this.GetComponent<SoundSourceComponent>().SetPosition( new Vector2f( m_parent.m_position.m_x, m_parent.m_position.m_y ), MapScriptInterface.Instance.IsOutdoors( m_parent.m_position, m_state.m_floorIndex ), m_state.m_floorIndex );

			if ( !Open )
			{
				// The open sound plays only from Idle (here: closed); reopening a door that is still closing
				// switches to Opening silently.
				if ( m_state.m_state == DoorState.Idle && m_state.m_gameDBDoor.Entry.SoundEventOpen != null )
				{
					this.GetComponent<SoundSourceComponent>().PlaySoundEvent( m_state.m_gameDBDoor.Entry.SoundEventOpen, SoundEventCategory.SFX, 2f * UnityEngine.Random.Range(1f,1.5f) );
				}

				m_state.m_state = DoorState.Opening;
				m_parent.SetDirty( true );
			}

			// Each call restarts the countdown, so calling it again and again keeps the door open.
			m_state.m_closingTimer = 1.5f;

			// Passing false stops the neighbour from opening this door in turn. A neighbour that
			// no longer resolves is dropped.
			if ( openNeighbours && m_state.m_neighbourDoor != null )
			{
				if ( m_state.m_neighbourDoor.GetEntity() == null )
				{
					m_state.m_neighbourDoor = null;
				}
				else
				{
					m_state.m_neighbourDoor.GetEntity().OpenDoor( false );
				}
			}
		}

		public bool Update( TileWalls parent, int updateCount, float deltaTime )
		{
			base.Update( updateCount, deltaTime );

			bool isDirty = false;

			m_state.m_closingTimer -= deltaTime * updateCount;

			// A door that is still opening is not cut off. It reaches 1, goes Idle, and then
			// starts closing on a later update.
			if ( m_state.m_closingTimer < 0f && Open )
			{
				m_state.m_state = DoorState.Closing;
				isDirty = true;

				if ( m_state.m_gameDBDoor.Entry.SoundEventClose != null )
				{
					this.GetComponent<SoundSourceComponent>().PlaySoundEvent( m_state.m_gameDBDoor.Entry.SoundEventClose, SoundEventCategory.SFX, 2f * UnityEngine.Random.Range( 1f, 1.5f ) );
				}
			}

			if ( m_state.m_state == DoorState.Opening )
			{
				// Speed is scaled by Time.deltaTime and updateCount. At 5 per second the door
				// opens in about 0.2 seconds; at 4 per second it closes in 0.25 seconds.
				m_state.m_open += Time.deltaTime * updateCount * OPEN_SPEED;
				isDirty = true;
				if ( m_state.m_open > 1f)
				{
					m_state.m_open = 1f;
					m_state.m_state = DoorState.Idle;
				}
			}
			else if ( m_state.m_state == DoorState.Closing )
			{
				m_state.m_open -= Time.deltaTime * updateCount * CLOSE_SPEED;
				isDirty = true;
				if ( m_state.m_open < 0f )
				{
					m_state.m_open = 0f;
					m_state.m_state = DoorState.Idle;
				}
			}

			// Integer division: updateCount 1 to 3 gives pitch 1, and 4 to 7 gives pitch 2.
			this.GetComponent<SoundSourceComponent>().SetPitchMultiplier( 1 + updateCount / 4 );
			
			return isDirty;
		}

		public int GetAnimationFrame()
		{
			// The 0.1 keeps the frame below the frame count. With 8 frames, openness 1 gives
			// (int)7.9 = 7.
			return (int)( m_state.m_open * ( (float)m_state.m_gameDBDoor.Entry.AnimationFrames - 0.1f ) );
		}

		public float GetAnimationProgress()
		{
			return m_state.m_open;
		}

		private const float OPEN_SPEED = 5f;
		private const float CLOSE_SPEED = 4f;

		public DoorPersistentData m_state;
		public TileWalls m_parent;

		public Color m_colorHSV;
	}

	public class DoorPreview
	{
		public GameDBDoor m_doorType;
		public Direction m_orientation;
		public Vector2i m_position;
		public bool m_canBePlaced;

		public static DoorPreviewBlockingObject sm_doorPreviewBlockingObject = new DoorPreviewBlockingObject();
		/// <summary>
		/// AccessPositions returns this shared array, so no new array is made on each call.
		/// </summary>
		public static Vector2i[] sm_emptyArray = new Vector2i[0];
	}

	public class DoorPreviewBlockingObject : GameDBObject
	{
		public override bool AttachedToWall
		{
			get
			{
				return true;
			}
		}

		public override bool PlacedToEdge
		{
			get
			{
				return true;
			}
		}

		public override Vector2i[] AccessPositions
		{
			get
			{
				return DoorPreview.sm_emptyArray;
			}
		}
	}

}
