/*
 * Drives a janitor character as a per-frame state machine. Update adds the frame time to the time
 * spent in the current state and dispatches on the stored state. Each handler waits for walking or
 * a procedure to finish, then picks the next state through SwitchState. Floor janitors take a
 * cleaning cart from their home room, push it next to a dirty room, and clean or repair one target
 * at a time in SelectNextAction; they wheel the cart back when the shift ends or no work is left.
 * Janitors whose home room has the admin tag sit at a desk in AdminIdle instead. All progress
 * lives in m_state, which is saved as persistent data and handed back to the loading constructor.
 */
using GLib;
using System;
using System.Collections.Generic;

namespace Solrelix
{
	/// <summary>
	/// Throughout the class, a zero Vector2i from a search, or a Vector3i with zero x and y, means
	/// nothing was found. A zero m_reservedTile or cart home tile means none is held.
	/// </summary>
	public class BehaviorJanitor : Behavior
	{
		#region Interface

		/// <summary>
		/// Used for a new janitor: it starts in Cleaning with no assigned rooms, so once the
		/// cleaning wait passes, SelectNextAction chooses its first job.
		/// </summary>
		public BehaviorJanitor(Entity entity) : base(entity)
		{
			m_state = new BehaviorJanitorStateData();
			m_state.m_assignedRooms = new List<EntityIDPointer<Room>>();
			m_state.m_janitorState = BehaviorJanitorState.Cleaning;
		}

		/// <summary>
		/// Restores a saved janitor from its persistent data. A missing room list is replaced by an
		/// empty one so AddAssignedRoom and ResetAssignedRooms can use it. The display name is
		/// rebuilt from the personal info component, which must already be attached.
		/// </summary>
		public BehaviorJanitor(Entity entity, BehaviorJanitorStateData state) : base(entity)
		{
			m_state = state;
			if (m_state.m_assignedRooms == null)
			{
				m_state.m_assignedRooms = new List<EntityIDPointer<Room>>();
			}
			m_entity.Name = "Janitor " + m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}


		/// <summary>
		/// Called when the janitor is placed: it joins the active department, links the chief
		/// doctor if there is one, and chooses a workplace from where it was dropped.
		/// </summary>
		public override void AddToHospital()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();
			employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();

			// Link boss.
			if (employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
			{
				employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
				// Boss modifiers are only checked when the department has a chief doctor to link
				// as supervisor.
				employeeComponent.CheckBossModifiers();
			}

			// Get placed workplace
			employeeComponent.CheckChiefNodiagnoseDepartment();
			// The home room is the room under the tile the janitor is walking to, on the current
			// floor. It is only accepted if its type has the janitor workspace tag.
			Room homeRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.m_currentFloorIndex);
			if (homeRoom != null && homeRoom.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag()))
			{
				employeeComponent.m_state.m_homeRoom = homeRoom;

				// If we spawned at the admin's office, move to a chair.
				if (homeRoom.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_admin_workplace"))
				{
					if (employeeComponent.GetWorkChair() != null)
					{
						GetComponent<WalkComponent>().GoSit(employeeComponent.GetWorkChair());
					}
				}

				SwitchState(BehaviorJanitorState.GoingToWorkplace);
			}
			else
			{
				// Otherwise the closest janitor workspace for this shift is searched from the same
				// tile, on the current floor and in the active department. If there is none, the
				// janitor heads to the common room and does not enter the workplace states.
				TileObject workPlace = MapScriptInterface.Instance.FindClosestWorkspace(
					GetComponent<WalkComponent>().GetDestinationTile(),
					Hospital.Instance.GetCurrentFloor().m_floorIndex,
					Hospital.Instance.m_activeDepartment.GetEntity(),
					GetWorkspaceRoomTag(),
					employeeComponent.m_state.m_shift, employeeComponent);

				if (workPlace != null)
				{
					
					// The workplace is recorded with the hiring manager's shift and the current
					// floor index.
					employeeComponent.SetWorkplace(workPlace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, HiringManager.Instance.m_shift);
					SwitchState(BehaviorJanitorState.GoingToWorkplace);
				}
				else
				{
					employeeComponent.GoToCommonRoom();
				}
			}
			// The walk component is tied to the floor being viewed, the same floor used for the
			// searches above.
			this.GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
		}

		#endregion

		#region State logic

