/*
 * Models one placed object on a hospital floor as an entity whose saved state lives entirely in a
 * TileObjectPersistentData record, with per-type rules read from its database entry. Three
 * constructors build it: one for a new placement, one copying another object onto a given floor,
 * and one rebuilding from saved state. Each adds components only for the features its entry asks
 * for. Each tick, Update runs those components and, while the object is carried by a character,
 * moves and turns it with that character. Most other methods rotate offsets authored for an
 * NW-facing object into world tiles, positions and directions by the object's orientation.
 */
using GLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// GetPersistentData exposes only m_state, so the m_hiddenInBuild flag and the m_light object
	/// sit outside that saved record.
	/// </summary>
	public class TileObject : GLib.Entity, ICloneable
	{
		/// <summary>
		/// Slot of a tile's object in ObjectRenderer's per-tile arrays (size 11). Wall-side slots
		/// take the Direction value of the wall object's orientation (m_tileSide =
		/// (int)Orientation): NORTH = NW, NORTH_EAST = NE, EAST = SE, SOUTH = SW; the others use
		/// free indices, ATTACHMENT above every side.
		/// </summary>
		public enum ObjectSide
		{
			CENTER = 0,
			NORTH_EAST = 1,
			EAST = 2,
			SOUTH = 4,
			NORTH = 8,
			ATTACHMENT = 9,
			BACK_OBJECT_SIDE = 10,
		}

		/// <summary>
		/// This is the single source of truth for position, floor, orientation, wear, users and
		/// owners; GetPersistentData hands out this same reference, so changes made through it show
		/// up here.
		/// </summary>
		public TileObjectPersistentData m_state;
		/// <summary>
		/// Cached from the "hidden_in_build" tag at the end of every constructor; it is not
		/// recomputed if the entry changes later.
		/// </summary>
		public bool m_hiddenInBuild;
		/// <summary>
		/// Stays null until UpdateLight first runs; Clone copies it when present.
		/// </summary>
		public Light2D m_light;

		/// <summary>
		/// Both floor indices start at the given floor, and the light starts on only if the entry
		/// is LightAutomatic.
		/// </summary>
		public TileObject(Vector2i position, Department department, GameDBObject objectType,
			Direction orientation, Color materialColor, Floor floor) : base(null, 72u)
		{
			m_state = new TileObjectPersistentData
			{
				m_position = position,
				m_floorIndex = floor.m_floorIndex,
				m_originalFloorIndex = floor.m_floorIndex,
				m_department = department,
				m_gameDBObject = objectType,
				m_orientation = orientation,
				m_lightEnabled = objectType.LightAutomatic,
                m_materialColor = materialColor
			};

			// The grid component has to be added before the next line looks it up and positions it
			// on the tile.
			AddComponent(new GridComponent(this));
			GetComponent<GridComponent>().SetGridPosition(m_state.m_position);
			var component = new AnimatedObjectComponent(this);
			AddComponent(component);
			// The animation properties are cached for the initial orientation; the Orientation
			// setter re-caches them when the orientation changes.
			component.CacheAnimationProperties(orientation);

			// The model component is added only for entries with an 8-direction animated
			// controller; Update marks such objects dirty every tick.
			if (m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
			{
				AddComponent(new AnimModelComponent(this));
			}

			// One sound source serves the start, end and loop sounds, so it is added when any of
			// the three is set.
			if (objectType.SoundEventUseStartRef != null || objectType.SoundEventUseEndRef != null || objectType.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y),
					MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
			}

			// Sliding objects get a move position seeded at their tile, so they start drawn where
			// they were placed.
			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				m_state.m_movePosition = new Vector2f(m_state.m_position);
			}

			// A fade opacity of 1 is the resting value that Update restores whenever the object is
			// not attached.
			m_state.m_fadeOpacity = 1;

			m_hiddenInBuild = HasTag("hidden_in_build");
		}

		/// <summary>
		/// Copies only type, position, orientation and material colour, and takes the floor index
		/// from the given floor. Department, owners, users and wear start at their defaults. Only a
		/// sound source may be added, so no grid or animation component exists on the copy.
		/// </summary>
		public TileObject(TileObject tileObject, Floor floor) : base(null, 72u)
		{
			m_state = new TileObjectPersistentData();

			m_state.m_gameDBObject = tileObject.m_state.m_gameDBObject;
			m_state.m_position = tileObject.m_state.m_position;
			m_state.m_orientation = tileObject.m_state.m_orientation;
			m_state.m_floorIndex = floor.m_floorIndex;
            m_state.m_materialColor = tileObject.m_state.m_materialColor;
			// The light state comes from the entry's LightAutomatic setting, not from the source
			// object's current setting.
			m_state.m_lightEnabled = tileObject.m_state.m_gameDBObject.Entry.LightAutomatic;

			if (tileObject.m_state.m_gameDBObject.Entry.SoundEventUseStartRef != null || tileObject.m_state.m_gameDBObject.Entry.SoundEventUseEndRef != null || tileObject.m_state.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y),
					MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
			}

			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				m_state.m_movePosition = new Vector2f(m_state.m_position);
			}

			m_state.m_fadeOpacity = 1;

			m_hiddenInBuild = HasTag("hidden_in_build");
		}

		/// <summary>
		/// Rebuilds an object from saved state and adopts that record by reference, so stateData
		/// and m_state are the same object throughout.
		/// </summary>
		public TileObject(TileObjectPersistentData stateData, Floor floor) : base()
		{
			m_state = stateData;

			// A type that has been deleted from the database is swapped for the error-marker
			// entry, so the remaining steps still have a valid entry to read.
			if (stateData.m_gameDBObject.IsDeleted)
			{
				Debug.LogError("Invalid object type turns into a red box! " + stateData.m_gameDBObject.m_id + " at " + m_state.m_position);
				stateData.m_gameDBObject = Database.Instance.GetEntry<GameDBObject>("OBJECT_ERROR_MARKER");
			}

			// This can only switch a saved light on; a saved enabled flag is kept for
			// non-automatic types.
			if (stateData.m_gameDBObject.Entry.LightAutomatic)
			{
				m_state.m_lightEnabled = true;
			}

			// The outdoors test uses the floor passed in here, whereas the other constructors ask
			// MapScriptInterface.
			if (stateData.m_gameDBObject.Entry.SoundEventUseStartRef != null || stateData.m_gameDBObject.Entry.SoundEventUseEndRef != null || stateData.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y),
					floor.IsOutdoors(m_state.m_position), GetFloorIndex());
			}

			// If TileObject is a PC assign owner on serialization
			if (stateData.m_gameDBObject.Entry.HasTag("pc") && stateData.m_workspaceOwnerDay == null && stateData.m_workspaceOwnerNight == null && Owner != null)
			{
				// This runs only when both shift slots are empty, so the plain owner becomes the
				// day-shift owner and the night slot stays empty.
				stateData.m_workspaceOwnerDay = Owner;
			}

			// A loop that was playing when saved is restarted; if game time is stopped, its source
			// is paused at once so it stays silent until time runs again.
			if (m_state.m_loopingSoundEvent)
			{
				PlayLoopingSound();
				if (GameTimeController.Instance.TimeMultiplier == 0)
				{
					GetComponent<SoundSourceComponent>().SetPaused(true);
				}
			}

			m_hiddenInBuild = HasTag("hidden_in_build");
		}

		/// <summary>
		/// Builds a fresh object on the current floor to get its components, then replaces its
		/// state with a copy of this one's state. The clone therefore keeps this object's own floor
		/// index and wear rather than the current floor's index.
		/// </summary>
		public object Clone()
		{
			var tileobject = new TileObject(m_state.m_position, m_state.m_department.GetEntity(), m_state.m_gameDBObject.Entry, m_state.m_orientation, m_state.m_materialColor, Hospital.Instance.GetCurrentFloor());
			tileobject.m_state = (TileObjectPersistentData)m_state.Clone();

			if (m_light != null)
			{
				tileobject.m_light = (Light2D) m_light.Clone();
			}

			return tileobject;
		}

		/// <summary>
		/// Returns the live record rather than a copy.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Takes the object out of the grid of the floor at its stored floor index before base
		/// teardown; an object without a grid component only logs a warning.
		/// </summary>
		public override void Destroy()
		{
			GridComponent grid = GetComponent<GridComponent>();
			if (grid != null)
			{
				Hospital.Instance.m_floors[GetFloorIndex()].m_grid.RemoveGridObject(grid);
			}
			else
			{
				LogWarning("Object with missing grid component");
			}

			base.Destroy();
		}

		/// <summary>
		/// Components update first, so the attached-object step below reads positions the character
		/// components may just have changed.
		/// </summary>
		public override void Update(int updateCount, float deltaTime)
		{
			for (int i = 0; i < m_components.Count; i++)
			{
				m_components[i].MultiUpdate(updateCount, deltaTime);
			}

			// If this is an attached object, set it's position so the renderer can display it correctly.
			if (m_state.m_attachedToCharacter)
			{
				// A carried object with no user is detached and the rest of this tick is skipped,
				// including the debug redraw and the sliding step.
				if (m_state.m_user == null)
				{
					LogWarning("Broken attached object!");
					m_state.m_attachedToCharacter = false;
					return;
				}

				// Update our orientation so the renderer can display it facing the right direction.
				var direction = m_state.m_user.GetEntity().GetComponent<AnimModelComponent>().m_state.m_direction;
				// The character's facing is rotated by the entry's AttachedToCharacterDirection;
				// for example, with that set to NE, a character facing SE gives SW.
				m_state.m_moveOrientation = TransformAttachmentOrientation(direction);

				var anim = GetComponent<AnimatedObjectComponent>();
				if (anim != null)
				{
					anim.CacheAnimationProperties(m_state.m_moveOrientation);
				}

				// The object's offset is rotated by the character's facing and added to the
				// walker's position. For example, offset (0.5, 0) with facing NE becomes (0, 0.5),
				// so a walker at (10, 4) carries it at (10, 4.5).
				m_state.m_movePosition = m_state.m_user.GetEntity().GetComponent<WalkComponent>().m_state.m_currentPosition.add(TransformOffsetForDirection(GetCharacterAttachmentOffset(), direction));

				var soundSource = GetComponent<SoundSourceComponent>();
				if (soundSource != null)
				{
					// The sound follows the moving position, but the outdoors test still uses the
					// stored tile position.
					soundSource.SetPosition(new Vector2f(m_state.m_movePosition.m_x, m_state.m_movePosition.m_y),
						MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
				}

				// The object takes the carrier's fade so both fade together, and it is redrawn
				// every tick while carried.
				m_state.m_fadeOpacity = m_state.m_user.GetEntity().GetComponent<AnimModelComponent>().m_state.m_fadeOpacity;
				SetDirty(true);
			}
			else
			{
				// A redraw is requested only on the tick the object returns to full opacity.
				if (m_state.m_fadeOpacity < 1)
				{
					SetDirty(true);
				}

				m_state.m_fadeOpacity = 1;

				if (GetComponent<AnimModelComponent>() != null)
				{
					SetDirty(true);
				}
			}

			// In the user-debug view or build mode, objects with a user or owner are redrawn every
			// tick.
			if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING)
			{
				if (m_state.m_user != null || m_state.m_owner != null)
				{
					SetDirty(true);
				}
			}

			// Sliding objects have their move orientation reset to the placed orientation every
			// tick.
			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				m_state.m_moveOrientation = m_state.m_orientation;
			}
		}

		/// <summary>
		/// The setter warns only when one non-null user replaces a different one; clearing with
		/// null is silent. Both paths end in SetDirtyAll.
		/// </summary>
		public Entity User
		{
			get { return m_state.m_user.GetEntity(); }
			
			set
			{
				if (m_state.m_user != null && value != null && m_state.m_user != value)
				{
					LogWarning("Overwriting user of object (" + m_state.m_user + " -> " + value.GetEntityID() + ")");
				}

				m_state.m_user = value;
				SetDirtyAll();
			}
		}

		/// <summary>
		/// Unlike User, replacing an owner is only logged, and only when running in the editor.
		/// </summary>
		public Entity Owner
		{
			get { return m_state.m_owner.GetEntity(); }

			set
			{
				if (m_state.m_owner != null && value != null && m_state.m_owner != value && Application.isEditor)
				{
					Log("Overwriting owner of object (" + m_state.m_owner + " -> " + value.GetEntityID() + ")");
				}

				m_state.m_owner = value;
				SetDirtyAll();
			}
		}

		/// <summary>
		/// Any shift other than DAY, including ANY, reads the night-shift owner.
		/// </summary>
		public Entity GetWorkspaceOwner(Shift shift)
		{
			if (shift == Shift.DAY)
			{
				if (m_state.m_workspaceOwnerDay == null)
				{
					return null;
				}

				return m_state.m_workspaceOwnerDay.GetEntity();
			}
			else
			{
				if (m_state.m_workspaceOwnerNight == null)
				{
					return null;
				}

				return m_state.m_workspaceOwnerNight.GetEntity();
			}
		}

		/// <summary>
		/// When the value really changes, the animation cache is refreshed and the floor's record
		/// for this tile is marked dirty. The new value is stored after that, and SetDirtyAll runs
		/// even when the value is unchanged.
		/// </summary>
		public Direction Orientation
		{
			get { return m_state.m_orientation; }
			set
			{
				if (m_state.m_orientation != value)
				{
					var animatedObject = GetComponent<AnimatedObjectComponent>();
					if (animatedObject != null)
					{
						animatedObject.CacheAnimationProperties(value);
					}

					Hospital.Instance.m_floors[GetFloorIndex()].m_tileObjects[m_state.m_position.m_x, m_state.m_position.m_y].SetDirty(true);
				}

				m_state.m_orientation = value;
				SetDirtyAll();
			}
		}

		// Set all attached objects to dirty. 
		// This is because if we update the user, attached beds will need to adjust their position.
		private void SetDirtyAll()
		{
			if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING)
			{
				if (m_state.m_compositeParent != null)
				{
					m_state.m_compositeParent.GetEntity().DirtyAllParts(null);
				}
				else
				{
					SetDirty(true);
				}
			}
		}

		/// <summary>
		/// An entry with no tag array has no tags, so this returns false.
		/// </summary>
		public bool HasTag(string tag)
		{
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}

			return Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) > -1;
		}

		/// <summary>
		/// Returns false for an empty list, and also when the entry has no tag array.
		/// </summary>
		public bool HasAnyTag(string[] tags)
		{
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}

			foreach (var tag in tags)
			{
				if (Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) > -1)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An empty list gives true if the entry has a tag array and false if it has none.
		/// </summary>
		public bool HasAllTags(string[] tags)
		{
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}

			foreach (var tag in tags)
			{
				if (Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) == -1)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The placed tile is shifted by the entry's per-orientation float offset. For example, at
		/// (5, 7) facing NE with offsets 0.5 and -1, the result is (5.5, 6). Other orientations
		/// give the tile itself.
		/// </summary>
		public Vector2f GetDefaultUsePosition()
		{
			switch (m_state.m_orientation)
			{
				case Direction.NW:
				{
					float usePointX = m_state.m_gameDBObject.Entry.UseOffsetXNW;
					float usePointY = m_state.m_gameDBObject.Entry.UseOffsetYNW;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.NE:
				{
					float usePointX = m_state.m_gameDBObject.Entry.UseOffsetXNE;
					float usePointY = m_state.m_gameDBObject.Entry.UseOffsetYNE;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.SE:
				{
					float usePointX = m_state.m_gameDBObject.Entry.UseOffsetXSE;
					float usePointY = m_state.m_gameDBObject.Entry.UseOffsetYSE;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.SW:
				{
					float usePointX = m_state.m_gameDBObject.Entry.UseOffsetXSW;
					float usePointY = m_state.m_gameDBObject.Entry.UseOffsetYSW;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				default:
				{
					return new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y);
				}
			}
		}

		/// <summary>
		/// Uses the moving position and orientation that Update keeps for carried and sliding
		/// objects; GetLyingPosition uses the placed tile and orientation instead.
		/// </summary>
		public Vector2f GetMoveUsePosition()
		{
			return GetAttachedCharacterPosition(m_state.m_movePosition, m_state.m_moveOrientation);
		}

		public Vector2f GetLyingPosition()
		{
			return GetAttachedCharacterPosition(new Vector2f(m_state.m_position), m_state.m_orientation);
		}

		/// <summary>
		/// The entry stores a separate offset for each direction, so nothing is rotated here;
		/// directions outside the four give the position unchanged.
		/// </summary>
		public Vector2f GetAttachedCharacterPosition(Vector2f position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					{
						float usePointX = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXNW;
						float usePointY = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYNW;
						return new Vector2f(position.m_x + usePointX, position.m_y + usePointY);
					}
				case Direction.NE:
					{
						float usePointX = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXNE;
						float usePointY = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYNE;
						return new Vector2f(position.m_x + usePointX, position.m_y + usePointY);
					}
				case Direction.SE:
					{
						float usePointX = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXSE;
						float usePointY = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYSE;
						return new Vector2f(position.m_x + usePointX, position.m_y + usePointY);
					}
				case Direction.SW:
					{
						float usePointX = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXSW;
						float usePointY = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYSW;
						return new Vector2f(position.m_x + usePointX, position.m_y + usePointY);
					}
				default:
					{
						return new Vector2f(position.m_x, position.m_y);
					}
			}
		}

		/// <summary>
		/// Uses a single offset pair turned a quarter step per direction: NW (x, y), NE (-y, x), SE
		/// (-x, -y), SW (y, -x). For example, an offset of (1, 0) with the result NE yields tile +
		/// (0, 1).
		/// </summary>
		public Vector2f GetDefaultAttachedCharacterPosition()
		{
			switch (TransformAttachmentOrientation(m_state.m_orientation))
			{
				case Direction.NW:
				{
					float usePointX = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
					float usePointY = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.NE:
				{
					float usePointX = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
					float usePointY = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.SE:
				{
					float usePointX = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
					float usePointY = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				case Direction.SW:
				{
					float usePointX = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
					float usePointY = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
					return new Vector2f(m_state.m_position.m_x + usePointX, m_state.m_position.m_y + usePointY);
				}
				default:
				{
					return new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y);
				}
			}
		}

		/// <summary>
		/// This is the tile one step out on the side the object faces.
		/// </summary>
		public Vector2i GetDefaultUseTile()
		{
			return GetDefaultUsePositionForDirection(m_state.m_position, m_state.m_orientation);
		}

		/// <summary>
		/// These are the offset (1, -2) turned by quarter steps, matching
		/// TransformUsePositionForDirection. The static overload below applies the same table to
		/// any position.
		/// </summary>
		public Vector2i GetDefaultStretcherTile()
		{
			switch (m_state.m_orientation)
			{
				case Direction.NW:
					return m_state.m_position + new Vector2i(1, -2);
				case Direction.NE:
					return m_state.m_position + new Vector2i(2, 1);
				case Direction.SE:
					return m_state.m_position + new Vector2i(-1, 2);
				case Direction.SW:
					return m_state.m_position + new Vector2i(-2, -1);
				default:
					return m_state.m_position;
			}
		}

		public static Vector2i GetDefaultStretcherTile(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					return position + new Vector2i(1, -2);
				case Direction.NE:
					return position + new Vector2i(2, 1);
				case Direction.SE:
					return position + new Vector2i(-1, 2);
				case Direction.SW:
					return position + new Vector2i(-2, -1);
				default:
					return position;
			}
		}

		/// <summary>
		/// The stretcher faces one step round in the order NW, NE, SE, SW from the object's
		/// orientation.
		/// </summary>
		public Direction GetDefaultStretcherOrientation()
		{
			switch (m_state.m_orientation)
			{
				case Direction.NW:
					return Direction.NE;
				case Direction.NE:
					return Direction.SE;
				case Direction.SE:
					return Direction.SW;
				case Direction.SW:
					return Direction.NW;

				default:
					return Direction.None;
			}
		}

		/// <summary>
		/// The tile one step out on the back side. An unknown orientation returns the zero vector,
		/// not the object's tile.
		/// </summary>
		public Vector2i GetOppositeUseTile()
		{
			switch (m_state.m_orientation)
			{
				case Direction.NW:
					return GetDefaultUsePositionForDirection(m_state.m_position, Direction.SE);

				case Direction.NE:
					return GetDefaultUsePositionForDirection(m_state.m_position, Direction.SW);

				case Direction.SE:
					return GetDefaultUsePositionForDirection(m_state.m_position, Direction.NW);

				case Direction.SW:
					return GetDefaultUsePositionForDirection(m_state.m_position, Direction.NE);

				default:
					return Vector2i.ZERO_VECTOR;
			}
		}

		/// <summary>
		/// Steps along the same axes as GetDefaultUsePositionForDirection, scaled by offset. For
		/// example, facing SE at (3, 3) with offset 2 gives (5, 3). An unknown orientation gives
		/// the zero vector.
		/// </summary>
		public Vector2i GetForwardFacingTile(int offset)
		{
			switch (m_state.m_orientation)
			{
				case Direction.NW:
					return m_state.m_position + new Vector2i(-offset, 0);

				case Direction.NE:
					return m_state.m_position + new Vector2i(0, -offset);

				case Direction.SE:
					return m_state.m_position + new Vector2i(offset, 0);

				case Direction.SW:
					return m_state.m_position + new Vector2i(0, offset);

				default:
					return Vector2i.ZERO_VECTOR;
			}
		}

		/// <summary>
		/// The entry's direction name is parsed ignoring case and defaults to NW when absent, then
		/// rotated by the object's orientation. Enum.Parse throws on a name that is not a
		/// Direction.
		/// </summary>
		public Direction GetUseOrientation()
		{
			Direction useOrientation = Direction.NW;
			if (m_state.m_gameDBObject.Entry.UseDirection != null)
			{
				useOrientation = (Direction) Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.UseDirection, true);
			}
			return TransformOrientation(useOrientation);
		}

		/// <summary>
		/// Same parse as GetUseOrientation but without rotation, so the result stays in the entry's
		/// NW-facing frame.
		/// </summary>
		public Direction GetUseOrientationUntransformed()
		{
			Direction useOrientation = Direction.NW;
			if (m_state.m_gameDBObject.Entry.UseDirection != null)
			{
				useOrientation = (Direction)Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.UseDirection, true);
			}
			return useOrientation;
		}

		/// <summary>
		/// Parsed like the use direction; a missing value means NW.
		/// </summary>
		public Direction AttachedCharacterDirectionUntransformed()
		{
			Direction useOrientation = Direction.NW;
			if (m_state.m_gameDBObject.Entry.AttachedCharacterDirection != null)
			{
				useOrientation = (Direction)Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.AttachedCharacterDirection, true);
			}

			return useOrientation;
		}

		public Direction TransformOrientation(Direction useOrientation)
		{
			return TransformOrientation(m_state.m_orientation, useOrientation);
		}

		/// <summary>
		/// Turns useOrientation forward by as many steps as localOrientation is from NW, in the
		/// order NW, NE, SE, SW. For example, a local SW (three steps) with NE gives NW. Any value
		/// outside the four directions, on either side, gives None.
		/// </summary>
		public static Direction TransformOrientation(Direction localOrientation, Direction useOrientation)
		{
			switch (localOrientation)
			{
				case Direction.NW:
					return useOrientation;
				case Direction.NE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.NE;
						case Direction.NE:
							return Direction.SE;
						case Direction.SE:
							return Direction.SW;
						case Direction.SW:
							return Direction.NW;
					}

					break;

				case Direction.SE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SE;
						case Direction.NE:
							return Direction.SW;
						case Direction.SE:
							return Direction.NW;
						case Direction.SW:
							return Direction.NE;
					}

					break;

				case Direction.SW:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SW;
						case Direction.NE:
							return Direction.NW;
						case Direction.SE:
							return Direction.NE;
						case Direction.SW:
							return Direction.SE;
					}

					break;
			}

			return Direction.None;
		}

		/// <summary>
		/// Undoes TransformOrientation for the same local orientation. For example, local NE turns
		/// NW into NE, and this turns NE back into NW.
		/// </summary>
		public static Direction TransformOrientationInverse(Direction localOrientation, Direction useOrientation)
		{
			switch (localOrientation)
			{
				case Direction.NW:
					return useOrientation;
				case Direction.NE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SW;
						case Direction.NE:
							return Direction.NW;
						case Direction.SE:
							return Direction.NE;
						case Direction.SW:
							return Direction.SE;
					}

					break;

				case Direction.SE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SE;
						case Direction.NE:
							return Direction.SW;
						case Direction.SE:
							return Direction.NW;
						case Direction.SW:
							return Direction.NE;
					}

					break;

				case Direction.SW:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.NE;
						case Direction.NE:
							return Direction.SE;
						case Direction.SE:
							return Direction.SW;
						case Direction.SW:
							return Direction.NW;
					}

					break;
			}

			return Direction.None;
		}

		/// <summary>
		/// Uses the same rotation table as TransformOrientation, with the entry's
		/// AttachedToCharacterDirection as the local frame. Any combination that is not matched
		/// logs a warning and returns None.
		/// </summary>
		public Direction TransformAttachmentOrientation(Direction useOrientation)
		{
			switch (m_state.m_gameDBObject.Entry.AttachedToCharacterDirection)
			{
				case Direction.NW:
					return useOrientation;
				case Direction.NE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.NE;
						case Direction.NE:
							return Direction.SE;
						case Direction.SE:
							return Direction.SW;
						case Direction.SW:
							return Direction.NW;
					}

					break;

				case Direction.SE:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SE;
						case Direction.NE:
							return Direction.SW;
						case Direction.SE:
							return Direction.NW;
						case Direction.SW:
							return Direction.NE;
					}

					break;

				case Direction.SW:
					switch (useOrientation)
					{
						case Direction.NW:
							return Direction.SW;
						case Direction.NE:
							return Direction.NW;
						case Direction.SE:
							return Direction.NE;
						case Direction.SW:
							return Direction.SE;
					}

					break;
			}

			// We should have a direction before this point but just in case
			LogWarning("AttachedToCharacterDirection not set");
			return Direction.None;
		}

		/// <summary>
		/// Returns the direction opposite the rotated use direction; None passes through as None.
		/// </summary>
		public Direction GetOppositeUseOrientation()
		{
			switch (GetUseOrientation())
			{
				case Direction.NW:
					return Direction.SE;

				case Direction.NE:
					return Direction.SW;

				case Direction.SE:
					return Direction.NW;

				case Direction.SW:
					return Direction.NE;

				default:
					return Direction.None;
			}
		}

		public Direction GetAccessOrientation(Vector2i accessPosition)
		{
			return GetAccessOrientation(accessPosition, m_state.m_position);
		}

		/// <summary>
		/// The larger axis difference decides, and a tie goes to the y axis, so an access tile on
		/// the object's own tile gives NE. For example, access (4, 9) against an object at (5, 5)
		/// gives dx 1 and dy 4, so the result is SW. The directions match the steps in
		/// GetDefaultUsePositionForDirection.
		/// </summary>
		public static Direction GetAccessOrientation(Vector2i accessPosition, Vector2i position)
		{
			bool isVertical = Math.Abs(accessPosition.m_x - position.m_x) > Math.Abs(accessPosition.m_y - position.m_y);
            
			if (!isVertical && accessPosition.m_y <= position.m_y)
			{
				return Direction.NE;
			}
			else if (!isVertical && accessPosition.m_y > position.m_y)
			{
				return Direction.SW;
			}
			else if (accessPosition.m_x <= position.m_x && isVertical)
			{
				return Direction.NW;
			}
			else if (accessPosition.m_x > position.m_x && isVertical)
			{
				return Direction.SE;
			}
			return Direction.None;
		}

		/// <summary>
		/// One tile step per direction: NW is -x, NE is -y, SE is +x, SW is +y.
		/// </summary>
		public static Vector2i GetDefaultUsePositionForDirection(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					return position + new Vector2i(-1, 0);
				case Direction.NE:
					return position + new Vector2i(0, -1);
				case Direction.SE:
					return position + new Vector2i(1, 0);
				case Direction.SW:
					return position + new Vector2i(0, 1);
				default:
					return position;
			}
		}

		/// <summary>
		/// Rotates an offset authored for an NW-facing object by quarter steps. For example, (1,
		/// -2) facing NE becomes (2, 1).
		/// </summary>
		public static Vector2i TransformUsePositionForDirection(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					return position;
				case Direction.NE:
					return new Vector2i(-position.m_y, position.m_x);
				case Direction.SE:
					return new Vector2i(-position.m_x, -position.m_y);
				case Direction.SW:
					return new Vector2i(position.m_y, -position.m_x);
				default:
					return position;
			}
		}

		/// <summary>
		/// Float version of the same rotation.
		/// </summary>
		public static Vector2f TransformUsePositionForDirection(Vector2f position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					return position;
				case Direction.NE:
					return new Vector2f(-position.m_y, position.m_x);
				case Direction.SE:
					return new Vector2f(-position.m_x, -position.m_y);
				case Direction.SW:
					return new Vector2f(position.m_y, -position.m_x);
				default:
					return position;
			}
		}

		/// <summary>
		/// Applies the same rotation formula as TransformUsePositionForDirection; Update uses it
		/// for carried-object offsets.
		/// </summary>
		public static Vector2f TransformOffsetForDirection(Vector2f position, Direction orientation)
		{
			switch (orientation)
			{
				case Direction.NW:
					return position;
				case Direction.NE:
					return new Vector2f(-position.m_y, position.m_x);
				case Direction.SE:
					return new Vector2f(-position.m_x, -position.m_y);
				case Direction.SW:
					return new Vector2f(position.m_y, -position.m_x);
				default:
					return position;
			}
		}

		/// <summary>
		/// Listed access positions, rotated and unblocked, take priority. Only a null list falls
		/// back to the default use tile, so an empty but non-null list permits neither. Connected
		/// slot tiles match without any blocking check, and a NotInteractable entry accepts every
		/// position.
		/// </summary>
		public bool CanBeAccessedFrom(Vector2i position, Floor floor)
		{
			// Check the access positions first.
			if (m_state.m_gameDBObject.Entry.AccessPositions != null && m_state.m_gameDBObject.Entry.AccessPositions.Length > 0)
			{
				foreach (var access in m_state.m_gameDBObject.Entry.AccessPositions)
				{
					var accessPosition = m_state.m_position + TransformUsePositionForDirection(access, m_state.m_orientation);
					if (accessPosition == position && !floor.IsAnyBlockingObjectAt(accessPosition, null))
					{
						return true;
					}
				}
			}
			// If only the use position may be accessed, check that.
			else if (m_state.m_gameDBObject.Entry.AccessPositions == null && position == GetDefaultUseTile() && !floor.IsAnyBlockingObjectAt(GetDefaultUseTile(), null))
			{
				return true;
			}

			// Any connected slots are fine too.
			if (m_state.m_gameDBObject.Entry.ConnectedSlots != null && m_state.m_gameDBObject.Entry.ConnectedSlots.Length > 0)
			{
				foreach (var slot in m_state.m_gameDBObject.Entry.ConnectedSlots)
				{
					var slotAccessPosition = m_state.m_position + TransformUsePositionForDirection(new Vector2i(slot.PositionX, slot.PositionY), m_state.m_orientation);
					if (slotAccessPosition == position)
					{
						return true;
					}
				}
			}



			if (m_state.m_gameDBObject.Entry.NotInteractable)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Wear is capped at 100 and changes only for types that need maintenance.
		/// </summary>
		public void ReduceDurability(float ammount)
		{
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				m_state.m_wear += ammount;
				m_state.m_wear = Math.Min(m_state.m_wear, 100);
				SetDirty(true);
			}
		}

		public void Repair()
		{
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				m_state.m_wear = 0;
				SetDirty(true);
			}
		}

		/// <summary>
		/// Maintenance is due at half the durability; for example, with Durability 80 it is due
		/// once wear reaches 40.
		/// </summary>
		public bool NeedsMaintenance()
		{
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				return m_state.m_wear >= m_state.m_gameDBObject.Entry.Durability * 0.5f;
			}

			return false;
		}

		/// <summary>
		/// Because ReduceDurability caps wear at 100, a Durability above 100 is never reached
		/// through these methods.
		/// </summary>
		public bool IsBroken()
		{
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				return m_state.m_wear >= m_state.m_gameDBObject.Entry.Durability;
			}

			return false;
		}

		public bool IsValid()
		{
			return m_state.m_placementValidity == PlacementValidationResult.ALLOWED;
		}

		public bool HasLight()
		{
			return m_state.m_gameDBObject.Entry.LightRange > 0 && m_state.m_lightEnabled;
		}

		/// <summary>
		/// When the tile belongs to a room, that room's light level is recomputed; otherwise only
		/// the flag changes.
		/// </summary>
		public void SetLightEnabled(bool enabled)
		{
			var floor = Hospital.Instance.m_floors[GetFloorIndex()];
			m_state.m_lightEnabled = enabled;

			if (floor.m_roomTiles[m_state.m_position.m_x, m_state.m_position.m_y] != null)
			{
				floor.m_roomTiles[m_state.m_position.m_x, m_state.m_position.m_y].UpdateLightLevel(floor);
			}
		}

		public override string ToString()
		{
			return string.Empty + GetEntityID() + " " + m_state.m_gameDBObject.Entry.DatabaseID;
		}

		/// <summary>
		/// The check on the sound reference also means the sound component exists, because every
		/// constructor adds one whenever any of the three sound refs is set.
		/// </summary>
		public void PlayStartUseSound()
		{
			if (m_state.m_gameDBObject.Entry.SoundEventUseStartRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseStartRef.Entry, SoundEventCategory.SFX, 1f, 0, true, false);
			}
		}

		public void PlayEndUseSound()
		{
			if (m_state.m_gameDBObject.Entry.SoundEventUseEndRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseEndRef.Entry, SoundEventCategory.SFX, 1f, 0, true, false);
			}
		}

		/// <summary>
		/// The flag is saved with the state, and the load constructor uses it to restart the loop.
		/// </summary>
		public void PlayLoopingSound()
		{
			if (m_state.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseLoopRef.Entry, SoundEventCategory.SFX, 1f, 0, false, true);
				m_state.m_loopingSoundEvent = true;
			}
		}

		/// <summary>
		/// The pitch is drawn from UnityEngine.Random.Range(minPitch, maxPitch), which includes
		/// both ends for floats.
		/// </summary>
		public void PlayLoopingSound(float minPitch, float maxPitch)
		{
			if (m_state.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseLoopRef.Entry, SoundEventCategory.SFX, UnityEngine.Random.Range(minPitch, maxPitch), 0, false, true);
				m_state.m_loopingSoundEvent = true;
			}
		}

		/// <summary>
		/// The looping flag is cleared only when a sound source exists.
		/// </summary>
		public void StopSounds()
		{
			if (GetComponent<SoundSourceComponent>() != null)
			{
				GetComponent<SoundSourceComponent>().Stop();
				m_state.m_loopingSoundEvent = false;
			}
		}

		public bool IsAttachedToCharacter()
		{
			return m_state.m_attachedToCharacter;
		}

		/// <summary>
		/// The floor is recorded only on the change from detached to attached, so repeated attach
		/// calls keep the first value.
		/// </summary>
		public void SetAttachedToCharacter(bool attached)
		{
			if (!m_state.m_attachedToCharacter && attached)
			{
				// We just attached the object store its original floor.
				m_state.m_originalFloorIndex = m_state.m_floorIndex;
			}

			m_state.m_attachedToCharacter = attached;
			SetDirty(true);
		}

		public int GetFloorIndex()
		{
			return m_state.m_floorIndex;
		}

		/// <summary>
		/// Returns the raw, unrotated offset; Update rotates it by the carrier's facing.
		/// </summary>
		public Vector2f GetCharacterAttachmentOffset()
		{
			return new Vector2f(m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX, m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY);
		}

		/// <summary>
		/// There is no bounds check, so an index outside AccessPositions, or a null list, throws.
		/// </summary>
		public Vector2i GetAccessTile(int index)
		{
			Vector2i accessPosition = m_state.m_gameDBObject.Entry.AccessPositions[index];
			Vector2i offsetPos = m_state.m_position + TransformUsePositionForDirection(accessPosition, m_state.m_orientation);
			return offsetPos;
		}

		public Vector2f GetAccessPosition(int index, float distance, float sideOffset = 0f)
		{
			Vector2i accessPosition = m_state.m_gameDBObject.Entry.AccessPositions[index];
			// The x offset is scaled by distance and sideOffset is added to y before rotation. For
			// example, access (1, 0) with distance 1.5 and sideOffset 0.2, facing NE, gives tile +
			// (-0.2, 1.5).
			Vector2f offsetPos = new Vector2f(m_state.m_position).add(TransformUsePositionForDirection(new Vector2f(accessPosition.m_x * distance, (accessPosition.m_y + sideOffset)), m_state.m_orientation));
			return offsetPos;
		}

		/// <summary>
		/// Checks this object first, then the composite parent's parts in order, and returns the
		/// first match.
		/// </summary>
		public TileObject GetPartWithTag(string tag)
		{
			if (m_state.m_gameDBObject.Entry.HasTag(tag))
			{
				return this;
			}

			if (m_state.m_compositeParent != null)
			{
				foreach (var part in m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
				{
					if (part.GetEntity().m_state.m_gameDBObject.Entry.HasTag(tag))
					{
						return part.GetEntity();
					}
				}
			}

			return null;
		}

		public TileObject GetConnectedSlotObject(int index)
		{
			if (m_state.m_gameDBObject.Entry.ConnectedSlots == null || m_state.m_gameDBObject.Entry.ConnectedSlots.Length <= index)
			{
				return null;
			}

			var floor = Hospital.Instance.m_floors[GetFloorIndex()];
			var slot = m_state.m_gameDBObject.Entry.ConnectedSlots[index];

			// The slot offset is rotated by orientation, and only the center object on that tile
			// counts.
			var usePos = m_state.m_position + TransformUsePositionForDirection(new Vector2i(slot.PositionX, slot.PositionY), Orientation);
			if (floor.m_tileObjects[usePos.m_x, usePos.m_y].m_centerObject != null)
			{
				return floor.m_tileObjects[usePos.m_x, usePos.m_y].m_centerObject;
			}

			return null;
		}

		public float GetDirectionalZOffset()
		{
			// The offset is chosen by the direction as rotated for the camera, not by the raw
			// orientation.
			switch (IsometricCameraUtils.GetRotatedDirection(Orientation))
			{
				case Direction.NE: return m_state.m_gameDBObject.Entry.OffsetZNE;
				case Direction.SW: return m_state.m_gameDBObject.Entry.OffsetZSW;
				case Direction.SE: return m_state.m_gameDBObject.Entry.OffsetZSE;
				case Direction.NW: return m_state.m_gameDBObject.Entry.OffsetZNW;
			}

			return 0;
		}

		/// <summary>
		/// Creates the list lazily and reuses an existing list, so references held by others see it
		/// emptied.
		/// </summary>
		public void ClearMissingRequirements()
		{
			if (m_state.m_missingRequirements == null)
			{
				m_state.m_missingRequirements = new List<string>();
			}
			else
			{
				m_state.m_missingRequirements.Clear();
			}
		}

		/// <summary>
		/// Returns the live list, so callers can add to it directly.
		/// </summary>
		public List<string> GetMissingRequirements()
		{
			if (m_state.m_missingRequirements == null)
			{
				m_state.m_missingRequirements = new List<string>();
			}

			return m_state.m_missingRequirements;
		}

		/// <summary>
		/// A current user or owner always counts. Workspace owners count only when closedDepartment
		/// is false, and Shift.ANY accepts either shift slot.
		/// </summary>
		public bool HasAnyUserOwner(Shift shift = Shift.ANY, bool closedDepartment = false)
		{
			if (User != null || Owner != null)
			{
				return true;
			}

			if (!closedDepartment)
			{
				if (shift == Shift.ANY && (m_state.m_workspaceOwnerDay != null || m_state.m_workspaceOwnerNight != null))
				{
					return true;
				}

				if (shift == Shift.DAY && m_state.m_workspaceOwnerDay != null)
				{
					return true;
				}

				if (shift == Shift.NIGHT && m_state.m_workspaceOwnerNight != null)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Creates the light on the first call and updates it in place afterwards. The colour array
		/// is stored by reference, so later changes to the caller's array reach the light.
		/// </summary>
		public void UpdateLight(Vector2i postition, Direction orientation, int[] color, int range, bool directional)
		{
			if (m_light == null)
			{
				m_light = new Light2D(postition, orientation, color, range, directional);
			}
			else
			{
				m_light.m_position = postition;
				m_light.m_orientation = orientation;
				m_light.m_color = color;
				m_light.m_range = range;
				m_light.m_directional = directional;
			}
		}
	}
}
