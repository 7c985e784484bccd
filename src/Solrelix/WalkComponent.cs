/*
 * Moves a character over a hospital floor and between floors. A destination set through
 * SetDestination or GoSit is split by CheckElevator into elevator midpoints, and a PathfinderJob
 * is started for the current leg. Update's state machine then runs through DestinationSet, the
 * LookingForPath fallbacks, Walking, SittingDown, StandingUp, ChangingFloor and LeavingElevator.
 * MultiUpdate runs Update once per batch and then steps the position along route nodes, opening
 * doors, leaving dirt or blood, slowing behind other walkers and swapping biohazard clothing.
 * Saved state lives in WalkComponentPersistentData, while the route and pathfinder job are held
 * only in memory.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class WalkComponent : GLib.Component
	{
		/// <summary>
		/// Depth given to every world position this component writes.
		/// </summary>
		public const float ZOFFSET = -0.15f;

		private const float MOVEMENT_TILE_CENTER_OFFSET = 0.075f;

		private const float PUSHBACK_DISTANCE = 3f;

		private const float FADE_TIME = 0.5f;

        /// <summary>
        /// Walking speed in position units per unit of deltaTime, scaled by m_speedMultiplier.
        /// RUN_SPEED ignores the multiplier. SLOW_SPEED multiplies walking velocity and replaces
        /// animation speed while m_slowTime is positive.
        /// </summary>
        private const float WALK_SPEED = 1.75f;

        private const float RUN_SPEED = 2.85f;

        private const float SLOW_SPEED = 0.6f;

		/// <summary>
		/// Distance below which a target counts as reached. It applies to route nodes in
		/// UpdateMovement, to the final sit position in UpdateWalking and to the saved destination
		/// on load.
		/// </summary>
		private const float DESTINATION_THRESHOLD = 0.1f;

		/// <summary>
		/// The running or finished path search. It is not persisted, so a load restarts any search.
		/// </summary>
		private PathfinderJob m_pathfinderJob;

		/// <summary>
		/// The route being followed. UpdateMovement sets it to null when the last node is reached
		/// or a block forces a replan, and UpdateWalking and UpdateStandingUp read null as done.
		/// </summary>
		public PathfinderRoute m_route;

		/// <summary>
		/// Counts replans caused by blocked route nodes since the last SetDestination or GoSit.
		/// After two, blocked nodes no longer stop the walk.
		/// </summary>
		public int m_blockedCount;

		/// <summary>
		/// Walking calls left before the next UpdatePushback check.
		/// </summary>
		private int m_pushbackCounter;

		/// <summary>
		/// Passed as the search limit to each PathfinderJob.
		/// </summary>
		private const int m_pathfindingLimit = 9216;

		private Floor m_floor;

		public WalkComponentPersistentData m_state;

		/// <summary>
		/// Limits the out-of-grid error to one report per component.
		/// </summary>
		private bool m_debugOutOfGridReported;

		/// <summary>
		/// Creates a fresh, idle walker standing on the given tile.
		/// </summary>
		public WalkComponent(Entity parent, Floor floor, Vector2i position) : base(parent)
		{
			m_state = new WalkComponentPersistentData();
			AddToHospital(position, floor);
			SwitchState(WalkState.Idle);
		}

		/// <summary>
		/// Rebuilds a walker from saved data and repairs states that cannot resume as saved.
		/// </summary>
		public WalkComponent(Entity parent, Floor floor, WalkComponentPersistentData state) : base(parent)
		{
			m_floor = floor;
			m_state = state;
			
			// A saved m_walkMidpoint is carried over into m_walkMidpoint1, which takes its floor
			// from m_destinationFloor.
			if (m_state.m_walkMidpoint != null) {
				m_state.m_walkMidpoint1 = new WalkMidpoint() {
					m_destination = m_state.m_walkMidpoint.m_destination,
					m_destinationFloor = m_state.m_destinationFloor,
				};
			}
			
			// A single remaining midpoint whose floor is the current floor has already been
			// reached, so it is dropped.
			if (m_state.m_walkMidpoint1 != null && m_state.m_walkMidpoint2 == null && m_floor.m_floorIndex == m_state.m_walkMidpoint1.m_destinationFloor) {
				m_state.m_walkMidpoint1 = null;
				parent.LogWarning("Wrong floor?");
			}

			if (!m_state.m_lying && m_state.m_walkMidpoint1 == null && m_floor.m_floorIndex != m_state.m_destinationFloor) {
				parent.LogWarning("No walk midpoint? " + m_state.m_currentPosition);
			}
			
			// The distance from the saved position to the saved destination decides below whether
			// the character snaps, stays or replans.
			Vector2f previousDestination = m_state.m_currentPosition.subtract(m_state.m_destination);
			float distanceToDestination = previousDestination.length();

			// The job is not saved, so a character loaded mid-search restarts from DestinationSet.
			if (m_state.m_walkState == WalkState.LookingForPath || m_state.m_walkState == WalkState.LookingForPathFallback || m_state.m_walkState == WalkState.LookingForPathFallback2) {
				parent.LogWarning("Character saved with a running pathfinding job for " + m_state.m_timeInState);
				SwitchState(WalkState.DestinationSet);
			}

			// Characters in an elevator keep their state. A lying character stays in place with
			// its destination pinned. Within DESTINATION_THRESHOLD, for example 0.05 away, the
			// position snaps to the destination. Anything farther replans.
			if (m_state.m_walkState != WalkState.ChangingFloor) {
				if (m_state.m_lying) {
					m_state.m_destination = m_state.m_currentPosition;
				}
				else if (distanceToDestination < DESTINATION_THRESHOLD) {
					m_state.m_currentPosition = m_state.m_destination;
				}
				else {
					SwitchState(WalkState.DestinationSet);
				}
			}
			
			//Loaded character needed to update backgrond biohazard clothes;
			Vector2i currentTile = GetCurrentTile();
			// Seeds m_accessRightsBelow from the logistics layer, so the first biohazard check
			// compares against the tile underneath and not the PEDESTRIAN default.
			m_state.m_accessRightsBelow = m_floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[currentTile.m_x, currentTile.m_y];
		}
		
		/// <summary>
		/// Repairs animation and position after load. An idle sitter with no current animation
		/// resumes the seat's first use animation. A character carried by a busy stretcher is
		/// pinned in place and set Idle. A lying character left with a standing animation gets the
		/// bed idle.
		/// </summary>
		public void PostLoad() {
			if (!m_state.m_lying && m_state.m_walkState == WalkState.Idle && m_state.m_objectSittingOn != null && string.IsNullOrEmpty(m_entity.GetComponent<AnimModelComponent>().m_state.m_currentAnimationID)) {
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0], true);
			}
			
			bool isInStretcher = m_entity.GetComponent<StretcherComponent>() != null && !m_entity.GetComponent<StretcherComponent>().IsIdle();

			if (isInStretcher)
			{
				m_state.m_destination = m_state.m_currentPosition;
				SwitchState(WalkState.Idle);
			}
			if (m_state.m_lying && m_state.m_objectSittingOn != null && !string.IsNullOrEmpty(m_entity.GetComponent<AnimModelComponent>().m_state.m_currentAnimationID) && m_entity.GetComponent<AnimModelComponent>().m_state.m_currentAnimationID.Contains("stand")) {
				m_entity.LogWarning("Lying character with standing animation");
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix());
			}
		}

		/// <summary>
		/// Places the character on a tile. Next position, destination and current position all
		/// become that tile, so there is nothing to walk.
		/// </summary>
		public void AddToHospital(Vector2i position, Floor floor)
		{
			m_floor = floor;
			m_state.m_nextPosition = new Vector2f(position.m_x, position.m_y);
			m_state.m_destination = new Vector2f(position.m_x, position.m_y);
			m_state.m_currentPosition = new Vector2f(m_state.m_nextPosition.m_x, m_state.m_nextPosition.m_y);
			m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
		}

		/// <summary>
		/// Every state change restarts m_timeInState, which the sit, stand and elevator waits
		/// measure against.
		/// </summary>
		public void SwitchState(WalkState state)
		{
			if(SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
				m_entity.Log("WalkComponent switched to " + state);
			}
			m_state.m_walkState = state;
			m_state.m_timeInState = 0f;
		}
		
		/// <summary>
		/// States not listed here, such as Idle and NoPath, return false.
		/// </summary>
		public bool IsBusy() {
			
			return m_state.m_walkState == WalkState.LookingForPath || 
			       m_state.m_walkState == WalkState.LookingForPathFallback || 
			       m_state.m_walkState == WalkState.LookingForPathFallback2 || 
			       m_state.m_walkState == WalkState.Walking ||
			       m_state.m_walkState == WalkState.DestinationSet ||
			       m_state.m_walkState == WalkState.StandingUp ||
			       m_state.m_walkState == WalkState.SittingDown ||
			       m_state.m_walkState == WalkState.ChangingFloor ||
			       m_state.m_walkState == WalkState.LeavingElevator;
		}
		
		public bool IsWalking() {
			return m_state.m_walkState == WalkState.Walking;
		}

		public override object GetPersistentData() {
			return m_state;
		}

		/// <summary>
		/// Starts a walk to a tile on a floor; the tile (0, 0) is only logged and is still used.
		/// When called while waiting in an elevator, the character first arrives on floorIndex: it
		/// fades in with any attached character and switches floors. MoveAttachedMovingObjects
		/// reads m_walkMidpoint1, so it must run before that midpoint is cleared.
		/// </summary>
		public void SetDestination(Vector2i destinationTile, int floorIndex, MovementType movementType = MovementType.WALKING)
		{
			if (destinationTile.m_x == 0 && destinationTile.m_y == 0) {
				m_entity.LogError("WHY ZERO???");
			}
			
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				m_entity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				Entity attachedEntity = FindAttachedCharacter();
				if (attachedEntity != null) {
					attachedEntity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				}
				
				if (m_floor.m_floorIndex != floorIndex) {
					MoveAttachedMovingObjects();
				}
				
				Floor = Hospital.Instance.m_floors[floorIndex];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			
			// A walker keeps m_nextPosition pointing at its current segment target. Any other
			// state restarts from the current position.
			if (m_state.m_walkState == WalkState.Walking) {
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}

			m_state.m_destination = new Vector2f(destinationTile.m_x, destinationTile.m_y);
			m_state.m_destinationFloor = floorIndex;
			// Any earlier sit target is released and cleared, because a plain destination replaces
			// it.
			if (m_state.m_objectToSitOn != null) {
				m_state.m_objectToSitOn.GetEntity().User = null;
			}
			m_state.m_objectToSitOn = null;
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			
			// CheckElevator plans from the destination and floor stored just above, so it must run
			// after them, and it can set m_walkMidpoint1 again.
			CheckElevator();

			// On the same tile with no elevator leg, the character snaps to the exact destination
			// and stays Idle without pathfinding. For example, current (5.2, 3.9) and destination
			// (5, 4) both round to tile (5, 4).
			if (this.IsTheSameTile(m_state.m_currentPosition, m_state.m_destination) && m_state.m_walkMidpoint1 == null)
			{
				ForceWorldPosition(m_state.m_destination.m_x, m_state.m_destination.m_y);
				SwitchState(WalkState.Idle);
				return;
			}
			// The search starts in this same call, not on the next Update.
			SwitchState(WalkState.DestinationSet);
			UpdateDestinationSet();
		}
		
		/// <summary>
		/// Same flow as the tile overload but with an exact position. A destination with length
		/// under 0.001 is only logged. Attached characters are not faded in when leaving an
		/// elevator.
		/// </summary>
		public void SetDestination(Vector2f destination, int floorIndex, MovementType movementType = MovementType.WALKING)
		{
			if (destination.length() < 0.001f) {
				m_entity.LogError("WHY ZERO???");
			}
			
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				m_entity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				
				if (m_floor.m_floorIndex != floorIndex) {
					MoveAttachedMovingObjects();
				}
				
				Floor = Hospital.Instance.m_floors[floorIndex];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			
			if (m_state.m_walkState == WalkState.Walking) {
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}

			m_state.m_destination = destination;
			m_state.m_destinationFloor = floorIndex;
			if (m_state.m_objectToSitOn != null) {
				m_state.m_objectToSitOn.GetEntity().User = null;
				m_state.m_objectToSitOn = null;
			}
			m_state.m_objectToSitOn = null;
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			
			CheckElevator();

			if (this.IsTheSameTile(m_state.m_currentPosition, m_state.m_destination) && m_state.m_walkMidpoint1 == null)
			{
				ForceWorldPosition(m_state.m_destination.m_x, m_state.m_destination.m_y);
				SwitchState(WalkState.Idle);
				return;
			}
			SwitchState(WalkState.DestinationSet);
			UpdateDestinationSet();
		}

		/// <summary>
		/// Walks to an object's default use position and claims it at once by setting its User.
		/// Unlike SetDestination, it has no same-tile shortcut: the search always runs, and a
		/// one-node route leads to SitDown from UpdateLookingForPath.
		/// </summary>
		public void GoSit(TileObject objectToSitOn, MovementType movementType = MovementType.WALKING)
		{
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				m_entity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				
				if (m_floor.m_floorIndex != objectToSitOn.GetFloorIndex()) {
					MoveAttachedMovingObjects();
				}
				
				Floor = Hospital.Instance.m_floors[objectToSitOn.GetFloorIndex()];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			
			if (m_state.m_walkState == WalkState.Walking) {
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}

			objectToSitOn.User = m_entity;
			m_state.m_objectToSitOn = objectToSitOn;
			m_state.m_destination = objectToSitOn.GetDefaultUsePosition();
			m_state.m_destinationFloor = objectToSitOn.GetFloorIndex();
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			
			CheckElevator();
			
			SwitchState(WalkState.DestinationSet);
			UpdateDestinationSet();
		}
		
		/// <summary>
		/// Rounds to the nearest tile by adding 0.5 and truncating, so (3.4, 7.6) gives (3, 8). No
		/// bounds are applied.
		/// </summary>
		public Vector2i GetCurrentTile() {
			return new Vector2i((int) (m_state.m_currentPosition.m_x + 0.5f), (int) (m_state.m_currentPosition.m_y + 0.5f));
		}
		
		/// <summary>
		/// Uses the same rounding, then clamps into the floor. On a 40 by 40 floor, (41.7, -0.3)
		/// rounds to (42, 0) and clamps to (39, 0).
		/// </summary>
		public Vector2i GetCurrentTileSafe() {
			Vector2i pos = new Vector2i((int) (m_state.m_currentPosition.m_x + 0.5f), (int) (m_state.m_currentPosition.m_y + 0.5f));
			return new Vector2i(
				Math.Max(0, Math.Min(pos.m_x, m_floor.m_size.m_x - 1)),
				Math.Max(0, Math.Min(pos.m_y, m_floor.m_size.m_y - 1)));
		}
		
		public Vector2i GetDestinationTile() {
			return new Vector2i((int) (m_state.m_destination.m_x + 0.5f), (int) (m_state.m_destination.m_y + 0.5f));
		}
		
		/// <summary>
		/// Compares the rounded tiles of two positions.
		/// </summary>
		private bool IsTheSameTile(Vector2f start, Vector2f end) {
			return new Vector2i((int) (start.m_x + 0.5f), (int) (start.m_y + 0.5f)) ==
			       new Vector2i((int) (end.m_x + 0.5f), (int) (end.m_y + 0.5f));
		}

		/// <summary>
		/// Moves the character instantly and keeps the world position in step. Route, destination
		/// and state are left as they are.
		/// </summary>
		public void ForceWorldPosition(float x, float y)
		{
			m_state.m_currentPosition = new Vector2f(x, y);
			m_state.m_worldPosition = new Vector3(x, y, ZOFFSET);
		}

		/// <summary>
		/// Ends movement where the character stands. The destination becomes the current position
		/// and floor, and the state becomes Idle.
		/// </summary>
		public void Stop()
		{
			if (m_pathfinderJob != null)
			{
				m_pathfinderJob.Abort();
			}
			m_state.m_destination = m_state.m_currentPosition;
			m_state.m_destinationFloor = m_floor.m_floorIndex;
			SwitchState(WalkState.Idle);
		}
		
		/// <summary>
		/// Advances updateCount steps of deltaTime at once. Timers and Update get the total time in
		/// one call. Route movement runs updateCount times with the per-step deltaTime, so the step
		/// cap in UpdateMovement still applies. A NEXT_SEGMENT result triggers a second movement
		/// call in the same step, so reaching a node costs no motion.
		/// </summary>
		public override void MultiUpdate(int updateCount, float deltaTime) {
			m_state.m_timeInState += deltaTime * updateCount;
			m_state.m_slowTime -= deltaTime * updateCount;
			
			Update(deltaTime * updateCount);
			
			if (m_state.m_walkState == WalkState.Walking) {
				for (int i = 0; i < updateCount; i++) {
					if (m_route != null) {
						if (UpdateMovement(m_floor, deltaTime) == MovementResult.NEXT_SEGMENT) {
							UpdateMovement(m_floor, deltaTime);
						}
					}
				}

				if (DebugControllerEngine.DEVELOPER_BUILD && !m_debugOutOfGridReported && !GridMap.GetInstance().IsInGrid(GetCurrentTile(), GetFloorIndex())) {
					m_entity.LogError("Character outside of grid! " + GetCurrentTile() + " floor " + GetFloorIndex());
					m_debugOutOfGridReported = true;
				}

				if (m_route != null) {
					UpdateMovementSingle(m_floor);
				}

				// Pushback runs once every 6 to 10 walking calls. Random.Range(5, 10) returns 5 to
				// 9, and the counter must be decremented down to 0 before the next check.
				if (m_pushbackCounter <= 0) {
					UpdatePushback(m_floor);
					m_pushbackCounter = UnityEngine.Random.Range(5, 10);
				} else {
					m_pushbackCounter--;
				}

				UpdateBiohazardClothingChanges(deltaTime);
			}
			else if (m_state.m_objectSittingOn != null && m_state.m_objectSittingOn.GetEntity() == null) {
				// When not walking, a seat whose entity has been deleted is dropped, so later
				// calls do not reach a missing object.
				UnityEngine.Debug.LogError("Cleared broken object a character was sitting on at " + m_state.m_currentPosition.ToVector2i(false) + " floor " + GetFloorIndex());
				m_state.m_objectSittingOn = null;
			}
		}
		
		public bool IsOnBiohazard() {
			Vector2i tile = GetCurrentTile();
			return m_floor.GetBiohazardAccessRights(tile) == AccessRights.BIOHAZARD;
		}
		
		/// <summary>
		/// Only employees change clothes. The effective rights of the tile decide the outfit: rooms
		/// flagged NoBiohazardClothes count as PATIENT_PROCEDURE, and otherwise a world event can
		/// force BIOHAZARD.
		/// </summary>
		private void UpdateBiohazardClothingChanges(float deltaTime) {
			if (m_entity.GetComponent<EmployeeComponent>() == null) {
				return;
			}
			
			Vector2i currentTile = GetCurrentTile();
			AccessRights accessRights = m_floor.GetBiohazardAccessRights(currentTile);
			Room roomBelow = m_floor.GetRoomTileSafe(currentTile.m_x, currentTile.m_y);
			if (roomBelow != null && roomBelow.m_roomPersistentData.m_roomType.Entry.NoBiohazardClothes) {
				accessRights = AccessRights.PATIENT_PROCEDURE;
			}
			else if (WorldEventManager.Instance.HasEventForcingBiohazardClothes()) {
				accessRights = AccessRights.BIOHAZARD;
			}
			
			// A change only matters when it crosses into or out of BIOHAZARD; moves between other
			// rights leave outfit and timer alone. Entering sets a 0.25 delay and leaving sets
			// 0.75. Doctors, nurses, lab specialists and janitors queue walk_mask and then the
			// walk loop.
			if (m_state.m_accessRightsBelow != accessRights) {
				if (m_state.m_accessRightsBelow == AccessRights.BIOHAZARD || accessRights == AccessRights.BIOHAZARD) {
					if (accessRights == AccessRights.BIOHAZARD) {
						m_state.m_biohazardClothingStyle = true;
						m_state.m_clothingStyleChangeTimer = 0.25f;
					}
					else {
						m_state.m_biohazardClothingStyle = false;
						m_state.m_clothingStyleChangeTimer = 0.75f;
					}
					
					if (m_entity.GetComponent<BehaviorDoctor>() != null || m_entity.GetComponent<BehaviorNurse>() != null || m_entity.GetComponent<BehaviorLabSpecialist>() != null || m_entity.GetComponent<BehaviorJanitor>() != null) {
						m_entity.GetComponent<AnimModelComponent>().QueueAnimation("walk_mask", false, true);
						m_entity.GetComponent<AnimModelComponent>().QueueAnimation(GetWalkAnimID(), true, false);
					}
				}
			}
			
			// The outfit swaps on the one tick where the timer drops below zero. For example, 0.25
			// with ticks of 0.1 gives 0.15, then 0.05, then -0.05, which swaps. Later ticks keep
			// it negative and do nothing.
			float prevTimer = m_state.m_clothingStyleChangeTimer;
			m_state.m_clothingStyleChangeTimer -= deltaTime;
			if (m_state.m_clothingStyleChangeTimer < 0f && prevTimer >= 0f) {
				if (!m_state.m_biohazardClothingStyle) {
					m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				}
				else {
					// The hat colour comes from the dress code of the employee's department.
					GameDBColor hatColor = m_entity.GetComponent<EmployeeComponent>().GetDressCodeColor(m_entity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
					if (m_entity.GetComponent<BehaviorDoctor>() != null) {
						m_entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_QUARANTINE_DOC", "CLTHSTL_MALE_QUARANTINE_DOC"}, hatColor, DressLevel.FULL);
					}
					else if (m_entity.GetComponent<BehaviorNurse>() != null || m_entity.GetComponent<BehaviorLabSpecialist>() != null) {
						m_entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_QUARANTINE_NURSE_LAB", "CLTHSTL_MALE_QUARANTINE_NURSE_LAB"}, hatColor, DressLevel.FULL);
					}
					else if (m_entity.GetComponent<BehaviorJanitor>() != null) {
						m_entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLOTHES_FEMALE_QUARANTINE_JANITOR", "CLTHSTL_MALE_QUARANTINE_JANITOR"}, hatColor, DressLevel.FULL);
					}
				}
			}
			
			// m_accessRightsBelow is recomputed with the same overrides and serves as the
			// reference for the next comparison.
			m_state.m_accessRightsBelow = m_floor.GetBiohazardAccessRights(currentTile);
			if (roomBelow != null && roomBelow.m_roomPersistentData.m_roomType.Entry.NoBiohazardClothes) {
				m_state.m_accessRightsBelow = AccessRights.PATIENT_PROCEDURE;
			}
			else if (WorldEventManager.Instance.HasEventForcingBiohazardClothes()) {
				m_state.m_accessRightsBelow = AccessRights.BIOHAZARD;
			}
		}

		/// <summary>
		/// Runs once per MultiUpdate with the total elapsed time. It marks the entity dirty, keeps
		/// the grid position on a clamped tile and dispatches on the walk state. Afterwards it
		/// updates the sound position and room lighting.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_entity.SetDirty(true);
			
			if (m_entity.GetComponent<GridComponent>() != null) {
				m_entity.GetComponent<GridComponent>().SetGridPosition(GetCurrentTileSafe());
			}
			
			switch (m_state.m_walkState)
			{
				case WalkState.Idle:
					break;
				case WalkState.DestinationSet:
					UpdateDestinationSet();
					break;
				case WalkState.LookingForPath:
				case WalkState.LookingForPathFallback:
				case WalkState.LookingForPathFallback2:
					UpdateLookingForPath();
					break;
				case WalkState.SittingDown:
					UpdateSittingDown();
					break;
				case WalkState.StandingUp:
					UpdateStandingUp();
					break;
				case WalkState.Walking:
					UpdateWalking();
					break;
				case WalkState.ChangingFloor:
				{
					// The elevator wait lasts more than 10 units of state time, and then continues
					// only when the game clock's minutes are a multiple of 5. MoveFloor(false)
					// changes floor without fading in. The character turns around and leaves after
					// a random delay of 0 to 1, scaled by the time multiplier.
					if (m_state.m_timeInState > 10f && DayTime.Instance.GetMinutes() % 5 == 0) {
						MoveFloor(false);
						m_state.m_timeLeavingElevator = UnityEngine.Random.Range(0f, 1f * GameTimeController.Instance.TimeMultiplier);
						m_entity.GetComponent<AnimModelComponent>().m_state.m_direction = m_entity.GetComponent<AnimModelComponent>().m_state.m_direction.GetOppositeDirection();
						SwitchState(WalkState.LeavingElevator);
					}
					break;
				}
				// After the delay, the character and any attached character fade in, and attached
				// moving objects restart their looping sound. DestinationSet then plans the next
				// leg on the new floor.
				case WalkState.LeavingElevator when m_state.m_timeInState > m_state.m_timeLeavingElevator:
					m_entity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
					Entity attachedEntity = FindAttachedCharacter();
					if (attachedEntity != null) {
						attachedEntity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
					}

					List<TileObject> gurneyParts = new List<TileObject>(); //modifying enumeration bugfix
					foreach (TileObject movingObject in this.m_floor.m_movingObjects) {
						if (movingObject.IsAttachedToCharacter() && movingObject.User == this.m_entity) {
							gurneyParts.Add(movingObject);
						}
					}

					foreach (TileObject gurneyPart in gurneyParts) {
						gurneyPart.PlayLoopingSound(0.75f, 1.25f);
					}
                    SwitchState(WalkState.DestinationSet);
					break;
			}

			if (m_entity.GetComponent<SoundSourceComponent>() != null) {
                m_entity.GetComponent<SoundSourceComponent>().SetPosition(m_state.m_currentPosition, MapScriptInterface.Instance.IsOutdoors(GetCurrentTile(), GetFloorIndex()), GetFloorIndex());
            }

            Vector2i currentTile = GetCurrentTile();
            Room room = m_floor.GetRoomTileSafe(currentTile.m_x, currentTile.m_y);
			// The room light is switched on unless the character is a hospitalized sleeper or in
			// the nurse check-up override.
			if (room != null) {
				if (m_entity.GetComponent<HospitalizationComponent>() == null || 
				    (!m_entity.GetComponent<HospitalizationComponent>().IsHospitalizedSleeping() && 
				     m_entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.OverridenByNurseCheckUp)) 
				{
					room.ActivateCharacterLight();
				}
			}
        }
		
		/// <summary>
		/// Keeps characters in place on moving objects after updates, in the states where they are
		/// attached to an object and not walking.
		/// </summary>
		public void PostUpdate() {
			if (m_state.m_walkState == WalkState.SittingDown || m_state.m_walkState == WalkState.Idle || m_state.m_walkState == WalkState.NoPath) {
				FixPositionToMovingObject();
			}
		}
		
		/// <summary>
		/// Starts a normal search that honours objects, look-ahead and the behaviour's access
		/// rights.
		/// </summary>
		private void UpdateDestinationSet()
		{
			SetupJob(false, false, false);
			SwitchState(WalkState.LookingForPath);
		}

		/// <summary>
		/// Builds and starts the path search. Diagonals follow the 8-direction setting.
		/// ignoreAccessRights replaces both rights with a fixed mask, and ignoreLookAhead passes 1.
		/// A seated character searches from the seat's tile, not from its own position. The target
		/// is the first elevator midpoint when one exists, otherwise the destination, both rounded
		/// to tiles.
		/// </summary>
		private void SetupJob(bool ingnoreObjects, bool ignoreLookAhead, bool ignoreAccessRights)
		{
			PathfinderFlags flags = (PathfinderFlags)((SettingsManager.Instance.m_gameSettings.m_8DirMovement ? (int)PathfinderFlags.DIAGONALS : 0) | (ingnoreObjects ? (int)PathfinderFlags.IGNORE_OBJECTS : 0));
			AccessRights accessRights = (AccessRights) (ignoreAccessRights ? 0b11110 : (int) m_entity.GetComponent<Behavior>().GetAccessRights());
			AccessRights defaultAccessRights = (AccessRights) (ignoreAccessRights ? 0b11110 : (int) m_entity.GetComponent<Behavior>().GetDefaultAccessRights());

			if (m_state.m_objectSittingOn != null) {
				Vector2i start = new Vector2i((int) (m_state.m_objectSittingOn.GetEntity().m_state.m_position.m_x + 0.5f), (int) (m_state.m_objectSittingOn.GetEntity().m_state.m_position.m_y + 0.5f));
				if (m_state.m_walkMidpoint1 != null) {
					m_pathfinderJob = new PathfinderJob(start, new Vector2i((int) (m_state.m_walkMidpoint1.m_destination.m_x + 0.5f), (int) (m_state.m_walkMidpoint1.m_destination.m_y + 0.5f)),
						m_floor, m_pathfindingLimit, flags, (int) accessRights, (int) defaultAccessRights, ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
				}
				else {
					m_pathfinderJob = new PathfinderJob(start, new Vector2i((int) (m_state.m_destination.m_x + 0.5f), (int) (m_state.m_destination.m_y + 0.5f)), 
						m_floor, m_pathfindingLimit, flags, (int) accessRights, (int) defaultAccessRights, ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
				}
			}
			else if (m_state.m_walkMidpoint1 != null) {
				m_pathfinderJob = new PathfinderJob(GetCurrentTile(), new Vector2i((int) (m_state.m_walkMidpoint1.m_destination.m_x + 0.5f), (int) (m_state.m_walkMidpoint1.m_destination.m_y + 0.5f)), 
					m_floor, m_pathfindingLimit, flags, (int) accessRights, (int) defaultAccessRights, ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
			} else {
				m_pathfinderJob = new PathfinderJob(GetCurrentTile(), new Vector2i((int) (m_state.m_destination.m_x + 0.5f), (int) (m_state.m_destination.m_y + 0.5f)), 
					m_floor, m_pathfindingLimit, flags, (int) accessRights, (int) defaultAccessRights, ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
			}
			
			m_pathfinderJob.TryToStart(0);
		}

		/// <summary>
		/// Polls the job each Update. A job that is neither running nor done is asked to start
		/// again; a finished job is handled according to its route length.
		/// </summary>
		private void UpdateLookingForPath()
		{
			if (m_pathfinderJob != null && !m_pathfinderJob.IsRunning && !m_pathfinderJob.IsDone)
			{
				m_pathfinderJob.TryToStart(0);
			}
			else if (m_pathfinderJob != null && m_pathfinderJob.IsDone)
			{
				// The first node is skipped when it lies within 0.5 of the character (squared
				// distance under 0.25), so the walk does not step back to it. At (3.3, 4.0) with
				// first node (3, 4), 0.09 < 0.25, so walking starts toward node 1.
				if (m_pathfinderJob.m_result.m_route != null && m_pathfinderJob.m_result.m_route.Nodes.Count >= 2)
				{
					m_route = m_pathfinderJob.m_result.m_route;
					if (new Vector2f(m_pathfinderJob.m_result.m_route.Nodes[0].Position.m_x, m_pathfinderJob.m_result.m_route.Nodes[0].Position.m_y).subtract(m_state.m_currentPosition).lengthSquared() < 0.25f)
					{
						m_state.m_routeIndex = 1;
						m_state.m_nextPosition = new Vector2f(m_route.Nodes[m_state.m_routeIndex].Position.m_x, m_route.Nodes[m_state.m_routeIndex].Position.m_y);
					}
					else
					{
						m_state.m_routeIndex = 0;
					}
					// A seated character stands up first. The route is kept, and UpdateStandingUp
					// starts the walk once the end animation finishes.
					if (m_state.m_objectSittingOn != null)
					{
						StandUp();
					}
					else
					{
						SwitchState(WalkState.Walking);
						PlayWalkAnim();
					}
					m_pathfinderJob.Abort();
					m_pathfinderJob = null;
				}
				else if(m_pathfinderJob.m_result.m_route != null && m_pathfinderJob.m_result.m_route.Nodes.Count == 1){
					// A single node means the target tile is the current one. With a midpoint the
					// character is already at the elevator and waits in ChangingFloor; with a sit
					// target it sits; otherwise it stops.
					if (m_state.m_walkMidpoint1 != null) {
						m_entity.GetComponent<AnimModelComponent>().FadeOut(0.5f);
						m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
						SwitchState(WalkState.ChangingFloor);
					}
					else if (m_state.m_objectToSitOn != null)
					{
						SitDown();
					}
					else
					{
						SwitchState(WalkState.Idle);
						m_pathfinderJob.Abort();
						m_pathfinderJob = null;
					}
				}
				else
				{
					if (m_pathfinderJob.m_result.m_exception != null) {
						m_entity.LogError("Pathfinder exception: " + m_pathfinderJob.m_result.m_exception.Message);
					}
					
					// The fallbacks depend on the character. Characters with look-ahead over 1
					// retry while ignoring objects, look-ahead and access rights. Other
					// non-patients ignore objects and access rights. Patients first ignore only
					// objects, in LookingForPathFallback, and then access rights too, in
					// LookingForPathFallback2. A failure in LookingForPathFallback2 ends in
					// NoPath.
					UnityEngine.Debug.LogWarning("Character " + m_entity.Name + " NO PATH from " + m_pathfinderJob.m_start + " to " + m_state.m_destination + " floor " + GetFloorIndex() + " " + m_pathfinderJob.m_result.m_state);
					
					//Retry with allowing passage through blocked doors
					if (m_state.m_walkState == WalkState.LookingForPath) {
						m_pathfinderJob.Abort();
						m_pathfinderJob = null;

						if (m_entity.GetComponent<Behavior>().GetLookAheadDistance() > 1) {
							SetupJob(true, true, true);
							SwitchState(WalkState.LookingForPathFallback2);
						}
						else if (m_entity.GetComponent<BehaviorPatient>() == null) {
							SetupJob(true, false, true);
							SwitchState(WalkState.LookingForPathFallback2);
						}
						else {
							SetupJob(true, false, false);
							SwitchState(WalkState.LookingForPathFallback);
						}
					}
					else if(m_state.m_walkState == WalkState.LookingForPathFallback) {
						m_pathfinderJob.Abort();
						m_pathfinderJob = null;

						SetupJob(true, false, true);
						SwitchState(WalkState.LookingForPathFallback2);
					}
					else {
						// The blocked-elevator notification is raised once, guarded by a
						// hospital-wide flag, and only when the failed leg led to a midpoint. The
						// sit target is released if this character held it.
						if (!Hospital.Instance.m_state.m_noPathPopupReported && m_state.m_walkMidpoint1 != null) {
							NotificationManager.GetInstance().AddMessage(null, "NOTIF_BLOCKED_ELEVATOR", string.Empty, string.Empty, string.Empty, 
								868, (int)m_state.m_walkMidpoint1.m_destination.m_x, (int)m_state.m_walkMidpoint1.m_destination.m_y, m_floor.m_floorIndex);
							Hospital.Instance.m_state.m_noPathPopupReported = true;
							Hospital.Instance.m_state.m_noPathPopupTimeCounter = 0f;
						}
						SwitchState(WalkState.NoPath);
						
						if (m_state.m_objectToSitOn != null && m_state.m_objectToSitOn.GetEntity() != null && m_state.m_objectToSitOn.GetEntity().User == m_entity) {
							m_state.m_objectToSitOn.GetEntity().User = null;
						} 
						m_state.m_objectToSitOn = null;
						m_pathfinderJob.Abort();
						m_pathfinderJob = null;
					}
				}
			}
		}

		/// <summary>
		/// Called on arrival at a sit target. Objects tagged hospitalization, slide_head, x_ray_bed
		/// or angio_bed skip the sit animation: they become the seat and the character lies down at
		/// once. Other objects play their first start animation, turn the character to the use
		/// orientation, snap it to the use position and wait in SittingDown.
		/// </summary>
		private void SitDown()
		{
			if (m_state.m_objectToSitOn != null && !m_state.m_objectToSitOn.CheckEntity()) {
				m_entity.LogWarning("Broken object during SitDown()");
				SwitchState(WalkState.Idle);
				m_state.m_objectToSitOn = null;
				return;
			}
			if (m_state.m_objectToSitOn.GetEntity().HasTag("hospitalization") || 
			    m_state.m_objectToSitOn.GetEntity().HasTag("slide_head") ||
			    m_state.m_objectToSitOn.GetEntity().HasTag("x_ray_bed") ||
			    m_state.m_objectToSitOn.GetEntity().HasTag("angio_bed")
			) {
				m_state.m_objectSittingOn = m_state.m_objectToSitOn;
				m_state.m_objectToSitOn = null;
				SwitchState(WalkState.Idle);
				LieDown();
				return;
			}
			
			if (m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations != null) {
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0]));
			}
			else {
				m_entity.LogError("Sitting on something weird! " + m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID + m_state.m_objectToSitOn.GetEntity().m_state.m_position);
			}
			m_entity.GetComponent<AnimModelComponent>().SetDirection(m_state.m_objectToSitOn.GetEntity().GetUseOrientation());
			
			Vector2f usePosition = m_state.m_objectToSitOn.GetEntity().GetDefaultUsePosition();
			ForceWorldPosition(usePosition.m_x, usePosition.m_y);
			
			SwitchState(WalkState.SittingDown);
		}

		/// <summary>
		/// Moves the seat reference to another object without any animation. The old seat is
		/// released only if this character is its User, and takeOverUser decides whether the new
		/// object is claimed.
		/// </summary>
		public void MoveTo(TileObject tileObject, bool takeOverUser)
		{
			if (m_state.m_objectSittingOn != null && m_state.m_objectSittingOn.GetEntity() != null && m_state.m_objectSittingOn.GetEntity().User == m_entity) {
				m_state.m_objectSittingOn.GetEntity().User = null;
			}
			m_state.m_objectSittingOn = tileObject;
			if (takeOverUser) {
				m_state.m_objectSittingOn.GetEntity().User = m_entity;
			}
		}
		
		/// <summary>
		/// Plays the seat's first end animation when the object has a list, then enters StandingUp.
		/// The seat stays held until UpdateStandingUp releases it.
		/// </summary>
		public void StandUp()
		{
			if (m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations == null) {
				if (Application.isEditor) {
					m_entity.Log("Getting up from on something with no anims: " + m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID);
				}
			}
			else {
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0]));
			}
			m_state.m_lying = false;
			SwitchState(WalkState.StandingUp);
		}

		/// <summary>
		/// Waits until the sit start animation is within 0.033 of its end, measured from when
		/// SittingDown began.
		/// </summary>
		private void UpdateSittingDown()
		{
			if (m_state.m_objectToSitOn != null && !m_state.m_objectToSitOn.CheckEntity()) {
				m_entity.LogWarning("Broken object while already sitting down");
				SwitchState(WalkState.Idle);
				m_state.m_objectToSitOn = null;
				return;
			}
			if (m_state.m_objectToSitOn == null) {
				m_entity.LogWarning("Trying to sit on non-existing object");
				SwitchState(WalkState.Idle);
				m_state.m_objectToSitOn = null;
				return;
			}

			if (m_state.m_timeInState > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f)
			{
				// Beds make the character lie down. Other seats loop their first use animation, or
				// keep the start pose when they have no use list.
				if (m_state.m_objectToSitOn.GetEntity().HasTag("hospitalization") || 
				    m_state.m_objectToSitOn.GetEntity().HasTag("slide_head") ||
				    m_state.m_objectToSitOn.GetEntity().HasTag("x_ray_bed") ||
				    m_state.m_objectToSitOn.GetEntity().HasTag("angio_bed")
				) {
					LieDown();
				}
				else {
					if (m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations == null) {
						if (Application.isEditor) {
							m_entity.Log("Going to sit on something with no anims: " + m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID);
						}
					}
					else {
						m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0]), true);
					}
				}
				
				m_state.m_objectSittingOn = m_state.m_objectToSitOn;
				m_state.m_objectToSitOn = null;
				SwitchState(WalkState.Idle);
				
				// Sliding seats snap the character to the object at once, without waiting for
				// PostUpdate.
				if (m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding) {
					FixPositionToMovingObject();
				}
			}
		}
		
		/// <summary>
		/// After the end animation the seat is released. With a route from the search the walk
		/// begins; without one, DestinationSet searches again from the standing position.
		/// </summary>
		private void UpdateStandingUp()
		{
			if (m_state.m_timeInState > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f)
			{
				if (m_state.m_objectSittingOn != null && m_state.m_objectSittingOn.CheckEntity())
				{
					m_state.m_objectSittingOn.GetEntity().User = null;
				}
				m_state.m_objectSittingOn = null;
				
				if (m_route != null)
				{
					SwitchState(WalkState.Walking);
					PlayWalkAnim();
				}
				else
				{
					SwitchState(WalkState.DestinationSet);
				}
			}
		}

		/// <summary>
		/// The Walking state here only checks for a finished route, because movement happens in
		/// MultiUpdate. A sit target within DESTINATION_THRESHOLD of the destination triggers
		/// SitDown, and anything else stops.
		/// </summary>
		private void UpdateWalking()
		{
			if (m_route == null)
			{
				Vector2f destination = m_state.m_currentPosition.subtract(m_state.m_destination);
				float distanceSq = destination.length();
				if (m_state.m_objectToSitOn != null && distanceSq < DESTINATION_THRESHOLD)
				{
					SitDown();
				}
				else
				{
					SwitchState(WalkState.Idle);
				}
			}
		}

		/// <summary>
		/// Runs once per MultiUpdate. It faces against the direction stored on the previous node
		/// and opens doors ahead. Nodes routeIndex - 1 through routeIndex +
		/// GetDoorOpeningDistance() - 1 are checked, clamped to the route; with index 4 and
		/// distance 3 that is nodes 3 to 6.
		/// </summary>
		private void UpdateMovementSingle(Floor floor)
		{
			if (m_state.m_routeIndex >= 0 && m_state.m_routeIndex < m_route.Nodes.Count)
			{
				if (m_route.Nodes.Count >= 2)
				{
					if (m_entity.GetComponent<AnimModelComponent>() != null)
					{
						m_entity.GetComponent<AnimModelComponent>().SetDirection(m_route.Nodes[Math.Max(0, m_state.m_routeIndex - 1)].Direction.GetOppositeDirection());
					}

					for (int i = -1, maxOffset = m_entity.GetComponent<Behavior>().GetDoorOpeningDistance(); i < maxOffset; ++i) {
						int currentIndex = Math.Max(0, Math.Min(m_state.m_routeIndex + i, m_route.Nodes.Count - 1));
						if (floor.IsThroughDoor(m_route.Nodes[currentIndex].Position, m_route.Nodes[currentIndex].Direction))
						{
							floor.OpenDoor(m_route.Nodes[currentIndex].Position, m_route.Nodes[currentIndex].Direction);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Moves one step toward m_nextPosition and reports the outcome. When the target is within
		/// DESTINATION_THRESHOLD, the node is reached: footprints are applied, the index advances,
		/// and the call returns DESTINATION at the route's end, BLOCKED on a replan, or
		/// NEXT_SEGMENT with a new target. Otherwise the position advances and NONE is returned.
		/// </summary>
		private MovementResult UpdateMovement(Floor floor, float deltaTime)
		{ 
			if (m_state.m_routeIndex >= 0 && m_state.m_routeIndex < m_route.Nodes.Count)
			{
				if (m_route.Nodes.Count >= 2)
				{
					m_state.m_currentVelocity = new Vector2f(m_state.m_nextPosition.m_x - m_state.m_currentPosition.m_x, m_state.m_nextPosition.m_y - m_state.m_currentPosition.m_y);
					float distanceToTarget = m_state.m_currentVelocity.length();
				
					if (distanceToTarget < DESTINATION_THRESHOLD)
					{
						Vector2i currentTile = GetCurrentTile();
						// Footsteps mark only tiles with no object on them. Blood takes
						// precedence; ordinary dirt grows only on tiles that are not bloody
						// (DIRT type).
						if (!floor.m_tileObjects[currentTile.m_x, currentTile.m_y].HasAnyObject()) {
							if (!AddBlood(currentTile)) {
								if (floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].m_dirtType == DirtType.DIRT) {
									floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].m_dirtLevel += m_entity.GetComponent<Behavior>().GetFeetPerkModifier();
									if (floor.IsOutdoors(currentTile)) {
										floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].m_dirtLevel = Math.Min(55f, floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].m_dirtLevel);
									}

									// Above the dirty-floor tweakable, an indoor room tile gives
									// anyone but a janitor a dirty-environment modifier. A valid
									// room exposed to the outdoors that is not a corridor gives
									// another. Outdoor dirt was capped at 55 just before.
									if (floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].m_dirtLevel > Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DIRTY_FLOOR_LEVEL").Value && !floor.IsOutdoors(currentTile) && floor.m_roomTiles[currentTile.m_x, currentTile.m_y] != null && m_entity.GetComponent<BehaviorJanitor>() == null) {
										m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DIRTY_ENVIRONMENT");
									}
									if (!floor.IsOutdoors(currentTile) && floor.m_roomTiles[currentTile.m_x, currentTile.m_y] != null && floor.m_roomTiles[currentTile.m_x, currentTile.m_y].m_roomPersistentData.m_valid == RoomValidity.OK && floor.m_roomTiles[currentTile.m_x, currentTile.m_y].m_roomPersistentData.m_exposedToOutdoors && !floor.m_roomTiles[currentTile.m_x, currentTile.m_y].m_roomPersistentData.m_roomType.Entry.HasTag("corridor")) {
										m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_EXPOSED_TO_OUTDOORS");
									}
								}
							}
							floor.m_mapPersistentData.m_tiles[currentTile.m_x, currentTile.m_y].SetDirty();
						}
						
						// Reaching the count means every node has been passed, so the route ends
						// here.
						m_state.m_routeIndex++;
						if (m_state.m_routeIndex == m_route.Nodes.Count)
						{
							m_route = null;
							// Without a sit target, the character snaps exactly to the midpoint or
							// the destination. A midpoint on another floor starts the elevator
							// wait, with a fade-out unless the behaviour already faded early.
							// Otherwise FadeIn(0) restores full visibility at once.
							if (m_state.m_objectToSitOn == null) {
								if (m_state.m_walkMidpoint1 != null) {
									m_state.m_currentPosition = m_state.m_walkMidpoint1.m_destination;
								} else {
									m_state.m_currentPosition = m_state.m_destination;
								}
								m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
								
								if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor) {
									if (!m_entity.GetComponent<Behavior>().ShouldFadeEarly()) {
										m_entity.GetComponent<AnimModelComponent>().FadeOut(0.5f);
									}
									m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
									SwitchState(WalkState.ChangingFloor);
								} else {
									m_entity.GetComponent<AnimModelComponent>().FadeIn(0.0f);
									SwitchState(WalkState.Idle);
								}
							}
							else
							{
								if(SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
									m_entity.Log("UpdateMovement - SitDown");
								}
								
								if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor) {
									if (!m_entity.GetComponent<Behavior>().ShouldFadeEarly()) {
										m_entity.GetComponent<AnimModelComponent>().FadeOut(0.5f);
									}
									m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
									SwitchState(WalkState.ChangingFloor);
								} else {
									SitDown();
								}
							}
							
							if (m_state.m_objectToSitOn == null && !m_state.m_lying) {
								m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
							}
							return MovementResult.DESTINATION;
						}
						else if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor && m_state.m_routeIndex == m_route.Nodes.Count - 2 && m_entity.GetComponent<Behavior>().ShouldFadeEarly()) {
							// Behaviours that fade early start fading, along with any attached
							// character, on reaching the second-to-last node of a leg that leaves
							// the floor.
							m_entity.GetComponent<AnimModelComponent>().FadeOut(0.5f);
							
							//Hideously inefficient but whatever
							Entity attachedEntity = FindAttachedCharacter();
							if (attachedEntity != null) {
								attachedEntity.GetComponent<AnimModelComponent>().FadeOut(0.5f);
							}
						}
						
						// If the node just reached cannot be entered from the previous one, the
						// route is dropped and searched again, at most twice per destination. From
						// the third block on, the walk carries on through.
						if (m_state.m_routeIndex > 0 && !floor.IsAccessible(m_route.Nodes[m_state.m_routeIndex].Position, m_route.Nodes[m_state.m_routeIndex - 1].Position, m_route.Nodes[0].Position, m_route.Nodes[m_route.Nodes.Count - 1].Position, (int) m_entity.GetComponent<Behavior>().GetAccessRights(), false, true) && m_blockedCount < 2) {
							m_blockedCount++;
							m_route = null;
							SwitchState(WalkState.DestinationSet);
							return MovementResult.BLOCKED;
						}
						
						// Look-ahead checks the next one or two segments for behaviours whose
						// look-ahead distance exceeds 1 or 2, using the same two-replan budget.
						for (int i = 1; i <= 2; ++i) {
							if (m_entity.GetComponent<Behavior>().GetLookAheadDistance() > i && m_state.m_routeIndex < m_route.Nodes.Count - i && m_state.m_routeIndex > 0 && !floor.IsAccessible(m_route.Nodes[m_state.m_routeIndex + i].Position, m_route.Nodes[m_state.m_routeIndex + i - 1].Position, m_route.Nodes[0].Position, m_route.Nodes[m_route.Nodes.Count - 1].Position, (int) m_entity.GetComponent<Behavior>().GetAccessRights(), false, true)
							    && m_blockedCount < 2) 
							{
								m_blockedCount++;
								m_route = null;
								SwitchState(WalkState.DestinationSet);
								return MovementResult.BLOCKED;
							}
						}

						// The last node is replaced by the exact midpoint or destination, so the
						// walk can end away from a tile centre. Inner nodes get the small offset
						// from ModifyTargetPosition.
						if (m_state.m_routeIndex == m_route.Nodes.Count - 1)
						{
							if (m_state.m_walkMidpoint1 != null) {
								m_state.m_nextPosition = new Vector2f(m_state.m_walkMidpoint1.m_destination.m_x, m_state.m_walkMidpoint1.m_destination.m_y);
							}
							else {
								m_state.m_nextPosition = new Vector2f(m_state.m_destination.m_x, m_state.m_destination.m_y);
							}
						}
						else
						{
							m_state.m_nextPosition = new Vector2f(m_route.Nodes[m_state.m_routeIndex].Position.m_x, m_route.Nodes[m_state.m_routeIndex].Position.m_y);
							m_state.m_nextPosition = ModifyTargetPosition(m_state.m_nextPosition, m_route.Nodes[m_state.m_routeIndex].Direction);
						}
						return MovementResult.NEXT_SEGMENT;
					}
					
					// Walking speed is 1.75 times m_speedMultiplier, and 0.6 of that while
					// m_slowTime is positive. Running is 2.85 regardless.
					if (m_state.m_movementType == MovementType.WALKING) {
						m_state.m_currentVelocity = m_state.m_currentVelocity.normalize().multiplyBy(WALK_SPEED * m_state.m_speedMultiplier);
						if (m_state.m_slowTime > 0f) {
							m_state.m_currentVelocity = m_state.m_currentVelocity.multiplyBy(SLOW_SPEED);
						}
					}
					else {
						m_state.m_currentVelocity = m_state.m_currentVelocity.normalize().multiplyBy(RUN_SPEED);
					}

					if (Single.IsNaN(m_state.m_currentVelocity.m_x) || Single.IsNaN(m_state.m_currentVelocity.m_y)) {
						UnityEngine.Debug.LogWarning("Caught a NaN velocity!");
						m_state.m_currentVelocity = Vector2f.ZERO_VECTOR;
					}
				
					// deltaTime is capped at 0.05 per step, so one step cannot carry far past a
					// node. Walking at multiplier 1 with deltaTime 0.1 moves 1.75 × 0.05 = 0.0875.
					Vector2f positionOffset = m_state.m_currentVelocity.multiplyBy(Math.Min(deltaTime, 50f / 1000f));
					m_state.m_currentPosition = m_state.m_currentPosition.add(positionOffset);
					m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
				}
			}
			else
			{
				m_entity.LogWarning("Stuck at " + m_state.m_currentPosition.m_x + ", " + m_state.m_currentPosition.m_y);
			}
			// The position is clamped to between 0 and the floor size on both axes.
			if (m_state.m_currentPosition.m_x < 0f || m_state.m_currentPosition.m_y < 0f) {
				m_state.m_currentPosition = new Vector2f(Mathf.Max(0f, m_state.m_currentPosition.m_x), Mathf.Max(0f, m_state.m_currentPosition.m_y));
			}
			if (m_state.m_currentPosition.m_x >= floor.Size.m_x || m_state.m_currentPosition.m_y >= floor.Size.m_y) {
				m_state.m_currentPosition = new Vector2f(Mathf.Min(floor.Size.m_x, m_state.m_currentPosition.m_x), Mathf.Min(floor.Size.m_y, m_state.m_currentPosition.m_y));
			}

			return MovementResult.NONE;
		}

		/// <summary>
		/// Faces against the first node's direction and starts the walk or run loop. A mirrored
		/// model starts the loop at 0.5.
		/// </summary>
		private void PlayWalkAnim()
		{
			if (m_entity.GetComponent<AnimModelComponent>() != null)
			{
				m_entity.GetComponent<AnimModelComponent>().SetDirection(m_route.Nodes[0].Direction.GetOppositeDirection());
				string animID = GetWalkAnimID();
				if (m_entity.GetComponent<AnimModelComponent>().IsMirrored()) {
					m_entity.GetComponent<AnimModelComponent>().PlayAnimationFrom(animID, 0.5f, true);
				}
				else {
				    m_entity.GetComponent<AnimModelComponent>().PlayAnimation(animID, true);
				}
			}
		}
		
		/// <summary>
		/// Picks run or walk and lets Behavior rename it. As a side effect it refreshes
		/// m_speedMultiplier from the behaviour's speed modifier, which UpdateMovement and
		/// GetAnimationSpeed then read.
		/// </summary>
		private string GetWalkAnimID() {
			string animID = (m_state.m_movementType == MovementType.RUNNING) ? "run" : "walk";
			Behavior behavior = m_entity.GetComponent<Behavior>();
			if (behavior != null) {
				animID = behavior.GetSpecificAnimation(animID);
				m_state.m_speedMultiplier = behavior.GetSpeedModifier();
			}
			return animID;
		}

		/// <summary>
		/// When walking, shifts the target 0.075 along one axis: NE +x, NW -y, SE +y, SW -x.
		/// Running and other directions keep the node position.
		/// </summary>
		private Vector2f ModifyTargetPosition(Vector2f targetPosition, Direction direction)
		{
			if (m_state.m_movementType == MovementType.RUNNING)
			{
				return targetPosition;
			}
			if (direction == Direction.NE)
			{
				return targetPosition.add(new Vector2f(0.075f, 0f));
			}
			if (direction == Direction.NW)
			{
				return targetPosition.add(new Vector2f(0f, -0.075f));
			}
			if (direction == Direction.SE)
			{
				return targetPosition.add(new Vector2f(0f, 0.075f));
			}
			if (direction == Direction.SW)
			{
				return targetPosition.add(new Vector2f(-0.075f, 0f));
			}
			return targetPosition;
		}

		/// <summary>
		/// Slows this walker when it closely follows another moving character. Neighbours come from
		/// the floor grid around this character's grid position, and only other entries with a
		/// WalkComponent count.
		/// </summary>
		private void UpdatePushback(Floor floor)
		{
			GridComponent gridComponent = m_entity.GetComponent<GridComponent>();
			foreach (GridObject gridObject in floor.m_grid.GetGridObjects(typeof(GridComponent), gridComponent.GetGridPosition(), 4))
			{
				if (gridObject != gridComponent && gridObject is GridComponent)
				{
					Entity otherCharacter = ((GridComponent) gridObject).m_entity;
					if (otherCharacter == null)
					{
						UnityEngine.Debug.LogWarning("Grid component without entity!");
					}
					else
					{
						WalkComponent walkComponent = otherCharacter.GetComponent<WalkComponent>();
						if (walkComponent != null)
						{
							Vector2f offset = walkComponent.m_state.m_currentPosition.subtract(m_state.m_currentPosition);
							float distance = offset.length();
							// Within 3 units, and with a velocity dot product over 0.75 (moving
							// the same general way), this character slows for 1 to 2 units of
							// time. That happens only if it heads toward the other (normalised dot
							// over 0.75) and is not faster by speed modifier. Two characters
							// walking east at 1.75 give a dot of about 3.06.
							if (distance < 3f && Vector2f.dot(m_state.m_currentVelocity, walkComponent.m_state.m_currentVelocity) > 0.75f)
							{
								Vector2f direction = offset.normalize();
								float speedModifier = m_entity.GetComponent<Behavior>().GetSpeedModifier();
								float otherSpeedModifier = walkComponent.m_entity.GetComponent<Behavior>().GetSpeedModifier();
								if (Vector2f.dot(m_state.m_currentVelocity.normalize(), direction) > 0.75f && speedModifier <= otherSpeedModifier)
								{
									m_state.m_slowTime = 1f + UnityEngine.Random.Range(0f, 1f);
								}
							}
							// Characters on nearly the same spot get a short random slow of up to
							// 0.1.
							if (distance < 0.001f)
							{
								m_state.m_slowTime = UnityEngine.Random.Range(0f, 0.1f);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears both seat references. Only the sit target's User is released; the current seat's
		/// User is left as it is.
		/// </summary>
		public void Interrupt()
		{
			if (m_state.m_objectSittingOn != null)
			{
			}
			if (m_state.m_objectToSitOn != null)
			{
				m_state.m_objectToSitOn.GetEntity().User = null;
			}
			m_state.m_objectSittingOn = null;
			m_state.m_objectToSitOn = null;
		}

		public bool IsSitting()
		{
			return m_state.m_objectSittingOn != null;
		}

		public bool IsSittingOn(TileObject entity)
		{
			return m_state.m_objectSittingOn == entity;
		}
		
		public bool IsWalkingTo(TileObject entity) {
			return m_state.m_objectToSitOn == entity;
		}

		public void ResetGoSit()
		{
			m_state.m_objectToSitOn = null;
		}

		public int GetFloorIndex()
		{
			return m_floor.m_floorIndex;
		}

		/// <summary>
		/// Moves the character onto the first midpoint's floor, shifts the second midpoint forward
		/// and returns true. It returns false when no floor change is due. A second midpoint
		/// without a first counts as stuck: both are cleared and the walk stops.
		/// </summary>
		public bool MoveFloor(bool fadeIn = true)
		{
			if (fadeIn) {
				m_entity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				Entity attachedEntity = FindAttachedCharacter();
				if (attachedEntity != null) {
					attachedEntity.GetComponent<AnimModelComponent>().FadeIn(0.5f);
				}
			}
			
			if (m_state.m_walkMidpoint1 == null && m_state.m_walkMidpoint2 != null)
			{
				m_entity.LogError("Character stuck in an elevator? Cancelling movement.");
				m_state.m_walkMidpoint1 = null;
				m_state.m_walkMidpoint2 = null;
				SwitchState(WalkState.Idle);
				return false;
			}
			if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor)
			{
				MoveAttachedMovingObjects();
				
				Floor = Hospital.Instance.m_floors[m_state.m_walkMidpoint1.m_destinationFloor];
				if (m_state.m_walkMidpoint2 != null)
				{
					m_state.m_walkMidpoint1 = m_state.m_walkMidpoint2;
					m_state.m_walkMidpoint2 = null;
				}
				else
				{
					m_state.m_walkMidpoint1 = null;
				}
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves moving objects that are attached to this character and used by it to the first
		/// midpoint's floor, so m_walkMidpoint1 must be set when this runs. Collecting them first
		/// keeps m_movingObjects unchanged while it is enumerated.
		/// </summary>
		private void MoveAttachedMovingObjects()
		{
			Floor floorHigher = Hospital.Instance.m_floors[m_state.m_walkMidpoint1.m_destinationFloor];
			List<TileObject> gurneyParts = new List<TileObject>();
			foreach (TileObject movingObject in m_floor.m_movingObjects)
			{
				if (movingObject.IsAttachedToCharacter() && movingObject.User == m_entity)
				{
					gurneyParts.Add(movingObject);
				}
			}
			foreach (TileObject gurneyPart in gurneyParts)
			{
				m_floor.m_movingObjects.Remove(gurneyPart);
				floorHigher.m_movingObjects.Add(gurneyPart);
				gurneyPart.m_state.m_floorIndex = floorHigher.m_floorIndex;
			}
		}

		/// <summary>
		/// Asks the grid map for waypoints between the current and destination tiles using STAFF
		/// rights. The first two become m_walkMidpoint1 and m_walkMidpoint2, and any others are
		/// ignored. An empty result clears both.
		/// </summary>
		public void CheckElevator()
		{
			List<WalkMidpoint> waypoints = GridMap.GetInstance().GetWaypoints(m_floor.m_floorIndex, GetCurrentTile(), m_state.m_destinationFloor, GetDestinationTile(), AccessRights.STAFF).Key;
			if (waypoints.Count > 0) {
				m_state.m_walkMidpoint1 = waypoints[0];
			} else {
				m_state.m_walkMidpoint1 = null;	
			}
			if (waypoints.Count > 1) {
				m_state.m_walkMidpoint2 = waypoints[1];
			} else {
				m_state.m_walkMidpoint2 = null;	
			}
		}

		/// <summary>
		/// Setting the floor moves the GridComponent from the old floor's grid to the new one, so
		/// the removal must use m_floor before it is replaced.
		/// </summary>
		public Floor Floor
		{
			get
			{
				return m_floor;
			}
			set
			{
                m_floor.m_grid.RemoveGridObject(m_entity.GetComponent<GridComponent>());
				m_floor = value;
                m_floor.m_grid.AddGridObject(m_entity.GetComponent<GridComponent>());
			}
		}

		/// <summary>
		/// Returns 0.6 while slowed and not running, otherwise the speed multiplier when it is
		/// above 0.75, else 1. A multiplier of 0.5 therefore animates at 1.
		/// </summary>
		public float GetAnimationSpeed()
		{
			if (m_state.m_slowTime > 0f && m_state.m_movementType != MovementType.RUNNING) {
				return SLOW_SPEED;
			}
			if (m_state.m_speedMultiplier > 0.75f) {
				return m_state.m_speedMultiplier;
			}
			return 1f;
		}

		/// <summary>
		/// Keeps a seated or lying character attached to its object. The object is the sit target
		/// while SittingDown, else the seat, and objects whose AttachedToCharacterDirection is W
		/// are skipped. A moving object (non-zero m_movePosition) carries the character at its move
		/// use position, a lying character is set at the lying position, and the facing and floor
		/// follow the object.
		/// </summary>
		public void FixPositionToMovingObject()
		{
			TileObject tileObject = (m_state.m_walkState == WalkState.SittingDown) ? m_state.m_objectToSitOn.GetEntity() : m_state.m_objectSittingOn.GetEntity();
			if (tileObject == null || !(tileObject.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection != Direction.W))
			{
				return;
			}

			bool isMoving = tileObject.m_state.m_movePosition.lengthSquared() > 0f;
			if (isMoving || m_state.m_lying)
			{
				Vector2f usePosition = isMoving ? tileObject.GetMoveUsePosition() : tileObject.GetLyingPosition();
				ForceWorldPosition(usePosition.m_x, usePosition.m_y);

				Direction direction = TileObject.TransformOrientation((tileObject.m_state.m_moveOrientation != Direction.None) ? tileObject.m_state.m_moveOrientation : tileObject.Orientation, tileObject.AttachedCharacterDirectionUntransformed());
				if (m_state.m_lying) {
					m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(direction));
				}
				else {
					m_entity.GetComponent<AnimModelComponent>().SetDirection(TileObject.TransformOrientation(tileObject.m_state.m_moveOrientation, tileObject.AttachedCharacterDirectionUntransformed().GetOppositeDirection()));
				}

				if (GetFloorIndex() != tileObject.GetFloorIndex()) {
					Floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];
				}

				m_entity.SetDirty();
			}

		}
		
		/// <summary>
		/// Rotates the seat, then re-seats the character at the new use position and use
		/// orientation.
		/// </summary>
		public void ForceSittingDirection(Direction direction) {
			if (m_state.m_objectSittingOn != null) {
				TileObject tileObject = m_state.m_objectSittingOn.GetEntity();
				tileObject.Orientation = direction;
				
				Vector2f usePosition = tileObject.GetDefaultUsePosition();
				ForceWorldPosition(usePosition.m_x, usePosition.m_y);
				
				m_entity.GetComponent<AnimModelComponent>().SetDirection(tileObject.GetUseOrientation());
			}
			else {
				UnityEngine.Debug.LogWarning("ForceSittingDirection but not sitting");
			}
		}

		/// <summary>
		/// For a lying character: plays the bed idle, moves the current position to the bed's
		/// position, and resets the bed's animation to frame 0, along with that of its composite
		/// parent's first part.
		/// </summary>
		public void GetReadyToLeaveBed()
		{
			if (m_state.m_lying && m_state.m_objectSittingOn != null)
			{
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix());
				m_state.m_currentPosition = new Vector2f(m_state.m_objectSittingOn.GetEntity().m_state.m_position);
				m_state.m_objectSittingOn.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				if (m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent != null)
				{
					m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
				else {
					m_entity.LogWarning("GetReadyToLeaveBed on a non-composite object, radiology?");
				}
			}
		}
		
		/// <summary>
		/// Returns true when blood was placed, and UpdateMovement then takes that as the tile's
		/// footprint. The test reads as (indoors and bleeding patient and Random.Range(0, 100)
		/// above 95) or forceBlood, so an indoor tile is marked on 4 draws in 100. A DIRT tile
		/// becomes BLOOD with variant 0 to 3 and level set to the bleeding level, or 1 to 5 when
		/// forced. Any other dirt type adds the bleeding level.
		/// </summary>
		public bool AddBlood(Vector2i position, bool forceBlood = false)
		{
			Floor floor = Floor;
			if (!floor.IsOutdoors(position) && m_entity.GetComponent<BehaviorPatient>() != null && m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel() > 0 && UnityEngine.Random.Range(0, 100) > 95 || forceBlood) {
				if (floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType == DirtType.DIRT) {
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType = DirtType.BLOOD;
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_randomDirtType = UnityEngine.Random.Range(0, 4);
					if (forceBlood) {
						floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = UnityEngine.Random.Range(1, 6);
					}
					else {
						floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel();
					}
				} else {
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel += m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns to the lying direction only when not already lying, so repeated calls keep the
		/// facing. It then marks the character as lying and plays the bed idle with the patient's
		/// suffix.
		/// </summary>
		public void LieDown()
		{
			if (!m_state.m_lying)
			{
				m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(m_entity.GetComponent<AnimModelComponent>().m_state.m_direction));
			}
			m_state.m_lying = true;
			m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix());
		}

		/// <summary>
		/// Looks for a character whose StretcherComponent names this entity as its moving
		/// character, outside the two states where the stretcher is being brought or walked to.
		/// Outside the editor the first match is returned. In the editor every character is
		/// scanned, extra matches are logged unless this is a paramedic, and the last match is
		/// returned.
		/// </summary>
		public Entity FindAttachedCharacter() {
			if (m_entity.GetComponent<Behavior>().GetLookAheadDistance() == 0) { //Visitor
				return null;
			}
			
			int count = 0;
			Entity attachedEntity = null;
			foreach (Entity character in Hospital.Instance.m_characters) {
				StretcherComponent stretcherComponent = character.GetComponent<StretcherComponent>();
				if (stretcherComponent != null && stretcherComponent.m_state.m_stretcherState != StretcherComponentState.MovingCharacterBringingStretcher && stretcherComponent.m_state.m_stretcherState != StretcherComponentState.MovingCharacterWalkingToStretcher
				    && stretcherComponent.m_state.m_movingCharacter == m_entity)
				{
					attachedEntity = character;
					count++;
					if (!Application.isEditor) {
						return attachedEntity;
					}
					if (count > 1 && m_entity.GetComponent<BehaviorParamedic>() == null) {
						m_entity.LogError("Nurse has more attached patients!@#%");
					}
				}
			}
			return attachedEntity;
		}
	}
}