		/// <summary>
		/// Claims the nearest free object tagged cleaning inside the home room, with staff access,
		/// so callers must have a home room set. It remembers the cart's tile, floor and
		/// orientation so UpdateStateReturningCart can put it back. Without a cart, the stored home
		/// tile and floor are zeroed.
		/// </summary>
		private void FindCart()
		{
			TileObject cart = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, m_entity, m_entity.GetComponent<WalkComponent>().GetCurrentTile(),
				m_entity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), "cleaning", AccessRights.STAFF, false, null, false);

			m_state.m_cart = cart;

			if (m_state.m_cart != null)
			{
				m_state.m_cartHomeTile = cart.m_state.m_position;
				m_state.m_cartHomeFloorIndex = cart.m_state.m_floorIndex;
				m_state.m_cartHomeOrientation = cart.Orientation;
				m_state.m_cart.GetEntity().User = m_entity;

			}
			else
			{
				m_state.m_cartHomeTile = Vector2i.ZERO_VECTOR;
				m_state.m_cartHomeFloorIndex = 0;
			}
		}

		/// <summary>
		/// Every regular state change goes through here, so the per-state timer restarts at zero.
		/// UpdateStateCleaning, UpdateStateAtHome and UpdateStateAdminIdle measure their waits
		/// against this timer.
		/// </summary>
		public void SwitchState(BehaviorJanitorState state)
		{
			m_state.m_janitorState = state;
			m_state.m_timeInState = 0.0f;

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_janitorState.ToString());
			}
		}

		/// <summary>
		/// Returns m_state itself; this saved object is what the second constructor receives on
		/// load.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTime)
		{
			// The timer is advanced before dispatch, so handlers see a time that includes this
			// frame.
			m_state.m_timeInState += deltaTime;
			bool isActive = true;

			// Cart was probably destroyed.
			if (m_state.m_cart != null && !m_state.m_cart.CheckEntity())
			{
				// CheckEntity failing means the pointer no longer resolves, so the cart is dropped
				// before any handler uses it.
				m_state.m_cart = null;
				m_entity.LogWarning("Cleared broken cart.");
			}

			// States with no case here, such as FiredAtHome, do nothing per frame.
			// OverridenByProcedureScript is left idle while a procedure script controls the
			// character.
			switch (m_state.m_janitorState)
			{
				case BehaviorJanitorState.AtHome:
					UpdateStateAtHome();
					// Only AtHome counts as inactive; every other state marks the hospital as
					// having had an active character this frame.
					isActive = false;
					break;
				case BehaviorJanitorState.GoingHome:
					UpdateStateGoingHome();
					break;
				case BehaviorJanitorState.GoingToWorkplace:
					UpdateStateGoingToWorkplace();
					break;
				case BehaviorJanitorState.Walking:
					UpdateStateWalking(deltaTime);
					break;
				case BehaviorJanitorState.FulfillingNeeds:
					UpdateStateFulfillingNeeds();
					break;
				case BehaviorJanitorState.FillingFreeTime:
					UpdateStateFillingFreeTime(deltaTime);
					break;

				// Active cleaning
				case BehaviorJanitorState.Cleaning:
					UpdateStateCleaning(deltaTime);
					break;

				// Get a cart
				case BehaviorJanitorState.WalkingToCart:
					UpdateStateWalkingToCart();
					break;
				case BehaviorJanitorState.WalkingToCartToNextRoom:
					UpdateStateWalkingToCartToNextRoom();
					break;
				case BehaviorJanitorState.WalkingToNextRoom:
					UpdateStateWalkingToNextRoom();
					break;

				// Return cart
				case BehaviorJanitorState.GoingToReturnCart:
					UpdateStateGoingToReturnCart();
					break;
				case BehaviorJanitorState.ReturningCart:
					UpdateStateReturningCart();
					break;

				// Idle sitting at admin's office.
				case BehaviorJanitorState.AdminIdle:
					UpdateStateAdminIdle(deltaTime);
					break;
				case BehaviorJanitorState.OverridenByProcedureScript:
					// Do nothing.
					break;

				case BehaviorJanitorState.Training:
					UpdateTraining();
					break;
			}

			if (isActive)
			{
				Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame = true;
			}
		}

		private void UpdateStateAtHome()
		{
			GetComponent<EmployeeComponent>().CheckNoWorkplaceAtHome();

			// Work resumes only when the current shift is this janitor's and the department is
			// open. Otherwise only the 30 second mood refresh at the end runs.
			if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift && !GetDepartment().IsClosed())
			{
				// Don't take lunch break during night shift
				if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT)
				{
					m_state.m_hadLunch = true;
				}

				// Admins go straight to their workplace
				GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
				if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
				{
					GoToWorkPlace();
					return;
				}

				// m_finished is set by GoHome and cleared by the hospital open/close callbacks for
				// the matching shift. An unfinished janitor therefore starts a fresh shift: mood
				// is reset and it enters Walking, which moves on to Cleaning once the walk
				// component is idle.
				if (!m_state.m_finished)
				{
					this.GetComponent<MoodComponent>().Reset(-1.0f);
					SwitchState(BehaviorJanitorState.Walking);
					return;
				}

				// When going to work, quickly finish any reservation based leftover work from last shift.
				if (m_state.m_timeInState > 30.0f)
				{
					// A finished janitor who is still on shift first waits over 30 seconds. It
					// then looks for a dirty tile with threshold 25 in any unreserved room on any
					// floor, and failing that for a nearby indoor tile with threshold 50. Entering
					// Cleaning lets SelectNextAction pick the real target.
					Vector3i tile = MapScriptInterface.Instance.FindDirtiestTileInAnyUnreservedRoomAnyFloor(GetDepartment(), 25);
					if (tile.m_x != 0 || tile.m_y != 0)
					{
						this.GetComponent<MoodComponent>().Reset(-1.0f);
						SwitchState(BehaviorJanitorState.Cleaning);
						return;
					}
					if (TryToSelectIndoorTile(50))
					{
						return;
					}
				}
			}
			// Every 30 seconds spent waiting here, mood is reset with 10 and the timer restarts.
			// The leftover-work search above therefore runs at most once per 30 second window.
			if (m_state.m_timeInState > 30.0f)
			{
				this.GetComponent<MoodComponent>().Reset(10.0f);
				m_state.m_timeInState = 0.0f;
			}
		}

		/// <summary>
		/// Waits for the walk to the spawn point to end, then parks the janitor in AtHome, or in
		/// FiredAtHome if dismissed; IsHidden reports both as hidden.
		/// </summary>
		private void UpdateStateGoingHome()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (GetComponent<EmployeeComponent>().IsFired())
				{
					SwitchState(BehaviorJanitorState.FiredAtHome);
				}
				else
				{
					GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
					SwitchState(BehaviorJanitorState.AtHome);
				}
			}
		}

		/// <summary>
		/// Runs on arrival after GoToWorkPlace or AddToHospital. Admin janitors turn the desk light
		/// and screen frame on, refresh their modifiers and home room, and settle into AdminIdle.
		/// Floor janitors claim a cart and walk to it; if there is no cart they still enter
		/// WalkingToCart, with no new destination.
		/// </summary>
		private void UpdateStateGoingToWorkplace()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
				if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
				{
					TileObject deskTile = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
					if (deskTile != null)
					{
						deskTile.SetLightEnabled(true);
						// Switch to computer on
						deskTile.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
					}

					EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
					employeeComponent.CheckChiefNodiagnoseDepartment();
					employeeComponent.CheckRoomSatisfactionBonuses();
					employeeComponent.CheckMoodModifiers(IsBookmarked());
					employeeComponent.CheckBossModifiers();
					employeeComponent.UpdateHomeRoom();

					SwitchState(BehaviorJanitorState.AdminIdle);
				}
				else
				{
					FindCart();
					GetComponent<EmployeeComponent>().CheckChiefNodiagnoseDepartment();
					if (m_state.m_cart != null)
					{
						GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().GetDefaultUsePosition(), m_state.m_cart.GetEntity().GetFloorIndex());
					}
					SwitchState(BehaviorJanitorState.WalkingToCart);
				}
				// Clothes are reverted on arrival in both branches.
				GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
			}
		}

		/// <summary>
		/// On reaching a tile or object chosen by the TryToSelect methods, plays the matching sound
		/// or animation and enters Cleaning, where the work is applied after the wait. A fired
		/// janitor or a closed department abandons the target and returns the cart. Walking time
		/// also counts toward the break check in SelectNextAction.
		/// </summary>
		private void UpdateStateWalking(float deltaTime)
		{
			m_state.m_workingTime += deltaTime;
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (GetComponent<EmployeeComponent>().IsFired() || GetDepartment().IsClosed())
				{
					GoReturnCart();
					return;
				}
				else
				{
					if (m_state.m_object != null)
					{
						// Plays SFX
						GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_GENERIC_REPAIR", SoundEventCategory.SFX);
						GetComponent<AnimModelComponent>().PlayAnimation("stand_glassware_use_idle");
					}
					else
					{
						GetComponent<AnimModelComponent>().PlayAnimation("stand_mop");
					}
					SwitchState(BehaviorJanitorState.Cleaning);
				}
			}
		}
	
		/// <summary>
		/// Waits for the procedure started by CheckNeeds or the lunch check. Training is tried
		/// first unless the janitor is fired. Then admins return to the desk, fired janitors or
		/// closed departments return the cart, and everyone else goes back to Cleaning, whose wait
		/// ends in SelectNextAction.
		/// </summary>
		private void UpdateStateFulfillingNeeds()
		{
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
				if (!GetComponent<EmployeeComponent>().IsFired() && GetComponent<EmployeeComponent>().ShouldGoToTraining() &&
					GetComponent<EmployeeComponent>().GoToTraining(this.GetComponent<ProcedureComponent>()))
				{
					SwitchState(BehaviorJanitorState.Training);
					return;
				}
				else if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
				{
					GoToWorkPlace();
					return;
				}
				else if (GetComponent<EmployeeComponent>().IsFired() || GetDepartment().IsClosed())
				{
					GoReturnCart();
					return;
				}

				SwitchState(BehaviorJanitorState.Cleaning);
			}
		}

		/// <summary>
		/// Same exits as after needs, but following a free time procedure from CheckFreetime, and
		/// with no training option.
		/// </summary>
		private void UpdateStateFillingFreeTime(float deltaTime)
		{
			
			if(!GetComponent<ProcedureComponent>().IsBusy())
			{
				GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
				if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
				{
					GoToWorkPlace();
					return;
				}
				else if (GetComponent<EmployeeComponent>().IsFired() || GetDepartment().IsClosed())
				{
					GoReturnCart();
					return;
				}
				SwitchState(BehaviorJanitorState.Cleaning);
			}
		}

		/// <summary>
		/// The janitor stands for 1 second plus m_cleaningTime before SelectNextAction applies the
		/// clean or repair. For example, a cleaning time of 6 gives a 7 second wait.
		/// </summary>
		private void UpdateStateCleaning(float deltaTime)
		{
			m_state.m_workingTime += deltaTime;
			if (m_state.m_timeInState > 1f + m_state.m_cleaningTime)
			{
				SelectNextAction();
			}
		}

		/// <summary>
		/// Finishes the current job and chooses the next one. It is the single decision point that
		/// floor janitors return to after every wait in Cleaning.
		/// </summary>
		private void SelectNextAction()
		{
			// Without a home room, or as an admin janitor, there is no floor work, so the cart
			// goes back.
			if (GetComponent<EmployeeComponent>().m_state.m_homeRoom == null)
			{
				GoReturnCart();
				return;
			}
			GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
			if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
			{
				GoReturnCart();
				return;
			}

			// The job is completed here, after the wait. A reserved object is repaired and
			// released; otherwise the tile under the janitor is cleaned and counted in the
			// statistics.
			if (m_state.m_object != null)
			{
				m_state.m_object.GetEntity().Repair();
				FreeObject();
			}
			else
			{
				PlayerStatistics.Instance.IncrementStatistic("STAT_TILES_CLEAN", 1);
				MapScriptInterface.Instance.CleanTile(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
			}

			// Once the shift has changed, every reservation is released, the cart is returned, and
			// the lunch and break flags are cleared for the next shift.
			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift)
			{
				FreeObject();
				FreeRoom();
				FreeTile();
				GoReturnCart();
				m_state.m_hadLunch = false;
				m_state.m_hadBreak = false;
			}
			else
			{
				// Any reserved indoor tile is released before searching again.
				FreeTile();
				if (GetComponent<EmployeeComponent>().ShouldGoToTraining())
				{
					// A janitor due for training first returns a cart that is placed on the map;
					// training starts here only when no placed cart is out.
					if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_position != Vector2i.ZERO_VECTOR)
					{
						GoReturnCart();
						return;
					}
					if (GetComponent<EmployeeComponent>().GoToTraining(this.GetComponent<ProcedureComponent>()))
					{
						SwitchState(BehaviorJanitorState.Training);
						return;
					}
				}


				// A janitor without a cart tries to claim one again before choosing work.
				if (m_state.m_cart == null)
				{
					FindCart();
				}

				// Put himself on break
				GameDBTweakableFloat breakTimeTweakable = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_JANITOR_BREAK_TIME_HOURS");
				// If the tweakable is missing, the break time falls back to 2 in-game hours. Once
				// m_workingTime exceeds that, in real seconds, and a needs procedure actually
				// starts, the counter restarts.
				float breakTimeHours = breakTimeTweakable == null ? 2.0f : breakTimeTweakable.Value;
				if (m_state.m_workingTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(breakTimeHours) && CheckNeeds())
				{
					SwitchState(BehaviorJanitorState.FulfillingNeeds);
					m_state.m_workingTime = 0.0f;
					return;
				}

				// Check new cleaning options
				bool found = TryToSelectTileInCurrentRoom();
				if (!found)
				{
					if (CheckNeeds())
					{
						SwitchState(BehaviorJanitorState.FulfillingNeeds);
						return;
					}

					found = TryToSelectObjectDueForMaintenance() || TryToSelectTileInARoom();
					if (!found)
					{
						if (!m_state.m_hadBreak && CheckFreetime())
						{
							SwitchState(BehaviorJanitorState.FillingFreeTime);
							return;
						}
						found = TryToSelectIndoorTile(10);
						if (!found)
						{
							FreeObject();
							FreeRoom();
							FreeTile();
							GoReturnCart();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes straight through for one frame to WalkingToCartToNextRoom, which waits for the
		/// walk set up before.
		/// </summary>
		private void UpdateStateWalkingToCart()
		{
			SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
		}

		/// <summary>
		/// Runs once the janitor has reached the cart, or is standing still if no walk was set. It
		/// chooses where to take the cart for the reserved room.
		/// </summary>
		private void UpdateStateWalkingToCartToNextRoom()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");

				// Room satisfaction bonuses and mood modifiers are refreshed only when the janitor
				// stands in its home room.
				if (MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex()) == GetComponent<EmployeeComponent>().m_state.m_homeRoom)
				{
					GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
					GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());
				}

				// Without a reserved room, as after UpdateStateGoingToWorkplace, SelectNextAction
				// chooses the first job.
				if (m_state.m_room == null)
				{
					SelectNextAction();
					return;
				}

				// First cleaning operation
				Vector2i newTile = MapScriptInterface.Instance.FindClosest3x3Area(GetComponent<WalkComponent>().GetCurrentTile(), m_state.m_room.GetEntity());
				// fallback to worst
				if (newTile == Vector2i.ZERO_VECTOR || m_state.m_cart == null)
				{
					// If no 3x3 spot is found, or there is no cart, the janitor walks alone to the
					// room's dirtiest tile (threshold 15) and marks the cart unavailable. A room
					// with no such tile is dropped and the next action is chosen.
					newTile = MapScriptInterface.Instance.FindDirtiestTileInARoom(m_state.m_room.GetEntity(), false, 15);
					if (newTile == Vector2i.ZERO_VECTOR)
					{
						m_state.m_room = null;
						SelectNextAction();
						return;
					}
					GetComponent<WalkComponent>().SetDestination(newTile, m_state.m_room.GetEntity().GetFloorIndex());
					m_state.m_cartAvailable = false;
				}
				else
				{
					// Otherwise the cart is picked up and attached so it travels with the janitor.
					// While attached, animations use the push variants and the door and look-ahead
					// distances grow to 2.
					MapScriptInterface.Instance.PickUpObject(m_state.m_cart.GetEntity());
					m_state.m_cart.GetEntity().SetAttachedToCharacter(true);
					GetComponent<WalkComponent>().SetDestination(newTile, m_state.m_room.GetEntity().GetFloorIndex());
					m_state.m_cartAvailable = true;
				}
				SwitchState(BehaviorJanitorState.WalkingToNextRoom);
			}
		}

		private void UpdateStateWalkingToNextRoom()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null &&  m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
				{
					// The attached cart is set down on the janitor's current tile on arrival.
					m_state.m_cart.GetEntity().StopSounds();
					if (MapScriptInterface.Instance.MoveObject(m_state.m_cart.GetEntity(), GetComponent<WalkComponent>().GetCurrentTile()))
					{
						m_state.m_cart.GetEntity().SetAttachedToCharacter(false);
					}
					else
					{
						// Delete cart if there's no room to put it, weird.
						Hospital.Instance.m_floors[m_state.m_cart.GetEntity().GetFloorIndex()].m_movingObjects.Remove(m_state.m_cart.GetEntity());
						m_state.m_cart.GetEntity().m_state.m_department.GetEntity().RemoveObject(m_state.m_cart.GetEntity());
						m_state.m_cart.GetEntity().Destroy();
						m_state.m_cart = null;
					}
				}

				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");

				SwitchState(BehaviorJanitorState.Cleaning);
				// Set after SwitchState, which zeroes the timer, so UpdateStateCleaning's wait has
				// already passed. On the next frame SelectNextAction cleans the arrival tile and
				// picks the next target.
				m_state.m_timeInState = 100000.0f;
			}
		}

		/// <summary>
		/// On reaching the placed cart, picks it up and heads for the home tile stored by FindCart.
		/// GoReturnCart only enters this state when the cart exists and has a nonzero position.
		/// </summary>
		private void UpdateStateGoingToReturnCart()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				MapScriptInterface.Instance.PickUpObject(m_state.m_cart.GetEntity());
				m_state.m_cart.GetEntity().SetAttachedToCharacter(true);
				GetComponent<WalkComponent>().SetDestination(m_state.m_cartHomeTile, m_state.m_cartHomeFloorIndex);
				SwitchState(BehaviorJanitorState.ReturningCart);
			}
		}

		/// <summary>
		/// Sets the cart down on its home tile with its original orientation. If it cannot be
		/// placed there, it is removed from the floor's moving objects and from its department,
		/// then destroyed. Afterwards the janitor tries training, then looks for a workplace if it
		/// has none, then goes to the desk or home.
		/// </summary>
		private void UpdateStateReturningCart()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				m_state.m_cart.GetEntity().User = null;
				m_state.m_cart.GetEntity().SetAttachedToCharacter(false);
				m_state.m_cart.GetEntity().StopSounds();

				bool moveSucceeded = false;

				if (MapScriptInterface.Instance.MoveObject(m_state.m_cart.GetEntity(), m_state.m_cartHomeTile))
				{
					m_state.m_cart.GetEntity().Orientation = m_state.m_cartHomeOrientation;
				}
				else
				{
					// Delete cart if there's no room to put back
					moveSucceeded = true;
				}

				m_state.m_cart.GetEntity().StopSounds();

				if(moveSucceeded)
				{
					Hospital.Instance.m_floors[m_state.m_cart.GetEntity().GetFloorIndex()].m_movingObjects.Remove(m_state.m_cart.GetEntity());
					m_state.m_cart.GetEntity().m_state.m_department.GetEntity().RemoveObject(m_state.m_cart.GetEntity());

					m_state.m_cart.GetEntity().Destroy();
				}

				GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
				GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());

				m_state.m_cart = null;


				// Check training
				if (GetComponent<EmployeeComponent>().ShouldGoToTraining() &&
					GetComponent<EmployeeComponent>().GoToTraining(this.GetComponent<ProcedureComponent>()))
				{
					SwitchState(BehaviorJanitorState.Training);
					return;
				}

				// A janitor without a home room tries FindWorkplace and goes there if one is
				// found. Otherwise a janitor who is not fired raises the no-workspace
				// notification, and control falls through to the choice below.
				if (GetComponent<EmployeeComponent>().m_state.m_homeRoom == null)
				{
					GetComponent<EmployeeComponent>().FindWorkplace();
					if (GetComponent<EmployeeComponent>().m_state.m_homeRoom != null)
					{
						SwitchState(BehaviorJanitorState.GoingToWorkplace);
						return;
					}
					else
					{
						if (!GetComponent<EmployeeComponent>().IsFired())
						{
							NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WORKSPACE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0);
						}
					}
				}

				GameDBRoomType homeRoomType = GetComponent<EmployeeComponent>().GetHomeRoomType();
				if (homeRoomType != null && homeRoomType.HasTag("janitor_admin_workplace"))
				{
					GoToWorkPlace();
				}
				else
				{
					GoHome();
				}
			}
		}

		private void UpdateStateAdminIdle(float deltaTime)
		{
			// Zero or negative frame time returns at once, so idle time and the desk checks do not
			// advance.
			if (deltaTime <= 0)
			{
				return;
			}

			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			m_state.m_idleTime += deltaTime;
			// Ends the shift if the shift has changed, the janitor is fired, the department is
			// closed, or it has gone too long without a workspace. It then walks to a random spawn
			// point on floor 0 and switches the desk off.
			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift || employeeComponent.IsFired() || GetDepartment().m_departmentPersistentData.m_closed || employeeComponent.m_state.m_noWorkSpaceForLongTime)
			{
				// Go home
				GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
				SwitchState(BehaviorJanitorState.GoingHome);

				// Switch to computer off
				TileObject deskTile = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
				if (deskTile != null)
				{
					deskTile.SetLightEnabled(false);
					deskTile.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}

				m_state.m_hadLunch = false;

				if (employeeComponent.IsFired())
				{
					// Reset for rehire
					employeeComponent.ResetWorkspace(false);
				}
				employeeComponent.ResetNoWorkSpaceFlags();
			}
			else
			{
				// Go to training
				if (employeeComponent.ShouldGoToTraining())
				{
					// When training is due, pending needs are served first; otherwise training
					// starts if GoToTraining succeeds.
					if (CheckNeeds())
					{
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						SwitchState(BehaviorJanitorState.FulfillingNeeds);
						return;
					}
					else if (employeeComponent.GoToTraining(GetComponent<ProcedureComponent>()))
					{
						SwitchState(BehaviorJanitorState.Training);
						return;
					}
				}

				// The speech bubble is hidden unless the home room is a common room.
				if (employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
				{
					GetComponent<SpeechComponent>().HideBubble();
				}

				if (employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null)
				{
					// Janitor performing admin work
					employeeComponent.FindWorkplace();
					// FindWorkplace runs every frame before the position check. If the janitor is
					// away from its chair or workplace tile, it is sent back through
					// GoToWorkPlace.
					if (!IsAtWorkplace(employeeComponent))
					{
						GoToWorkPlace();
					}
					else
					{

						// The desk checks below run once the timer passes 2 seconds and then reset
						// it, so they repeat about every 2 seconds rather than every frame.
						if (m_state.m_timeInState > 2.0f)
						{
							// Switch to computer on
							if (!m_state.m_usingComputer && employeeComponent.m_state.m_workDesk.GetEntity() != null)
							{
								employeeComponent.m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							}

							// The sit-at-computer animation is queued only once. m_usingComputer
							// stays true until GoToWorkPlace or CancelUsingComputer clears it.
							if (!m_state.m_usingComputer && employeeComponent.GetWorkChair() != null && IsAtWorkplace(employeeComponent))
							{
								GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in");
								GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true);
								m_state.m_usingComputer = true;
							}

							// Check lunch
							if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) && !m_state.m_hadLunch)
							{
								// Lunch uses the prefer-department equipment rule. When it starts,
								// computer use stops and the janitor counts as fulfilling needs.
								GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
								if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE)
								{
									GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
									m_state.m_hadLunch = true;

									CancelUsingComputer();
									m_entity.GetComponent<SpeechComponent>().HideBubble();
									SwitchState(BehaviorJanitorState.FulfillingNeeds);
									return;
								}
							}

							// Check needs
							if (CheckNeeds())
							{
								CancelUsingComputer();
								SwitchState(BehaviorJanitorState.FulfillingNeeds);

							}
							// Check free time
							else if (m_state.m_idleTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2.0f) && CheckFreetime())
							{
								SwitchState(BehaviorJanitorState.FillingFreeTime);
							}

							m_state.m_timeInState = 0.0f;
						}
					}
				}
				// Go back to original position where he stopped cleaning, or go to commonroom if hes missing.
				else if (employeeComponent.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR)
				{
					// With no home room but a workplace position, the room under the janitor's
					// current tile becomes its home room. Outside any room, the workspace is reset
					// and the janitor goes to the common room.
					Room tempRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
					if (tempRoom != null)
					{
						employeeComponent.m_state.m_homeRoom = tempRoom;
						employeeComponent.FindWorkplace();
						GoToWorkPlace();
					}
					else
					{
						employeeComponent.ResetWorkspace();
						employeeComponent.GoToCommonRoom();
					}
				}
				else
				{
					// With neither, the janitor walks to a random free spot in a valid common room
					// of its department and re-enters through GoingToWorkplace. If there is no
					// such room or spot, it stays in AdminIdle and tries again next frame.
					GameDBRoomType commonRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
					Room room = MapScriptInterface.Instance.FindValidRoomWithType(commonRoom, GetDepartment());
					if (room != null)
					{
						Vector2i pos = MapScriptInterface.Instance.GetRandomFreePosition(room, GetAccessRights());
						if (pos != Vector2i.ZERO_VECTOR)
						{
							GetComponent<WalkComponent>().SetDestination(pos, room.GetFloorIndex());
							SwitchState(BehaviorJanitorState.GoingToWorkplace);
						}
					}
				}

			}
		}

		#endregion

		#region Action logic

		/// <summary>
		/// Sends the janitor to a random spawn point on floor 0 and marks the shift finished.
		/// UpdateStateAtHome reads this flag and does not start a new shift until the open/close
		/// callback clears it.
		/// </summary>
		private void GoHome()
		{
			GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);

			m_state.m_finished = true;
			SwitchState(BehaviorJanitorState.GoingHome);
		}

		private void GoReturnCart()
		{
			// The cart is walked back only if it still exists and has a nonzero position;
			// otherwise the janitor goes straight home.
			if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_position != Vector2i.ZERO_VECTOR)
			{
				GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().m_state.m_position, m_state.m_cart.GetEntity().GetFloorIndex());
				SwitchState(BehaviorJanitorState.GoingToReturnCart);
			}
			else
			{
				GoHome();
			}
		}

		private void FreeObject()
		{
			// Releases the object reserved for repair by clearing its User.
			if (m_state.m_object != null)
			{
				m_state.m_object.GetEntity().User = null;
				m_state.m_object = null;
			}
		}

		private void FreeRoom()
		{
			// Releases the room reservation; if the room's entity is gone, m_room is left as it
			// is.
			if (m_state.m_room != null && m_state.m_room.GetEntity() != null)
			{
				m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				m_state.m_room = null;
			}
		}

		private void FreeTile()
		{
			// Frees the tile claimed by TryToSelectIndoorTile, on the janitor's current floor, and
			// records that none is held.
			if (m_state.m_reservedTile != Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.FreeTile(m_state.m_reservedTile, GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedTile = Vector2i.ZERO_VECTOR;
			}
		}

		/// <summary>
		/// Claims the closest free object due for maintenance, walks to its use position and sets
		/// the repair time; SelectNextAction repairs it after the wait.
		/// </summary>
		private bool TryToSelectObjectDueForMaintenance()
		{
			TileObject closestMaintenanceTile = MapScriptInterface.Instance.FindClosestFreeObjectForMaintenance(GetComponent<WalkComponent>().GetCurrentTile());

			if (closestMaintenanceTile != null)
			{
				m_state.m_object = closestMaintenanceTile;
				m_state.m_object.GetEntity().User = m_entity;
				GetComponent<WalkComponent>().SetDestination(closestMaintenanceTile.GetDefaultUsePosition(), closestMaintenanceTile.GetFloorIndex());
				SwitchState(BehaviorJanitorState.Walking);
				UpdateRepairTime();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks on any floor for a dirty tile with threshold 15, first in rooms matching this
		/// janitor's assignment, then in any unreserved room. The found room is reserved for this
		/// janitor before it goes to the cart.
		/// </summary>
		private bool TryToSelectTileInARoom()
		{
			Vector3i nextTile = MapScriptInterface.Instance.FindDirtiestTileInRoomWithMatchingAssignmentAnyFloor(this, GetDepartment(), 15);

			if (nextTile.m_x == 0 && nextTile.m_y == 0)
			{
				nextTile = MapScriptInterface.Instance.FindDirtiestTileInAnyUnreservedRoomAnyFloor(GetDepartment(), 15);
			}
			
			if (nextTile.m_x != 0 || nextTile.m_y != 0)
			{
				Vector2i newTile = new Vector2i(nextTile.m_x, nextTile.m_y);
				// Blood takes 10 instead of 1, and having no cart doubles the time; for example,
				// blood without a cart gives 10 × 2 = 20.
				m_state.m_cleaningTime = ((MapScriptInterface.Instance.GetDirtType(newTile, nextTile.m_z) == DirtType.BLOOD) ? 10.0f : 1.0f) * (m_state.m_cartAvailable ? 1.0f : 2.0f);

				EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
				if (employeeComponent.m_state.m_workDesk == null)
				{
					employeeComponent.FindWorkplace();
				}

				// Cart was probably destroyed.
				if (m_state.m_cart != null && !m_state.m_cart.CheckEntity())
				{
					m_state.m_cart = null;
					m_entity.LogWarning("Cleared broken cart.");
				}

				// Reserve room and get cart
				m_state.m_room = MapScriptInterface.Instance.GetRoomAt(newTile, nextTile.m_z);
				m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this.m_entity;

				if (m_state.m_cart != null)
				{
					// Move cart close by
					if ((m_state.m_cart.GetEntity().m_state.m_position - GetComponent<WalkComponent>().GetCurrentTile()).LengthSquared() > 1)
					{
						GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().GetDefaultUsePosition(), m_state.m_cart.GetEntity().GetFloorIndex());
						SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
						return true;
					}
				}
				SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
				return true;
			}
			return false;
		}

		private bool TryToSelectTileInCurrentRoom()
		{
			// Priority managed by lower level functions, this is just here for room reservation.
			if (m_state.m_forceTileSelection)
			{
				// After an assignment change, releases this janitor's reservation once and reports
				// nothing found. SelectNextAction then falls through to the assignment-aware room
				// search.
				if (m_state.m_room != null && m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter == m_entity)
				{
					m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				}
				m_state.m_forceTileSelection = false;
				return false;
			}

			if (m_state.m_room == null)
			{
				return false;
			}
			if (m_state.m_room.GetEntity() == null)
			{
				return false;
			}

			float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_EFFICIENCY");
			// Efficiency skill 2 or below picks the dirtiest tile with threshold 15; a higher
			// skill picks the dirty tile closest to the janitor.
			Vector2i newTile = skillLevel <= 2 ? MapScriptInterface.Instance.FindDirtiestTileInARoom(m_state.m_room.GetEntity(), false, 15) :
				MapScriptInterface.Instance.FindClosestDirtyTileInARoom(m_state.m_room.GetEntity(), GetComponent<WalkComponent>().GetCurrentTile());

			m_state.m_cleaningTime = MapScriptInterface.Instance.GetDirtType(newTile, m_state.m_room.GetEntity().GetFloorIndex()) == DirtType.BLOOD ? 10.0f : 1.0f;

			// An empty room counts as finished: efficiency and dexterity skill points are awarded
			// from the tweakables, and the room reservation is released.
			if (newTile == Vector2i.ZERO_VECTOR)
			{
				GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_JANITOR_QUALIF_EFFICIENCY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value);
				GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_JANITOR_QUALIF_DEXTERITY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_JANITOR_DEXTERITY_SKILL_POINTS").Value);
				FreeRoom();
				return false;
			}

			GetComponent<WalkComponent>().SetDestination(newTile, m_state.m_room.GetEntity().GetFloorIndex());
			SwitchState(BehaviorJanitorState.Walking);
			// The wait in Cleaning uses the time computed by UpdateCleaningTime.
			UpdateCleaningTime();
			return true;
		}

		/// <summary>
		/// Claims the nearest dirty indoor tile on the current floor above the given threshold. It
		/// is recorded in m_reservedTile so FreeTile can release it.
		/// </summary>
		private bool TryToSelectIndoorTile(int threshold = 10)
		{
			Vector2i indoorTile = MapScriptInterface.Instance.FindClosestDirtyIndoorsTile(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(), threshold);

			if (indoorTile == Vector2i.ZERO_VECTOR)
			{
				return false;
			}
			else
			{
				MapScriptInterface.Instance.ReserveTile(indoorTile, m_entity, GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedTile = indoorTile;
				m_state.m_cleaningTime = (MapScriptInterface.Instance.GetDirtType(indoorTile, GetComponent<WalkComponent>().GetFloorIndex()) == DirtType.BLOOD) ? 10.0f : 1.0f;
				GetComponent<WalkComponent>().SetDestination(indoorTile, GetComponent<WalkComponent>().GetFloorIndex());
				SwitchState(BehaviorJanitorState.Walking);
				UpdateCleaningTime();
				return true;
			}
		}

		/// <summary>
		/// Starts at most one procedure and returns true if it did. During the lunch schedule, an
		/// untaken lunch comes first, preferring the department when training is due. After that,
		/// needs are checked from most critical down, and the first one above 50 with an available
		/// staff-only procedure on the same floor is started.
		/// </summary>
		private bool CheckNeeds()
		{
			// Check lunch
			if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) && !m_state.m_hadLunch)
			{
				GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
				EquipmentListRules rules = GetComponent<EmployeeComponent>().ShouldGoToTraining() ? EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT : EquipmentListRules.ONLY_FREE_SAME_FLOOR;
				if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(), AccessRights.STAFF, rules) == ProcedureSceneAvailability.AVAILABLE)
				{
					GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), AccessRights.STAFF, rules);
					m_state.m_hadLunch = true;
					return true;
				}
			}

			List<Need> needs = this.GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
			foreach (Need need in needs)
			{
				// Only meet hunger / bathroom needs when above a threshold
				if (need.m_currentValue > 50.0f && GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity, GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(), AccessRights.STAFF_ONLY, EquipmentListRules.ONLY_FREE_SAME_FLOOR) == ProcedureSceneAvailability.AVAILABLE)
				{
					GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity, GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(), AccessRights.STAFF_ONLY, EquipmentListRules.ONLY_FREE_SAME_FLOOR);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Clears the using-computer flag so AdminIdle queues the sit animation again, and forces
		/// the desk to animation frame 1.
		/// </summary>
		public void CancelUsingComputer()
		{
			m_state.m_usingComputer = false;
			if (GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
			{
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			}
		}

		/// <summary>
		/// Janitors with the hard worker perk never take free time. Others start the free time
		/// procedure when it is available and not disabled in debug settings, marking the break as
		/// taken and restarting the idle timer.
		/// </summary>
		private bool CheckFreetime()
		{
			if (!GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER"))
			{
				GameDBProcedure freeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
				if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(freeTimeProcedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
				{
					GetComponent<ProcedureComponent>().StartProcedure(freeTimeProcedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
					m_state.m_hadBreak = true;
					m_state.m_idleTime = 0.0f;
					return true;
				}
			}
			return false;
		}

		private void UpdateRepairTime()
		{
			// Repair time drops by 4 seconds per dexterity level from 30; for example, level 5
			// gives 10 seconds.
			float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_DEXTERITY");
			m_state.m_cleaningTime = 30.0f - skillLevel * 4.0f;
		}

		private void UpdateCleaningTime()
		{
			// The base time is 8 minus efficiency skill, divided by 1.5 with the chemist perk,
			// which is revealed if hidden. For example, skill 2 gives 6, or 4 with the perk.
			float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_EFFICIENCY");
			if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_CHEMIST"))
			{
				if (GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_CHEMIST"))
				{
					GetComponent<PerkComponent>().RevealPerk("PERK_CHEMIST", m_state.m_bookmarked);
				}
				m_state.m_cleaningTime = (8.0f - skillLevel) / 1.5f;
			}
			else
			{
				m_state.m_cleaningTime = 8.0f - skillLevel;
			}

			// Pathology counts as enabled when the tweakable entry exists, whatever its value.
			bool pathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
			if (pathologyEnabled)
			{
				Department admin = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
				GameDBRoomType janitorAdmin = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_JANITOR_ADMIN");
				if (admin != null)
				{
					// Only the highest level among administrative employees whose home room is the
					// janitor admin room counts. If there are none, bestLevel stays 0 and the
					// divisor is 1.
					float bestLevel = 0.0f;
					foreach (EntityIDPointer<Entity> admMember in admin.m_departmentPersistentData.m_civilianEmployees)
					{
						EmployeeComponent employeeComponent = admMember.GetEntity().GetComponent<EmployeeComponent>();
						GameDBRoomType homeRoom = employeeComponent.GetHomeRoomType();
						if (homeRoom == janitorAdmin && employeeComponent.m_state.m_level > bestLevel)
						{
							bestLevel = employeeComponent.m_state.m_level;
						}
					}
					// For example, level 3 with a 30 percent tweakable gives 1 + 3 × 0.333 × 0.01
					// × 30 ≈ 1.30, so a 6 second time drops to about 4.62.
					m_state.m_cleaningTime /= (1.0f + bestLevel * 0.333f * 0.01f * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_JANITOR_MANAGER_CLEANING_BONUS_PERCENT").Value);
				}
			}
		}

		/// <summary>
		/// Sends the janitor to its work chair unless it is already sitting on or walking to it.
		/// Failing that, it goes to the desk's use position if more than 0.25 away, or else to the
		/// workplace tile. In every case it clears computer use and enters GoingToWorkplace.
		/// </summary>
		public void GoToWorkPlace()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if (employeeComponent.GetWorkChair() != null)
			{
				TileObject workChair = employeeComponent.GetWorkChair();
				WalkComponent walkComponent = GetComponent<WalkComponent>();
				if (!walkComponent.IsSittingOn(workChair) && !walkComponent.IsWalkingTo(workChair))
				{
					GetComponent<WalkComponent>().GoSit(workChair);
				}
			}

			else if (GetWorkDesk() != null)
			{
				Vector2f deskPos = GetWorkDesk().GetDefaultUsePosition();
				if (deskPos.subtract(GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25f)
				{
					GetComponent<WalkComponent>().SetDestination(deskPos, GetWorkDesk().GetFloorIndex());
				}
			}
			else if(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile())
			{
				GetComponent<WalkComponent>().SetDestination(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
			}

			m_state.m_usingComputer = false;
			SwitchState(BehaviorJanitorState.GoingToWorkplace);
		}

		/// <summary>
		/// With a chair, only sitting on it counts as being at the workplace; otherwise the janitor
		/// must stand on the workplace tile.
		/// </summary>
		public bool IsAtWorkplace(EmployeeComponent employeeComponent)
		{

			if (employeeComponent.GetWorkChair() != null)
			{
				return this.GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
			}
			if (employeeComponent.m_state.m_workPlacePosition == this.GetComponent<WalkComponent>().GetCurrentTile())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Links janitor and room in both directions. Reselection is forced only when the janitor
		/// is newly added to the room's list, so TryToSelectTileInCurrentRoom drops its current
		/// room on the next pick.
		/// </summary>
		public void AddAssignedRoom(Room room)
		{
			if (!m_state.m_assignedRooms.Contains(room))
			{
				m_state.m_assignedRooms.Add(room);
				if (!room.m_roomPersistentData.m_assignedJanitors.Contains(m_entity))
				{
					room.m_roomPersistentData.m_assignedJanitors.Add(m_entity);
					m_state.m_forceTileSelection = true;
				}
			}
		}

		/// <summary>
		/// Removes this janitor from every assigned room that still exists, then empties its own
		/// list.
		/// </summary>
		public void ResetAssignedRooms()
		{
			foreach (EntityIDPointer<Room> pointer in m_state.m_assignedRooms)
			{
				if (pointer.GetEntity() != null)
				{
					pointer.GetEntity().m_roomPersistentData.m_assignedJanitors.Remove(m_entity);
				}
			}
			m_state.m_assignedRooms.Clear();
		}

		#endregion
		#region Interaction checks

		/// <summary>
		/// Procedure script messages set the state directly, without SwitchState, so the timer
		/// keeps running, and ending an override always resumes in AdminIdle. Need-reduction
		/// messages pass their main parameter to the named need.
		/// </summary>
		public override void ReceiveMessage(Message message)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Received message " + message.m_messageID);
			}
			if (message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_janitorState = BehaviorJanitorState.OverridenByProcedureScript;
				return;
			}
			if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_janitorState = BehaviorJanitorState.AdminIdle;
				return;
			}

			if (message.m_messageID == Messages.BLADDER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
				return;
			}

			if (message.m_messageID == Messages.HUNGER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
				return;
			}
		}

		public override bool IsFree()
		{
			// Free for general use when neither fired nor due for training.
			return !GetComponent<EmployeeComponent>().IsFired() && !GetComponent<EmployeeComponent>().ShouldGoToTraining();
		}

		public override bool IsFree(Entity patient)
		{
			// Available to a visitor only while idling at the desk and not already serving someone
			// else.
			return 
				m_state.m_janitorState == BehaviorJanitorState.AdminIdle &&
				(m_state.m_currentVisitor == null || m_state.m_currentVisitor.GetEntity() == patient) &&
				!GetComponent<EmployeeComponent>().IsFired() && !GetComponent<EmployeeComponent>().ShouldGoToTraining();
		}

		public override bool IsHidden()
		{
			// Hidden while at home, including after being fired.
			return m_state.m_janitorState == BehaviorJanitorState.AtHome || m_state.m_janitorState == BehaviorJanitorState.FiredAtHome;
		}

		public void UpdateTraining()
		{
			// Per-frame training step. When the employee component reports training finished, the
			// janitor resumes in AdminIdle, which routes it by its home room and workplace.
			if (GetComponent<EmployeeComponent>().UpdateTraining(GetComponent<ProcedureComponent>()))
			{
				SwitchState(BehaviorJanitorState.AdminIdle);
			}
		}

		public override int GetDoorOpeningDistance()
		{
			// Pushing an attached cart raises the door-opening distance from 1 to 2.
			if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null &&  m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
			{
				return 2;
			}
			return 1;
		}

		public override int GetLookAheadDistance()
		{
			// Same cart rule as the door distance: 2 with an attached cart, otherwise 1.
			return (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter) ? 2 : 1;
		}

		public override bool IsBookmarked()
		{
			return m_state.m_bookmarked;
		}

		public override bool SwitchBookmarked()
		{
			// Returns true when the bookmark state changed. The manager can refuse an add, in
			// which case nothing changes and false is returned.
			if (m_state.m_bookmarked)
			{
				BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
				m_state.m_bookmarked = false;
				return true;
			}
			else if (BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
			{
				m_state.m_bookmarked = true;
				return true;
			}
			return false;
		}

		public override float GetSpeedModifier()
		{
			// The infected satisfaction modifier slows the janitor to the exhausted walk speed;
			// otherwise speed is unchanged.
			if (GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
			{
				return EXHAUSTED_WALK_SPEED;
			}
			return 1.0f;
		}
		#endregion

		#region Animation
		private static readonly string[] overridenAnimations = new string[] { "walk" };
		#endregion

		#region Scheduling
		public override void OnDayStart()
		{
		}

		public override void OnHospitalOpenForPatients()
		{
			// Day-shift janitors get a new shift when the hospital opens, which lets
			// UpdateStateAtHome start them working.
			if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.DAY)
			{
				m_state.m_finished = false;
			}
		}

		public override void OnHospitalCloseForPatients()
		{
			// Night-shift janitors get their new shift when the hospital closes to patients.
			if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT)
			{
				m_state.m_finished = false;
			}
		}

		#endregion

        public override string GetWorkspaceRoomTag()
		{
			// Room types need this tag to count as janitor workspaces in AddToHospital and the
			// closest-workspace search.
			return "janitor_workspace";
		}

        public override string GetSpecificAnimation(string animationID)
        {
			// While the cart is attached, every animation gets the push-cart suffix, so walk
			// becomes walk_push_cart. Otherwise walking slows when the need at index 2 exceeds 80
			// or the janitor is infected.
			if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
			{
				return animationID + "_push_cart";
			}

			if (animationID == "walk")
			{
                if (GetComponent<MoodComponent>().m_state.m_needs[2].m_currentValue > 80.0f || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
				{
					return "walk_slow";
				}
			}
			return animationID;
        }

        public override string GetProfilerName()
        {
			return "Hospital::UpdateCharacterJanitor";
		}

		#region Persistent state
		/// <summary>
		/// Everything this behavior carries across frames and saves. Being public, it can also be
		/// read and changed by other classes.
		/// </summary>
		public BehaviorJanitorStateData m_state;
		#endregion
	}
}
