/*
 * Drives a visitor through a daily visit to one patient. The visitor spawns hidden, waits for its
 * scheduled hour, optionally queues at a gift shop vendor, then sits in a lounge chair facing a
 * patient seat. It runs a visit procedure and finally walks to a spawn point. Update dispatches on
 * the state stored in BehaviorVisitorPersistentData; each handler polls the walk or procedure
 * component and calls SwitchState, which restarts the state timer. Leave is the shared exit that
 * releases the chair claim, the room queue slot and any reserved tile. OnDayStart either
 * reschedules the visit or marks the visitor done.
 */
using System;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Holds every field the behavior needs across save and load; entities are referenced through
	/// ID pointers so a deleted entity resolves to null through GetEntity.
	/// </summary>
	public class BehaviorVisitorPersistentData
	{
		public BehaviorVisitorState m_visitorState;
		public float m_timeInState;
		/// <summary>
		/// The hour of day after which the visitor starts its visit; SetupVisit sets it.
		/// </summary>
		public float m_visitTimeHours;
		public bool m_giftBought;
		/// <summary>
		/// m_visited blocks UpdateStateSpawned from starting another visit and is set whenever the
		/// visit happens or is abandoned; m_done is set only when leaving finishes or at day start
		/// with no patient.
		/// </summary>
		public bool m_visited;
		public bool m_done;

		public GLib.EntityIDPointer<GLib.Entity> m_patient;
		public GLib.EntityIDPointer<GLib.Entity> m_vendor;
		public GLib.EntityIDPointer<TileObject> m_patientChair;
		public GLib.EntityIDPointer<Room> m_room;

		/// <summary>
		/// ZERO_VECTOR means no tile is reserved; every release path compares against it before
		/// freeing and then writes it back.
		/// </summary>
		public GLib.Vector2i m_reservedWaitingRoomTile;
	}

	public class BehaviorVisitor : Behavior
	{
		public BehaviorVisitorPersistentData m_state;

		/// <summary>
		/// A new visitor schedules its visit at once and starts Uninitialized, so its first Update
		/// moves it to Spawned.
		/// </summary>
		public BehaviorVisitor(GLib.Entity entity, GLib.Entity patient)
			: base(entity)
		{
			m_state = new BehaviorVisitorPersistentData();
			m_state.m_visitorState = BehaviorVisitorState.Uninitialized;
			m_state.m_patient = patient;

			SetupVisit();
		}

		/// <summary>
		/// The restore path adopts the saved state as is and does not call SetupVisit, so the saved
		/// visit hour survives a load.
		/// </summary>
		public BehaviorVisitor(GLib.Entity character, BehaviorVisitorPersistentData stateData)
			: base(character)
		{
			m_state = stateData;
		}

		public override void AddToHospital()
		{
		}

		/// <summary>
		/// Zeroing m_timeInState makes every time limit, such as the 5 second lounge wait and the
		/// gift shop maximum wait, count from entry into the current state.
		/// </summary>
		public void SwitchState(BehaviorVisitorState state)
		{
			m_state.m_visitorState = state;
			m_state.m_timeInState = 0.0f;
			m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_visitorState);
		}

		override public object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Idle does nothing, and Leaving and WalkingBack share one handler that waits for the walk
		/// to finish.
		/// </summary>
		override public void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			switch(m_state.m_visitorState)
			{
				case BehaviorVisitorState.Uninitialized:
					Init();
					break;

				case BehaviorVisitorState.Idle:
					break;

				case BehaviorVisitorState.Spawned:
					UpdateStateSpawned();
					break;

				case BehaviorVisitorState.GoingToGiftShop:
					UpdateStateGoingToGiftShop();
					break;

				case BehaviorVisitorState.WaitingInGiftShop:
					UpdateStateWaitingInGiftShop();
					break;

				case BehaviorVisitorState.BuyingGift:
					UpdateStateBuyingGift();
					break;

				case BehaviorVisitorState.GoingToLounge:
					UpdateStateGoingToLounge();
					break;

				case BehaviorVisitorState.WaitingInLounge:
					UpdateStateWaitingInLounge();
					break;

				case BehaviorVisitorState.Visiting:
					UpdateStateVisiting();
					break;

				case BehaviorVisitorState.Leaving:
				case BehaviorVisitorState.WalkingBack:
					UpdateStateLeaving();
					break;
			}
		}

		private void Init()
		{
			SwitchState(BehaviorVisitorState.Spawned);
		}

		/// <summary>
		/// Runs every frame while spawned: the bladder and staff hunger needs are reset each time,
		/// and the visit starts only inside its window. With visiting hours ending at 18 and a
		/// visit hour of 12.5, the visit starts once the day time is above 12.5 and below 17.
		/// </summary>
		private void UpdateStateSpawned()
		{
			if (IsVisitorPatientGone())
			{
				return;
			}

			m_entity.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").Reset();
			m_entity.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").Reset();

			if (!m_state.m_visited && DayTime.Instance.GetDayTimeHours() > m_state.m_visitTimeHours && DayTime.Instance.GetDayTimeHours() < (Database.Instance.GetEntry<GameDBSchedule>("DLC_SCHEDULE_VISITING_HOURS").EndTime - 1))
			{
				// The gift shop comes first; when a walk to the shop was started, the lounge is
				// skipped for now.
				if (CheckForGiftShop())
				{
					return;
				}

				GoToLounge();
			}
		}

		/// <summary>
		/// Three cases end the visit: the patient pointer is null, the pointer no longer resolves
		/// to an entity, or the patient's department type has NoVisitors set. Each case marks the
		/// visit done for the day and calls Leave; true tells the caller to stop this frame.
		/// </summary>
		private bool IsVisitorPatientGone()
		{
			if (m_state.m_patient == null)
			{
				m_state.m_visited = true;
				m_entity.LogWarning("Patient was deleted before I could visit");
				Leave();
				return true;
			}
			else if (m_state.m_patient != null && m_state.m_patient.GetEntity() == null)
			{
                m_state.m_patient = null;
				m_state.m_visited = true;
				m_entity.LogWarning("Patient left before I could visit");
				Leave();
				return true;
			}
			else if (m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().NoVisitors)
			{
				m_state.m_patient = null;
				m_state.m_visited = true;
				Leave();
				return true;
			}

			return false;
		}

		/// <summary>
		/// The lounge counts as unavailable when the patient's department is closed or the day time
		/// is past the full end of visiting hours, not the end minus one. In that case it also
		/// marks the visit done and calls Leave.
		/// </summary>
		private bool IsLoungeAvailable()
		{
			Department department = m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
			if((department != null && department.IsClosed()) || DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("DLC_SCHEDULE_VISITING_HOURS").EndTime)
			{
				m_state.m_visited = true;
				Leave();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Needs an open administrative department and a vendor. The visitor joins the vendor's
		/// home room queue only if it holds no room yet, then needs a free front tile. If no tile
		/// is free it leaves the queue again, so the lounge path starts without a queue slot.
		/// Returns true only when a walk to the shop began.
		/// </summary>
		private bool CheckForGiftShop()
		{
			Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
			if (department != null && !department.IsClosed())
			{
				GLib.Entity giftShopVendor = FindAnyGiftShopVendor();
				if (giftShopVendor != null)
				{
					if (m_state.m_room == null || m_state.m_room.GetEntity() == null)
					{
						m_state.m_room = giftShopVendor.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
						m_state.m_room.GetEntity().EnqueueCharacter(m_entity, false);
					}

					if (TryToStand())
					{
						SwitchState(BehaviorVisitorState.GoingToGiftShop);
						return true;
					}
					else
					{
						if (m_state.m_room != null && m_state.m_room.GetEntity() != null)
						{
							m_state.m_room.GetEntity().DequeueCharacter(m_entity);
							m_state.m_room = null;
						}
						return false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Rechecks the patient and lounge first, because this is also reached from the gift shop
		/// states after time has passed. It then releases any gift shop queue slot and reserved
		/// tile and resets the visitor's mood.
		/// </summary>
		private void GoToLounge()
		{
			if (IsVisitorPatientGone())
			{
				return;
			}

			if (!IsLoungeAvailable())
			{
				return;
			}

			if (m_state.m_room != null && m_state.m_room.GetEntity() != null)
			{
				m_state.m_room.GetEntity().DequeueCharacter(m_entity);
				m_state.m_room = null;
			}

			if (m_state.m_reservedWaitingRoomTile != GLib.Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedWaitingRoomTile = GLib.Vector2i.ZERO_VECTOR;
			}

			m_entity.GetComponent<MoodComponent>().ResetSatisfaction();
			m_entity.GetComponent<MoodComponent>().UpdateTotalSatisfaction();

			GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_LOUNGE");
			// The lounge must be in the patient's current department; null covers both a deleted
			// lounge and a patient moved elsewhere.
			Room loungeRoom = MapScriptInterface.Instance.FindValidRoomWithType(roomType, m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment());
			if (loungeRoom == null)
			{
				m_entity.LogWarning("Lounge on patients department was deleted or patient was sent to another department");
				Leave();
				return;
			}

			// Searches from the visitor's tile for the closest free object tagged as a visitor
			// seat inside a lounge room of the patient's department.
			TileObject chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(m_entity.GetComponent<WalkComponent>().GetCurrentTile(), m_entity.GetComponent<WalkComponent>().GetFloorIndex(), m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment(), new string[]{"ui_visitor_seat"}, AccessRights.STAFF, roomType);
			if (chair != null)
			{
				TileObject patientChair = null;

				// The patient's seat is the center object one tile in front of the visitor's
				// chair. Setting its Owner to the visitor claims it, and Leave clears that claim.
				GLib.Vector2i pos = chair.GetForwardFacingTile(1);
				patientChair = MapScriptInterface.Instance.GetCenterObjectAt(pos, chair.GetFloorIndex());

				if (patientChair != null)
				{
					m_entity.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
					m_state.m_patientChair = patientChair;
					patientChair.Owner = m_entity;
					SwitchState(BehaviorVisitorState.GoingToLounge);
				}
				else
				{
					// Both failure paths notify that the lounge is full, lower the patient's
					// satisfaction and send the visitor away.
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LOUNGE_FULL", StringTable.GetInstance().GetLocalizedText(m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType()), string.Empty, string.Empty);
					m_state.m_patient.GetEntity().GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_VISIT_DID_NOT_ARRIVE");
					Leave();
				}
			}
			else
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LOUNGE_FULL", StringTable.GetInstance().GetLocalizedText(m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType()), string.Empty, string.Empty);
				m_state.m_patient.GetEntity().GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_VISIT_DID_NOT_ARRIVE");
				Leave();
			}
		}

		/// <summary>
		/// Once the walk to the front tile ends, the visitor faces the vendor's desk when the
		/// vendor has one, stands idle and begins waiting.
		/// </summary>
		private void UpdateStateGoingToGiftShop()
		{
			if (!this.GetComponent<WalkComponent>().IsBusy())
			{
				GLib.Entity vendor = FindGiftShopVendorInRoom();
				if (vendor != null)
				{
					TileObject vendorWorkDesk = vendor.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
					if (vendorWorkDesk != null)
					{
						this.GetComponent<AnimModelComponent>().SetDirection(TileObject.GetAccessOrientation(this.GetComponent<WalkComponent>().GetCurrentTile(), vendorWorkDesk.m_state.m_position));
					}
					
					// This second call overrides the direction set just above. It also reads the
					// desk only when one is assigned.
					if (vendorWorkDesk != null)
					{
						this.GetComponent<AnimModelComponent>().SetDirection(vendorWorkDesk.GetOppositeUseOrientation());
					}
				}

				this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				SwitchState(BehaviorVisitorState.WaitingInGiftShop);
			}
		}

		/// <summary>
		/// The hospital status counter rises once per frame while the visitor waits here, and also
		/// while buying. The maximum wait is a tweakable in game hours, converted to real seconds
		/// and compared with the state timer.
		/// </summary>
		private void UpdateStateWaitingInGiftShop()
		{
			if (IsVisitorPatientGone())
			{
				return;
			}

			Hospital.Instance.m_currentHospitalStatus.m_visitorsWaitingForGiftShop++;

			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_GIFT_SHOP_MAX_WAIT").Value))
			{
				// A timeout lowers the visitor's satisfaction before sending it to the lounge.
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_IN_GIFT_SHOP");
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_GIFT_NOT_BOUGHT");
				if (m_state.m_patient.GetEntity() == null)
				{
					m_entity.LogWarning("Visitors patient doesn't exist anymore, leaving gift shop");
					Leave();
					return;
				}

				GoToLounge();
			}
			else
			{
				Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
				GLib.Entity vendor = FindGiftShopVendorInRoom();
				// The visitor gives up on the shop if the administrative department closed, no
				// vendor is assigned to the room it stands in, or its queue slot was cleared.
				if ((department != null && department.IsClosed()) || vendor == null || m_state.m_room == null)
				{
					GoToLounge();
				}
				else
				{
					CheckGiftShopProcedure(vendor);
				}
			}
		}

		/// <summary>
		/// When the gift procedure ends, the vendor's link to this visitor is cleared so the vendor
		/// can serve the next visitor; then the visitor heads to the lounge.
		/// </summary>
		private void UpdateStateBuyingGift()
		{
			Hospital.Instance.m_currentHospitalStatus.m_visitorsWaitingForGiftShop++;
			if(!this.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (m_state.m_vendor.GetEntity() != null)
				{
					m_state.m_vendor.GetEntity().GetComponent<BehaviorJanitor>().m_state.m_currentVisitor = null;
				}
				else
				{
					Debug.LogError("Visitor in gift shop with null vendor!");
				}
				m_state.m_vendor = null;
				m_state.m_room = null;

				GoToLounge();
			}
		}

		private void UpdateStateGoingToLounge()
		{
			if (!this.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState(BehaviorVisitorState.WaitingInLounge);
			}
		}

		/// <summary>
		/// The visit starts after at least 5 seconds in the lounge and only when the patient is
		/// free for a visit. The patient's hospitalization state is then overridden so its own
		/// routine yields to the visit.
		/// </summary>
		private void UpdateStateWaitingInLounge()
		{
			if (IsVisitorPatientGone())
			{
				return;
			}

			if (!IsLoungeAvailable())
			{
				return;
			}

			GLib.Entity patient = m_state.m_patient.GetEntity();

			if (m_state.m_timeInState > 5.0f && patient != null && patient.GetComponent<HospitalizationComponent>().IsFreeForVisit())
			{
				patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByVisit;

				// High priority hospitalization, or a department type with VisitorsToBed, selects
				// the room visit procedure. Otherwise the patient is uncovered, its procedure
				// reservation is cleared and the lounge visit procedure runs.
				if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") ||
					patient.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry.VisitorsToBed)
				{
					GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("DLC_ROOM_VISIT");
					this.GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
				}
				else
				{
					patient.GetComponent<HospitalizationComponent>().GetCovered(LyingState.UNCOVERED);
					patient.GetComponent<HospitalizationComponent>().m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
					GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("DLC_LOUNGE_VISIT");
					this.GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
				}
				m_entity.GetComponent<MoodComponent>().ResetSatisfaction();
				m_entity.GetComponent<MoodComponent>().UpdateTotalSatisfaction();

				SwitchState(BehaviorVisitorState.Visiting);
			}
		}

		/// <summary>
		/// The visit lasts exactly as long as the procedure component stays busy.
		/// </summary>
		private void UpdateStateVisiting()
		{
			if (!this.GetComponent<ProcedureComponent>().IsBusy())
			{
				Leave();
			}
		}

		/// <summary>
		/// After 30 seconds in the state, the visitor heads to a random spawn position on floor 0
		/// and switches to Leaving.
		/// </summary>
		private void UpdateStateTalkingWithPatient()
		{
			if (m_state.m_timeInState > 30.0f)
			{
				this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
				SwitchState(BehaviorVisitorState.Leaving);
			}
		}

		/// <summary>
		/// Arriving at the spawn point ends the day's visit: Idle is a hidden state, and m_done
		/// marks the visitor as finished.
		/// </summary>
		private void UpdateStateLeaving()
		{
			if (!this.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState(BehaviorVisitorState.Idle);
				m_state.m_visited = true;
				m_state.m_done = true;
			}
		}

		/// <summary>
		/// Searches day-shift janitors with the vendor skill in rooms tagged gift_shop, picking the
		/// lowest workload. The search runs first with the boolean argument true and is repeated
		/// with false if it finds nobody.
		/// </summary>
		public GLib.Entity FindAnyGiftShopVendor()
		{
			Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
			GLib.Entity vendor = MapScriptInterface.Instance.FindJanitorAssignedToARoomTagLowestWorkload(m_entity, department, "gift_shop", Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR"), true, Shift.DAY);
			if(vendor == null)
			{
				vendor = MapScriptInterface.Instance.FindJanitorAssignedToARoomTagLowestWorkload(m_entity, department, "gift_shop", Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR"), false, Shift.DAY);
			}
			return vendor;
		}

		/// <summary>
		/// Uses the same two-pass lookup, limited to janitors assigned to the room the visitor
		/// currently stands in.
		/// </summary>
		public GLib.Entity FindGiftShopVendorInRoom()
		{
			Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
			Room currRoom = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
			GLib.Entity vendor = MapScriptInterface.Instance.FindJanitorAssignedAssignedToRoom(m_entity, department, currRoom, true);
			if(vendor == null)
			{
				vendor = MapScriptInterface.Instance.FindJanitorAssignedAssignedToRoom(m_entity, department, currRoom, false);
			}
			return vendor;
		}

		/// <summary>
		/// Re-joins the vendor's home room queue if the slot was lost. The procedure starts only
		/// when the vendor is free for this visitor and it is this visitor's turn. The visitor then
		/// leaves the queue, vendor and visitor are linked both ways and the waiting tile is freed.
		/// Returns false while the visitor is still waiting.
		/// </summary>
		public bool CheckGiftShopProcedure(GLib.Entity giftShopVendor)
		{
			if (m_state.m_room == null || m_state.m_room.GetEntity() == null)
			{
				m_state.m_room = giftShopVendor.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
				m_state.m_room.GetEntity().EnqueueCharacter(m_entity, false);
			}

			GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("DLC_ADMIN_CONTROL_PROCEDURE_GIFT_SHOP");
			if (giftShopVendor.GetComponent<BehaviorJanitor>().IsFree(m_entity) && m_state.m_room.GetEntity().IsCharactersTurn(m_entity))
			{
				m_state.m_room.GetEntity().DequeueCharacter(m_entity);

				giftShopVendor.GetComponent<BehaviorJanitor>().m_state.m_currentVisitor = m_entity;
				m_state.m_vendor = giftShopVendor;
				m_state.m_room = null;

				this.GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
				if (m_state.m_reservedWaitingRoomTile != GLib.Vector2i.ZERO_VECTOR)
				{
					MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
					m_state.m_reservedWaitingRoomTile = GLib.Vector2i.ZERO_VECTOR;
				}

				SwitchState(BehaviorVisitorState.BuyingGift);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Safe to call from any state: each release is guarded. It always ends with a walk to a
		/// random spawn position on floor 0 and the Leaving state.
		/// </summary>
		public void Leave()
		{
			if(m_state.m_patientChair != null && m_state.m_patientChair.GetEntity() != null && m_state.m_patientChair.GetEntity().Owner != null)
			{
				m_state.m_patientChair.GetEntity().Owner = null;
			}
			if (m_state.m_room != null && m_state.m_room.GetEntity() != null)
			{
				m_state.m_room.GetEntity().DequeueCharacter(m_entity);
			}
			m_state.m_room = null;
			if (m_state.m_reservedWaitingRoomTile != GLib.Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedWaitingRoomTile = GLib.Vector2i.ZERO_VECTOR;
			}
			this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
			SwitchState(BehaviorVisitorState.Leaving);
		}

		/// <summary>
		/// Requires m_state.m_room to resolve to a room. A ZERO_VECTOR result means no free front
		/// position exists; otherwise the tile is reserved and recorded before the walk starts so
		/// later paths can free it.
		/// </summary>
		private bool TryToStand()
		{
			GLib.Vector2i standPosition = MapScriptInterface.Instance.GetRandomFreeFrontPosition(m_state.m_room.GetEntity(), GetAccessRights());
			if (standPosition != GLib.Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.ReserveTile(standPosition, m_entity, m_state.m_room.GetEntity().GetFloorIndex());
				m_state.m_reservedWaitingRoomTile = standPosition;
				this.GetComponent<WalkComponent>().SetDestination(standPosition, m_state.m_room.GetEntity().GetFloorIndex(), MovementType.WALKING);
				return true;
			}
			return false;
		}

		override public void ReceiveMessage(Message message)
		{
		}

		public override bool IsFree()
		{
			return true;
		}

		/// <summary>
		/// The visitor is hidden before its visit starts and again after it has left, which keeps
		/// the Idle state of a finished visitor hidden.
		/// </summary>
		public override bool IsHidden()
		{
			return m_state.m_visitorState == BehaviorVisitorState.Uninitialized ||
				m_state.m_visitorState == BehaviorVisitorState.Spawned ||
				m_state.m_visitorState == BehaviorVisitorState.Idle;
		}

		/// <summary>
		/// These rights are also passed to the front position search in TryToStand.
		/// </summary>
		public override AccessRights GetAccessRights()
		{
			return AccessRights.PATIENT_PROCEDURE;
		}

		/// <summary>
		/// A null patient, as left by Finish or by IsVisitorPatientGone, ends the visitor;
		/// otherwise the next day's visit is scheduled.
		/// </summary>
		public override void OnDayStart()
		{
			if (m_state.m_patient == null)
			{
				m_state.m_done = true;
			}
			else
			{
				SetupVisit();
			}
		}

		/// <summary>
		/// Picks a random hour from the schedule start up to one hour before its end; with hours 10
		/// to 18 the visit hour falls between 10 and 17, matching the upper bound checked in
		/// UpdateStateSpawned.
		/// </summary>
		public void SetupVisit()
		{
			m_state.m_visited = false;
			m_state.m_visitTimeHours = UnityEngine.Random.Range(Database.Instance.GetEntry<GameDBSchedule>("DLC_SCHEDULE_VISITING_HOURS").StartTime, Database.Instance.GetEntry<GameDBSchedule>("DLC_SCHEDULE_VISITING_HOURS").EndTime - 1);
		}

		/// <summary>
		/// Dereferences the patient pointer directly, so it needs a patient that still exists.
		/// </summary>
		public override Department GetDepartment()
		{
			return m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
		}

		/// <summary>
		/// Clearing the patient makes the next OnDayStart mark this visitor done instead of
		/// scheduling another visit.
		/// </summary>
		public void Finish()
		{
			m_state.m_visited = true;
			m_state.m_patient = null;
		}

		public override string GetProfilerName()
		{
			return "Hospital::UpdateCharacterVisitor";
		}
	}
}
