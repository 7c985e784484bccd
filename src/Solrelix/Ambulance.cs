/*
 * Runs a hospital ambulance, an external ambulance or a rescue helicopter through a timed state
 * machine. Each Update adds the scaled frame time to the time spent in the current state, then
 * hands off to one of three controllers, picked by m_external and m_isHelicopter. The controllers
 * drive the vehicle's composite object only by forcing a position and orientation every tick, and
 * hide or fade it while it is off the map. On return they hand the carried patient to a paramedic
 * and a stretcher, through SetupPatient or GoFetchPatient. All persistent state lives in m_state,
 * and MakeCompatibleee must run after loading to reserve parking tiles again.
 */
using System;
using UnityEngine;
using Random = System.Random;
using GLib;
using System.Collections.Generic;

namespace Solrelix
{
    /// <summary>
    /// There is one instance per vehicle composite object, and the two flags in m_state choose its
    /// behaviour. All three controllers share the AmbulanceState enum, but each accepts only its
    /// own subset of values and throws on the rest.
    /// </summary>
    public class Ambulance : Entity
    {
        /// <summary>
        /// Speeds are in map units per second of scaled time. This is the lowest speed a
        /// decelerating vehicle can reach, and the fixed speed for moving in and out of a parking
        /// bay. It equals the literal 4 used for strafing and as the starting speed on the road.
        /// </summary>
        private const float MIN_SPEED = 4f;
        /// <summary>
        /// This is the cap while accelerating off the map. UpdateHospitalAmbulanceOnAMission also
        /// uses it as a 10-second wait.
        /// </summary>
        private const float MAX_SPEED = 10f;
        /// <summary>
        /// This is the change in speed per second, both up and down. For example, going from 4 to
        /// 10 takes (10 - 4) / 1.5 = 4 seconds, and slowing from 10 back to 4 takes the same.
        /// </summary>
        private const float ACCELERATION = 1.5f;

        /// <summary>
        /// This is an index into the composite object's m_parts. Besides carrying the helicopter's
        /// one-shot sounds, part 0 is where CreateParamedic and SetupPatient read the floor for
        /// every kind of vehicle.
        /// </summary>
        private const int HELICOPTER_OBJECT_SOUNDS_ONE_SHOT = 0;
        /// <summary>
        /// This is the index of the part whose looping sound the helicopter starts, fades and stops
        /// during take-off and landing.
        /// </summary>
        private const int HELICOPTER_OBJECT_SOUNDS_LOOP = 1;

        /// <summary>
        /// This holds everything that must survive a save: the state, the timers, position, speed,
        /// and the patient and paramedic pointers. GetPersistentData returns this same object, so
        /// the save sees every change made here.
        /// </summary>
        public AmbulancePersistentData m_state;
        /// <summary>
        /// This is the time in state as it stood before this tick's increment. Comparing it with
        /// the new value shows that a threshold such as 2 or 4 seconds was crossed during this
        /// tick, so a sound fires exactly once. It is a plain field outside m_state, so it is not
        /// part of the saved data.
        /// </summary>
        private float m_previousTimeInState;

        /// <summary>
        /// Builds a new vehicle from a placed composite object. m_ambulanceObject must be assigned
        /// before CreateParamedic runs, because that method reads the floor of the object's part 0.
        /// </summary>
        public Ambulance(CompositeObject ambulanceObject, bool external, bool helicopter)
            : base("Ambulance", 98u)
        {
            m_state = new AmbulancePersistentData();
            m_state.m_ambulanceObject = ambulanceObject;
            // The moving position is a float copy of the placed tile position. From here on it is
            // driven separately from the object's own stored position, which stays the parking
            // spot.
            m_state.m_position = new Vector2f(ambulanceObject.m_compositeObjectPersistentData.m_position);
            m_state.m_orientation = ambulanceObject.m_compositeObjectPersistentData.m_orientation;
            m_state.m_external = external;
            m_state.m_isHelicopter = helicopter;
            CreateParamedic();
            // The cost is taken from the current database tweakable, not from a caller. The
            // loading constructor reads it again, so a saved value never wins over the database.
            m_state.m_maintenanceCost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value;
            m_state.m_parkingPosition = ambulanceObject.m_compositeObjectPersistentData.m_position;
            // An x of 0 is treated as "no parking position", the same test that MakeCompatibleee
            // uses, so no reservation is made for such a spot.
            if(m_state.m_parkingPosition.m_x > 0)
            {
                // Reserves the 3x3 block centred on the parking tile for this entity. For example,
                // parking at (20, 30) reserves x 19 to 21 and y 29 to 31.
                for(int i = m_state.m_parkingPosition.m_x-1; i <= m_state.m_parkingPosition.m_x + 1; ++i)
                {
                    for(int j = m_state.m_parkingPosition.m_y-1; j <= m_state.m_parkingPosition.m_y + 1; ++j)
                    {
                        MapScriptInterface.Instance.ReserveTile(new Vector2i(i, j), this, 0);
                    }
                }
            }
        }

        // Reserving happens in HospitalScene.cs initialising ObjectList together with tiles.
        public Ambulance(AmbulancePersistentData ambulancePersistentData)
        {
            // Adopts the saved state object itself instead of copying it. Tile reservation and
            // paramedic checks are left to MakeCompatibleee and Update.
            m_state = ambulancePersistentData;
            m_state.m_maintenanceCost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value;
        }

        // This is called from HospitalScene after all objects are deserialised
        public void MakeCompatibleee()
        {
            // Saves with no parking position (x == 0) get it from the composite object's placed
            // position. The tile reservation below relies on that position.
            if (m_state.m_parkingPosition.m_x == 0)
            {
                m_state.m_parkingPosition = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position;
            }
            // Only the hospital ambulance re-reserves its 3x3 parking block. External ambulances
            // and helicopters are skipped here.
            if(!m_state.m_external && !m_state.m_isHelicopter)
            {
                for(int i = m_state.m_parkingPosition.m_x-1; i <= m_state.m_parkingPosition.m_x + 1; ++i)
                {
                    for(int j = m_state.m_parkingPosition.m_y - 1; j <= m_state.m_parkingPosition.m_y + 1; ++j)
                    {
                        MapScriptInterface.Instance.ReserveTile(new Vector2i(i, j), this, 0);
                    }
                }
                // In these two states no stretcher hand-over should be in progress. That is why
                // leftover stretchers on the road strip are swept right after loading.
                if (m_state.m_state == AmbulanceState.PARKED || m_state.m_state == AmbulanceState.OUT_ON_A_MISSION)
                {
                    DEBUG_ClearAbandonedStretchers();
                }
            }

            // No audio component interpolation remains between scenes so need to stop sound after load.
            if (m_state.m_isHelicopter && m_state.m_ambulanceObject.GetEntity() != null && !m_state.m_ambulanceObject.GetEntity().IsBroken() && m_state.m_state == AmbulanceState.PARKED) // This is needed to prevent this from breaking existing saves
            {
                // A helicopter loaded while parked and intact gets its loop part silenced. The
                // other states leave sounds to their own update methods.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().StopSounds();
            }
        }

        // Dont really need at this point. But who knows what will happen.
        public override object GetPersistentData()
        {
            // Returns the live state object, not a snapshot.
            return m_state;
        }

        /// <summary>
        /// Every timed check measures from the latest switch, because this resets the timer. The
        /// helicopter's startup, landing and parking waits also count from here.
        /// </summary>
        public void SwitchState(AmbulanceState state)
        {
            m_state.m_state = state;
            m_state.m_timeInState = 0;
        }

        public override void Update(int updateCount, float deltaTime)
        {
            // updateCount ticks of deltaTime each are folded into one step. For example, 3 updates
            // of 0.02 give 0.06 seconds, and movement and timers advance by that amount in one
            // call.
            float timeStep = ((float)updateCount) * deltaTime;

            // Must be saved before the increment so that the crossing checks in the helicopter
            // methods see both sides of the threshold.
            m_previousTimeInState = m_state.m_timeInState;
            m_state.m_timeInState += timeStep;
            // A missing paramedic entity is respawned every tick before any controller runs. The
            // hand-over steps can then dereference the paramedic without checking it.
            if(m_state.m_paramedic.GetEntity() == null)
            {
                LogError("Ambulance had no paramedic, spawning a new one!");
                CreateParamedic();
            }
            // External is tested before helicopter, so a vehicle flagged as both runs the external
            // controller.
            if (!m_state.m_external && !m_state.m_isHelicopter)
            {
                UpdateHospitalAmbulance(timeStep);
            }
            else if (m_state.m_external)
            {
                UpdateExternalAmbulance(timeStep);
            }
            else
            {
                UpdateHelicopter(timeStep);
            }
            // The stop flag does not pause the state machine. It only decides whether this tick
            // counts the vehicle as active today, and that includes ticks spent parked.
            if (!m_state.m_stopped)
                m_state.m_activeToday = true;
        }

        /// <summary>
        /// Ambulance controller for the hospital ambulance.
        /// </summary>
        private void UpdateHospitalAmbulance(float timeStep)
        {
            // Hospital cycle: PARKED, out of the bay, onto the road, off the map, on a mission,
            // back with the patient, then waiting for the paramedic. From there it either takes
            // the patient away and returns empty, or goes back to the bay through the road and
            // parking states.
            switch (m_state.m_state)
            {
                case AmbulanceState.PARKED:
                    UpdateHospitalAmbulanceParked();
                    break;
                case AmbulanceState.MOVING_OUT_PARKING:
                    UpdateHospitalAmbulanceMovingOutParking(timeStep);
                    break;
                case AmbulanceState.MOVING_OUT_TO_ROAD:
                    UpdateHospitalAmbulanceMovingOutToRoad(timeStep);
                    break;
                case AmbulanceState.MOVING_OUT_FROM_MAP:
                case AmbulanceState.TAKING_PATIENT_AWAY:
                    UpdateHospitalAmbulanceMovingOut(timeStep);
                    break;
                case AmbulanceState.OUT_ON_A_MISSION:
                case AmbulanceState.TAKEN_PATIENT_AWAY:
                    UpdateHospitalAmbulanceOnAMission();
                    break;
                case AmbulanceState.COMING_BACK_WITH_PATIENT:
                    UpdateHospitalAmbulanceComingBackWithPatient(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC:
                    UpdateHospitalAmbulanceComingBackWaitingForParamedic();
                    break;
                case AmbulanceState.COMING_BACK_TO_PARK:
                    UpdateHospitalAmbulanceComingBackToPark(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_FROM_ROAD:
                    UpdateHospitalAmbulanceComingBackFromRoad(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_PARKING:
                    UpdateHospitalAmbulanceComingBackParking(timeStep);
                    break;
                case AmbulanceState.WAITING_FOR_AUDIO:
                // WAITING_FOR_AUDIO belongs only to the helicopter. Here it throws, like any value
                // outside the hospital cycle.
                default:
                    throw new ArgumentOutOfRangeException();
                    
            }
        }

        private void UpdateHospitalAmbulanceParked()
        {
            // IsAnyAmbulanceActive acts as a gate. The vehicle may start only when no other
            // ambulance is reported active, or when this one is the active one, so hospital
            // ambulances leave one at a time.
            Ambulance activeAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceActive();

            // Reset to visible every tick while parked, which undoes the hiding done while it was
            // off the map.
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;

            // Departure needs an assigned patient and at least 5 seconds parked. Without a patient
            // the ambulance stays here indefinitely.
            if (m_state.m_patient != null && m_state.m_timeInState > 5.0f)
            {
                if (activeAmbulance == null || activeAmbulance == this)
                {
                    // Wait 5s for the paramedic/patient push animation to finish
                    m_state.m_ambulanceObject.GetEntity().PickUp();
                    // PickUp here and Place on return bracket the whole trip. Between them the
                    // object is moved only by Force, which writes the position every tick.
                    m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                    // The exit direction depends on which side of the current parking-lot row the
                    // ambulance stands. Above it, NW drives toward smaller y; otherwise SW drives
                    // toward larger y. This is set after the Force call, so the new heading first
                    // shows on the next tick.
                    m_state.m_orientation = (m_state.m_position.m_y > AmbulanceManager.Instance.m_state.m_currentParkingLotY ) ? Direction.NW : Direction.SW;
                    // The start sound plays from part 0 on every hospital departure.
                    m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().PlayStartUseSound();
                    if (m_state.m_paramedic.GetEntity() == null)
                    {
                        CreateParamedic();
                    }
                    // The paramedic is re-created here if it has vanished, so the later hand-over
                    // always has one to use.
                    SwitchState(AmbulanceState.MOVING_OUT_PARKING);                
                }
            }
        }

        /// <summary>
        /// Backs straight out of the bay at MIN_SPEED until it passes the lot line. It then snaps 5
        /// units toward the road onto the lot row, so both exit directions end at the same spot.
        /// </summary>
        private void UpdateHospitalAmbulanceMovingOutParking(float timeStep)
        {
            Ambulance activeAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceActive();
            if (activeAmbulance == null || activeAmbulance == this)
            {
                // Move forward
                if (m_state.m_orientation == Direction.SW)
                {
                    // SW leaves by increasing y, and it must get more than 5 units past the lot
                    // row. For example, with the lot at y = 20 it drives until y > 25, then snaps
                    // back to y = 20.
                    m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y + timeStep * MIN_SPEED);

                    if (m_state.m_position.m_y > AmbulanceManager.Instance.m_state.m_currentParkingLotY + 5)
                    {
                        m_state.m_orientation = Direction.NW;
                        m_state.m_position = new Vector2f(m_state.m_position.m_x - 5.0f, AmbulanceManager.Instance.m_state.m_currentParkingLotY);
                        SwitchState(AmbulanceState.MOVING_OUT_TO_ROAD);
                    }
                }
                else
                {
                  // NW leaves by decreasing y until it drops below the lot row.
                  m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * MIN_SPEED);

                  if (m_state.m_position.m_y < AmbulanceManager.Instance.m_state.m_currentParkingLotY)
                    {
                        m_state.m_orientation = Direction.NW;
                        m_state.m_position = new Vector2f(m_state.m_position.m_x - 5.0f, AmbulanceManager.Instance.m_state.m_currentParkingLotY);
                        SwitchState(AmbulanceState.MOVING_OUT_TO_ROAD);
                    }
                }

                // Runs after any snap above, so the snapped position is what gets drawn this tick.
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            }
        }

        /// <summary>
        /// Strafes along the lot row toward smaller x at 4 units per second until it reaches the
        /// road.
        /// </summary>
        private void UpdateHospitalAmbulanceMovingOutToRoad(float timeStep)
        {
            Ambulance activeAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceActive();
            if (activeAmbulance == null || activeAmbulance == this)
            {
                // Strafe
                m_state.m_position = new Vector2f(m_state.m_position.m_x - timeStep * (4.0f), m_state.m_position.m_y);
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

                // The road is at x = 9. Crossing below 9 snaps the vehicle onto the road lane at
                // (9, lot row - 2), facing NE.
                if (m_state.m_position.m_x < 9.0f)
                {
                    m_state.m_orientation = Direction.NE;
                    m_state.m_position = new Vector2f(9, AmbulanceManager.Instance.m_state.m_currentParkingLotY - 2);
                    // Sets the starting speed that UpdateHospitalAmbulanceMovingOut then
                    // accelerates from. With ACCELERATION 1.5 it reaches the cap of 10 after 4
                    // seconds.
                    m_state.m_speed = 4.0f;

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_AMBULANCE_SIREN_START", 1.0f);
                    SwitchState(AmbulanceState.MOVING_OUT_FROM_MAP);
                }
            }
        }

        /// <summary>
        /// Shared by the outbound trip and by leaving with a patient who is being taken away. This
        /// path does not check the active-ambulance gate.
        /// </summary>
        private void UpdateHospitalAmbulanceMovingOut(float timeStep)
        {
            Ambulance activeAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceActive();

            // Accel
            m_state.m_speed += ACCELERATION * timeStep;
            // Caps the speed at MAX_SPEED. Movement below always lowers y, the road's outbound
            // direction.
            m_state.m_speed = Math.Min(MAX_SPEED, m_state.m_speed);

            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            // Below y = -5 the vehicle counts as off the map. It is parked on the lane at lot row
            // - 2, and UpdateHospitalAmbulanceOnAMission hides it.
            if (m_state.m_position.m_y < -5f)
            {
                m_state.m_orientation = Direction.NE;
                m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentParkingLotY - 2);
                if (m_state.m_state == AmbulanceState.MOVING_OUT_FROM_MAP)
                {
                    UISoundManager.sm_instance.PlaySoundEvent("AMB_DISTANT_AMBULANCE", 1.0f);
                    // Missing patients and patients flagged m_fromLevel get a short 0.1-hour trip.
                    // All others use the database mission length.
                    float hours = m_state.m_patient.GetEntity() == null ? 0.1f :
                                  m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevel ? 0.1f :
                                  Database.Instance.GetEntry<GameDBTweakableFloat>("AMBULANCE_MISSION_TIME_HOURS").Value;
                    // The mission lasts a random real-time span between 0.8 and 1.25 times the
                    // chosen game hours. For example, 2 hours gives a span between the real-time
                    // equivalents of 1.6 and 2.5 game hours.
                    m_state.m_missionTime = UnityEngine.Random.Range(DayTime.Instance.IngameTimeHoursToRealTimeSeconds(hours * 0.8f), DayTime.Instance.IngameTimeHoursToRealTimeSeconds(hours * 1.25f));
                    SwitchState(AmbulanceState.OUT_ON_A_MISSION);
                }
                else
                {
                    // An ambulance that is taking a patient away gets no mission timer. It waits
                    // in TAKEN_PATIENT_AWAY and then comes back empty.
                    SwitchState(AmbulanceState.TAKEN_PATIENT_AWAY);
                }
            }
        }

        /// <summary>
        /// Serves both off-map waits. Both states keep the vehicle hidden and return it from the
        /// far end of the road once the wait is over and the active-ambulance gate allows.
        /// </summary>
        private void UpdateHospitalAmbulanceOnAMission()
        {
            Ambulance activeAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceActive();

            // The default wait equals MAX_SPEED, so TAKEN_PATIENT_AWAY returns after 10 seconds in
            // state. OUT_ON_A_MISSION replaces this with the random mission time.
            float maxTime = MAX_SPEED;
            // If we're out on the road, wait the mission time,
            // if we came back and we're waiting for the patient, just wait.
            if (m_state.m_state == AmbulanceState.OUT_ON_A_MISSION)
            {
                maxTime = m_state.m_missionTime;
            }
           
            if (m_state.m_timeInState > maxTime)
            {
                // When the wait is over but another ambulance is active, the vehicle simply stays
                // hidden and tries again on later ticks.
                if (activeAmbulance == null || activeAmbulance == this)
                {
                    // Re-enters 4 rows inside the far edge of the ground floor, keeping the road x
                    // from the trip out. From there it drives down toward smaller y.
                    m_state.m_position = new Vector2f(m_state.m_position.m_x, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
                    m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_AMBULANCE_SIREN", 1.0f);
                    // Patient entities can be deleted while the ambulance is away. The stale
                    // pointer is cleared so that the vehicle returns empty.
                    if (m_state.m_patient.GetEntity() == null)
                    {
                        m_state.m_patient = null;
                        Debug.LogError("Deleted patient referenced by ambulance on a mission!");
                    }

                    // Only an outbound mission with a live patient comes back to unload.
                    // Everything else returns straight to the bay.
                    if (m_state.m_state == AmbulanceState.OUT_ON_A_MISSION && m_state.m_patient.GetEntity() != null)
                    {
                        SwitchState(AmbulanceState.COMING_BACK_WITH_PATIENT);
                    }
                    else
                    {
                        SwitchState(AmbulanceState.COMING_BACK_TO_PARK);
                    }
                }
            }
            // Hides the vehicle and forces it once. The hidden flag is applied only when it
            // changes, not on every tick off the map.
            if(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden == false)
            {
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            }
        }

        /// <summary>
        /// Drives the returning vehicle down the road, slowing toward MIN_SPEED, and stops at the
        /// unloading row. There it opens the vents, unloads the patient onto a stretcher, and waits
        /// for the paramedic.
        /// </summary>
        private void UpdateHospitalAmbulanceComingBackWithPatient(float timeStep)
        {
            // The composite's part indices that animate as vents differ between the short and the
            // long ambulance model. Frame 1 shows them open and frame 0 closed.
            int[] ventFrames = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("short_ambulance") ?
                    new int[] { 7, 10, 11, 13 } :
                    new int[] { 10, 13, 14, 16 };
            // Bring the ambulance back
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;

            // Accel
            m_state.m_speed -= ACCELERATION * timeStep;
            // The speed left over from the outbound trip, usually 10, drops by 1.5 per second
            // until it reaches 4.
            m_state.m_speed = Math.Max(MIN_SPEED, m_state.m_speed);
            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);

            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            // Stops once it passes below the unloading row. A patient deleted in the meantime
            // sends the vehicle on to the bay instead.
            if (m_state.m_position.m_y < AmbulanceManager.Instance.m_state.m_currentUnloadingY)
            {
                if (m_state.m_patient.GetEntity() == null)
                {
                    m_state.m_patient = null;
                    Debug.LogError("Deleted patient referenced by ambulance coming back after " + m_state.m_timeInState);
                    SwitchState(AmbulanceState.COMING_BACK_TO_PARK);
                }
                else
                {
                    // Stops the patient's walking before SetupPatient teleports them. This keeps
                    // leftover movement from overriding the forced position.
                    m_state.m_patient.GetEntity().GetComponent<WalkComponent>().Stop();
                    m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentUnloadingY);
                    m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                    foreach (int ventFrame in ventFrames)
                    {
                        // The vents open before SetupPatient, and they stay open even when
                        // SetupPatient fails.
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[ventFrame].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }
                    // If SetupPatient finds no stretcher, the state does not change. The next tick
                    // moves the vehicle slightly below the row, the condition holds again, and the
                    // whole unloading is retried every tick until it succeeds.
                    if(SetupPatient())
                    {
                        SwitchState(AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC);
                    }
                }
            }
        }

        /// <summary>
        /// Waits until either the patient is ready to be taken away on the stretcher, or the
        /// paramedic is free again. In the second case the patient stays in the hospital and the
        /// ambulance returns to its bay.
        /// </summary>
        private void UpdateHospitalAmbulanceComingBackWaitingForParamedic()
        {
            int[] ventFrames = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("short_ambulance") ?
                    new int[] { 7, 10, 11, 13 } :
                    new int[] { 10, 13, 14, 16 };
            // Relies on Update having respawned a missing paramedic earlier in this tick.
            Entity paramedic = m_state.m_paramedic.GetEntity();
            // A patient qualifies for being taken away when marked m_sentAway, or when their
            // department's type is the default department entry. The paramedic must also not be
            // walking.
            if(!paramedic.GetComponent<WalkComponent>().IsBusy() && m_state.m_patient != null && m_state.m_patient.GetEntity() != null && (m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway || m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT")))
            {
                // The stretcher must be idle, and the patient must be lying on an object tagged
                // stretcher_patient. That is, the paramedic has wheeled them back to the vehicle.
                if(m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle() && m_state.m_patient.GetEntity().GetComponent<WalkComponent>().m_state.m_objectSittingOn != null && m_state.m_patient.GetEntity().GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.HasTag("stretcher_patient"))
                {
                    // The patient is marked transported, hidden and switched to Left before the
                    // stretcher is placed, released and destroyed. Their record is updated while
                    // the stretcher still belongs to them.
                    m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().TranspotedAway();
                    m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
                    m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().SwitchState(PatientState.Left);
                    m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().PlaceStretcher();
                    m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().ResetStretcherOwner();
                    m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().DestroyStretcher();
                    // Sweeps any other stretcher left on the road strip once this one is gone.
                    DEBUG_ClearAbandonedStretchers();
                    foreach (int ventFrame in ventFrames)
                    {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[ventFrame].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    }
                    paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                    m_state.m_patient = null;
                    // Drives off the map again with the patient on board.
                    // UpdateHospitalAmbulanceMovingOut then ends in TAKEN_PATIENT_AWAY rather than
                    // a new mission.
                    SwitchState(AmbulanceState.TAKING_PATIENT_AWAY);
                    return;
                }
            }
            // A free paramedic without a departing patient means the patient was delivered into
            // the hospital. The vents close, and the vehicle heads for its bay empty.
            if(paramedic.GetComponent<BehaviorParamedic>().IsFree())
            {
                foreach (int ventFrame in ventFrames)
                {
                    m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[ventFrame].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                }
                paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                m_state.m_patient = null;
                DEBUG_ClearAbandonedStretchers();
                // Clears the patient pointer first. The bay route never reads the patient.
                SwitchState(AmbulanceState.COMING_BACK_TO_PARK);
            }
        }

        /// <summary>
        /// Drives down the road from wherever the vehicle is, slowing to MIN_SPEED, and turns into
        /// the lot row when it crosses that row.
        /// </summary>
        private void UpdateHospitalAmbulanceComingBackToPark(float timeStep)
        {
            // Bring the ambulance back
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;

            // Accel
            m_state.m_speed -= ACCELERATION * timeStep;
            m_state.m_speed = Math.Max(MIN_SPEED, m_state.m_speed);
            // The position before the move, used to detect the tick on which the lot row is
            // crossed.
            float oldY = m_state.m_position.m_y;
            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

            

            // Turns only on the tick that crosses the row from above. A vehicle that starts below
            // the row, for example at an unloading row lower than the lot, does not turn
            // immediately.
            if (m_state.m_position.m_y < AmbulanceManager.Instance.m_state.m_currentParkingLotY)
            {
                if(oldY >= AmbulanceManager.Instance.m_state.m_currentParkingLotY)
                {
                    m_state.m_orientation = Direction.SE;
                    // Snaps one row above the lot row, facing SE, ready to strafe toward the bay.
                    m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentParkingLotY + 1);
                    SwitchState(AmbulanceState.COMING_BACK_FROM_ROAD);

                }
            }
            // A vehicle that drives off the bottom of the map reappears 4 rows inside the far
            // edge. It then crosses the lot row from above on the next pass.
            if (m_state.m_position.m_y < 0.0f)
            {
                m_state.m_position = new Vector2f(m_state.m_position.m_x, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
            }
           
        }

        /// <summary>
        /// Strafes toward larger x at 4 units per second until it passes the bay's x, which is the
        /// composite object's own stored position.
        /// </summary>
        private void UpdateHospitalAmbulanceComingBackFromRoad(float timeStep)
        {
            // Strafe
            m_state.m_position = new Vector2f(m_state.m_position.m_x + timeStep * 4.0f, m_state.m_position.m_y);
            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

            // Overshooting the bay's x by up to one tick's movement is absorbed by the snap below.
            if (m_state.m_position.m_x > m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x)
            {
                m_state.m_orientation =  m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_orientation;
                // The bay's own orientation decides the approach. SW bays are entered from the lot
                // row, and others from two rows below it, so that the final reverse runs the right
                // way.
                if(m_state.m_orientation == Direction.SW)
                {
                    m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentParkingLotY);
                }
                else
                {
                    m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentParkingLotY - 2);
                }
                // Sets the speed field to MIN_SPEED. The parking moves themselves use MIN_SPEED
                // directly.
                m_state.m_speed = 4.0f;
                SwitchState(AmbulanceState.COMING_BACK_PARKING);
            }
        }

        /// <summary>
        /// Moves at MIN_SPEED along y until it passes the bay's stored tile position. It then snaps
        /// exactly onto it, places the object, and parks.
        /// </summary>
        private void UpdateHospitalAmbulanceComingBackParking(float timeStep)
        {
            bool isCompleted = false;
            
            // SW bays are entered by decreasing y, the opposite of how SW leaves in
            // UpdateHospitalAmbulanceMovingOutParking.
            if (m_state.m_orientation == Direction.SW)
            {
                m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * MIN_SPEED);
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                if (m_state.m_position.m_y < m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_y)
                {
                    isCompleted = true;
                }
            }
            else
            {
                m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y + timeStep * MIN_SPEED);
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

                if (m_state.m_position.m_y > m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_y)
                {
                    isCompleted = true;
                }
            }

            if (isCompleted)
            {
                // The snap makes the parked position exactly the tile position, so the next
                // departure starts from a whole tile.
                m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position);
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                // Place ends the PickUp made on departure. Being parked also restarts the
                // departure timer through SwitchState.
                m_state.m_ambulanceObject.GetEntity().Place();
                SwitchState(AmbulanceState.PARKED);
            }
        }

        /// <summary>
        /// Ambulance controller for the external ambulances.
        /// </summary>
        private void UpdateExternalAmbulance(float timeStep)
        {
            // External cycle: PARKED waits hidden at the top of the road. The vehicle then comes
            // down to the unloading spot, waits while the paramedic wheels the patient to it, and
            // drives off the map back to PARKED.
            switch (m_state.m_state)
            {
                case AmbulanceState.PARKED:
                    UpdateExternalAmbulanceParked();
                    break;
                case AmbulanceState.MOVING_OUT_FROM_MAP:
                    UpdateExternalAmbulanceMovingOutOfMap(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_WITH_PATIENT:
                    UpdateExternalAmbulanceComingBackWithPatient(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC:
                    UpdateExternalAmbulanceWaitingForParamedic(timeStep);
                    break;
                // States outside this four-state cycle, including the hospital road and bay
                // states, throw here.
                default:
                    throw new ArgumentOutOfRangeException();
                    
            }
        }

        private void UpdateExternalAmbulanceParked()
        {
            // Every tick while parked, the position is reset to the road entry, x 9 and 4 rows
            // inside the far edge. The drive down therefore always starts from there.
            m_state.m_position = new Vector2f(9.0f, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
            
            // Start moving 2 seconds after the patient, otherwise it looks weird.
            if (m_state.m_patient != null && m_state.m_timeInState > 2.0f)
            {
                // Faces NE for the drive down. The speed carried over from the last departure is
                // then reduced toward MIN_SPEED.
                m_state.m_orientation = Direction.NE;
                SwitchState(AmbulanceState.COMING_BACK_WITH_PATIENT);
            }
        }

        private void UpdateExternalAmbulanceMovingOutOfMap(float timeStep)
        {
            // Show the ambulance
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;

            // Accel
            m_state.m_speed += ACCELERATION * timeStep;
            // Caps the speed at MAX_SPEED while it accelerates off the map.
            m_state.m_speed = Math.Min(MAX_SPEED, m_state.m_speed);

            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            // Off the map below y = -5, the vehicle is hidden and parked again. The position set
            // here is overwritten by UpdateExternalAmbulanceParked on the next tick.
            if (m_state.m_position.m_y < -5f)
            {
                m_state.m_orientation = Direction.NE;
                m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentParkingLotY - 2);
                // The int overload of UnityEngine.Random.Range excludes its upper bound, so this
                // yields a whole number from 10 to 29.
                m_state.m_missionTime = UnityEngine.Random.Range(10, 30);
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                SwitchState(AmbulanceState.PARKED);
            }
        }

        /// <summary>
        /// Same deceleration as the hospital return. It stops 9 rows further up than the hospital's
        /// unloading row and sends the paramedic to fetch the patient.
        /// </summary>
        private void UpdateExternalAmbulanceComingBackWithPatient(float timeStep)
        {
            // Bring the ambulance back
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;

            // Accel
            m_state.m_speed -= ACCELERATION * timeStep;
            m_state.m_speed = Math.Max(MIN_SPEED, m_state.m_speed);
            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);

            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            // The stop requires an assigned patient. The snap to unloading row + 9 absorbs any
            // overshoot from the last tick's movement.
            if (m_state.m_position.m_y < AmbulanceManager.Instance.m_state.m_currentUnloadingY + 9 && m_state.m_patient != null)
            {
                m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_state.m_currentUnloadingY + 9);
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                // The stretcher and the paramedic's trip are set up once, before the state
                // changes, so this runs a single time per visit.
                GoFetchPatient();
                SwitchState(AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC);
            }
           
        }

        /// <summary>
        /// Finishes a patient who has been wheeled to the external ambulance. Requires m_patient to
        /// point to an existing entity, which UpdateExternalAmbulanceWaitingForParamedic checks
        /// before calling.
        /// </summary>
        public void RelaseTransportedAwayPatient()
        {
            m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
            // Patients in AlmostDeadTransportedAway are put back to AlmostDeadIdle and kept in the
            // hospital rather than switched to Left.
            if (m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.AlmostDeadTransportedAway)
            {
                m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.AlmostDeadIdle;
            }
            else // PD-2686 IMPORTANT! By not setting the patient to Left state, it will be transported back by a maintenance worker.
            {
                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().SwitchState(PatientState.Left);
                m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().TranspotedAway();
            }
            // A patient in an active event is marked HOSPITAL_FINISHED, whichever branch ran
            // above.
            if(m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.ACTIVE)
            {
                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
            }
        }
    

        /// <summary>
        /// Keeps the vehicle visible at the unloading spot until the stretcher trip that
        /// GoFetchPatient started has finished, or the patient has disappeared.
        /// </summary>
        private void UpdateExternalAmbulanceWaitingForParamedic(float timeStep)
        {
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
            // An idle stretcher means the paramedic has arrived. A missing patient also ends the
            // wait, so the vehicle is never stuck on a deleted entity.
            if(m_state.m_patient.GetEntity() == null || m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                if (m_state.m_patient.GetEntity() != null)
                {
                    RelaseTransportedAwayPatient();
                }
                else
                {
                    DEBUG_ClearAbandonedStretchers();
                }
                // Both the paramedic and the patient pointer are dropped before leaving. The next
                // visit starts from a clean state.
                m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                m_state.m_patient = null;
                // Leaves at the speed left from the approach, at least MIN_SPEED, and accelerates
                // from there.
                SwitchState(AmbulanceState.MOVING_OUT_FROM_MAP);
            }
        }

        /// <summary>
        /// Ambulance controller for the helicopter.
        /// </summary>
        private void UpdateHelicopter(float timeStep)
        {
            // Helicopter cycle: take off and fade out from the pad, wait off map, wait 7 seconds
            // for the distant sound, then descend and fade in. Landing and unloading follow, and
            // after the hand-over it either takes off again with the patient or settles as parked.
            switch (m_state.m_state)
            {
                case AmbulanceState.PARKED:
                    UpdateHelicopterParked();
                    break;
                case AmbulanceState.MOVING_OUT_FROM_MAP:
                case AmbulanceState.TAKING_PATIENT_AWAY:
                    UpdateHelicopterMovingOut(timeStep);
                    break;
                case AmbulanceState.OUT_ON_A_MISSION:
                case AmbulanceState.TAKEN_PATIENT_AWAY:
                    UpdateHelicopterOnAMission();
                    break;
                case AmbulanceState.WAITING_FOR_AUDIO:
                    UpdateHelicopterWaitingForAudio();
                    break;
                case AmbulanceState.COMING_BACK_WITH_PATIENT:
                    UpdateHelicopterComingBackWithPatient(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_TO_PARK:
                    UpdateHelicopterComingBackToPark(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_PARKING:
                    UpdateHelicopterComingBackParking(timeStep);
                    break;
                case AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC:
                    UpdateHelicopterComingBackWaitingForParamedic();
                    break;
                // Road and bay states that only ambulances use are not valid for a helicopter and
                // throw.
                default:
                    throw new ArgumentOutOfRangeException();
                    
            }
        }

        /// <summary>
        /// Keeps the helicopter visible and on the ground while parked. Unlike the hospital
        /// ambulance, it does not wait for the active-ambulance gate.
        /// </summary>
        private void UpdateHelicopterParked()
        {
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_verticalOffset = 0.0f;

            // Take-off needs an assigned patient and at least 5 seconds on the pad.
            if (m_state.m_patient != null && m_state.m_timeInState > 5.0f)
            {
                // Wait 5s for the paramedic/patient push animation to finish
                m_state.m_ambulanceObject.GetEntity().PickUp();
                // The helicopter's position is never moved along the map. Its flight is shown only
                // by vertical offset and fade.
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

                if (m_state.m_paramedic.GetEntity() == null)
                {
                    CreateParamedic();
                }

                // Set all the parts to 'active'
                foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                {
                    // Parts whose entity no longer resolves are skipped. Frame 1 is the active
                    // look for every remaining part.
                    if (part.GetEntity() != null)
                    {
                        part.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }
                }

                // Prevent the sound from fading with floors
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_ONE_SHOT].GetEntity().GetComponent<SoundSourceComponent>().m_allFloors = true;
                // Both sound parts are audible on every floor before the take-off sounds start.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_allFloors = true;
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_ONE_SHOT].GetEntity().PlayStartUseSound();

                // The UI take-off sound plays along with the in-world start sound from the
                // one-shot part.
                UISoundManager.sm_instance.PlaySoundEvent("SFX_HELICOPTER_TAKEOFF_UI", 1.0f);
                SwitchState(AmbulanceState.MOVING_OUT_FROM_MAP);
            }
        }

        /// <summary>
        /// Spawns a hidden paramedic on the floor of the vehicle's part 0 and registers it there.
        /// The paramedic becomes visible only when a stretcher hand-over begins.
        /// </summary>
        private void CreateParamedic()
        {
            // The floor index from part 0 selects the floor. The constant's name refers to sounds,
            // but it is simply index 0 here for every kind of vehicle.
            int floorId = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_ONE_SHOT].GetEntity().GetFloorIndex();
            Floor floor = Hospital.Instance.m_floors[floorId];
            // The paramedic is spawned at tile (3, 3). SetupPatient and GoFetchPatient later force
            // it to the stretcher's side.
            m_state.m_paramedic = SolrelixEntityFactory.CreateCharacterParamedic(floor, new Vector2i(3, 3));
            m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
            floor.AddCharacter(m_state.m_paramedic.GetEntity());
        }

        /// <summary>
        /// Applies one opacity to every part of the composite and marks each part dirty, so the new
        /// value is redrawn.
        /// </summary>
        private void SetFade(float opacity)
        {
            foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
            {
                part.GetEntity().m_state.m_fadeOpacity = opacity;
                part.GetEntity().SetDirty(true);
            }
        }

        /// <summary>
        /// Take-off timeline in seconds of time in state: the loop starts at 2, lift begins at 3,
        /// the fade starts at 8, and at 9 the helicopter is fully up, invisible and silent. The
        /// state also serves TAKING_PATIENT_AWAY, so a helicopter leaving with a patient replays
        /// the same take-off.
        /// </summary>
        private void UpdateHelicopterMovingOut(float timeStep)
        {
            // Fires on the single tick that crosses 2 seconds, so the loop is started once.
            if (m_previousTimeInState <= 2.0f && m_state.m_timeInState > 2.0f)
            {
                // Start the loop only in this state
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().PlayLoopingSound();
            }

            // Calculate lift off progression
            float lift = (m_state.m_timeInState - 3.0f) / 6.0f;
            // The fade value is time in state minus 8. Opacity below is min(1, 1 - fade), which is
            // 1 up to 8 seconds and falls to 0 at 9.
            float fade = -8.0f + m_state.m_timeInState;

            // Take off sound towards lift off, then smooth start
            float animSoundThresh = Math.Max(0.0f, Math.Min(1.0f, (m_state.m_timeInState - 2.0f) * 0.4f)); // Sound envelope

            // Silent before 2 seconds. After that the volume is sqrt(1 - lift) times the envelope.
            float vol = 0;
            if (m_state.m_timeInState >= 2.0f)
            {
                // Example at 4.5 seconds: lift = 0.25 and envelope = 1, so the volume is
                // sqrt(0.75), about 0.87. At 9 seconds lift is 1 and the volume is 0. Before 3
                // seconds lift is negative, so the square-root factor is slightly above 1.
                vol = (float)Math.Sqrt(Math.Max(0.0f, 1.0f - lift)) * animSoundThresh;
            }
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_scriptedVolumeMultiplier = vol;
            // Pushes the scripted volume into the sound source immediately.
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().InterpolateState(true);

            // Fade out after take-off
            SetFade(Mathf.Min(1.0f, 1.0f - fade / 1.0f));

            // Offset to go up
            if (m_state.m_timeInState - 3.0f < 0.0f)
            {
                // No lift before 3 seconds, while the engine spins up.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_verticalOffset = 0.0f;
            }
            else
            {
                // The offset rises linearly from 0 at 3 seconds to 5 at 9 seconds.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_verticalOffset = lift * 5.0f;
            }

            // Wait until gone
            if (m_state.m_timeInState > 9.0f)
            {
                // Patients with m_fromLevel use the event mission length. Missing patients use 0.1
                // hours, and all others use the helicopter mission length.
                float hours = m_state.m_patient.GetEntity() == null ? 0.1f :
                              m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevel ? Database.Instance.GetEntry<GameDBTweakableFloat>("HELICOPTER_EVENT_MISSION_TIME_HOURS").Value :
                              Database.Instance.GetEntry<GameDBTweakableFloat>("HELICOPTER_MISSION_TIME_HOURS").Value; // There is no min-max mission time for helicopters
                // Same 0.8 to 1.25 random spread, converted to real seconds, as the hospital
                // ambulance's mission.
                m_state.m_missionTime = UnityEngine.Random.Range(DayTime.Instance.IngameTimeHoursToRealTimeSeconds(hours * 0.8f),
                                                                DayTime.Instance.IngameTimeHoursToRealTimeSeconds(hours * 1.25f));
                // The loop is stopped once the helicopter is gone. UpdateHelicopterWaitingForAudio
                // restarts it for the landing.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().StopSounds();
                // A patient marked m_sentAway means this flight is taking them away. Unlike the
                // hospital ambulance, both states then wait the full mission time.
                if (m_state.m_patient != null && m_state.m_patient.GetEntity() != null && m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway == true)
                {
                    SwitchState(AmbulanceState.TAKEN_PATIENT_AWAY);
                }
                else
                {
                    SwitchState(AmbulanceState.OUT_ON_A_MISSION);
                }
            }
        }

        /// <summary>
        /// Keeps the helicopter fully transparent while it waits out the mission time, in either
        /// off-map state.
        /// </summary>
        private void UpdateHelicopterOnAMission()
        {
            // Helicopter out of the map/parking spot, not completely unloaded inside.
            SetFade(0.0f);

            float maxTime = m_state.m_missionTime;

            // When the time runs out, the distant sound plays and a fixed 7-second wait begins
            // before the landing.
            if (m_state.m_timeInState > maxTime)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_HELICOPTER_DISTANT", 1.0f);
                SwitchState(AmbulanceState.WAITING_FOR_AUDIO);
            }
        }

        /// <summary>
        /// Waits 7 seconds after the distant sound, still invisible, before the landing starts.
        /// </summary>
        private void UpdateHelicopterWaitingForAudio()
        {
            SetFade(0.0f);

            if (m_state.m_timeInState > 7.0f)
            {
                // A deleted patient is cleared here, so the landing continues without them.
                if (m_state.m_patient.GetEntity() == null)
                {
                    m_state.m_patient = null;
                    Debug.LogError("Deleted patient referenced by helicopter on a mission!");
                }
                // Sound re-appears while coming back
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_allFloors = true;
                // The loop restarts at volume 0 and is pushed at once.
                // UpdateHelicopterComingBackWithPatient then ramps it up.
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().PlayLoopingSound();

                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_scriptedVolumeMultiplier = 0.0f;
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().InterpolateState(true);
                // The helicopter still reaches the pad and later clears the patient through its
                // parking and waiting steps.
                SwitchState(AmbulanceState.COMING_BACK_WITH_PATIENT);
              
            }
        }

        /// <summary>
        /// Landing descent: the volume ramps up, the end sound plays at 4 seconds, the helicopter
        /// fades in and drops from an offset of 2.5 to 0.
        /// </summary>
        private void UpdateHelicopterComingBackWithPatient(float timeStep)
        {
            // Time in state is advanced here as well as in Update, so it grows twice per tick in
            // this state. The 1, 4 and 5-second marks below come after half as much scaled time.
            m_state.m_timeInState += timeStep;

            // The loop volume rises from 0 and is capped at 1 once time in state reaches 1.
            float thresh = System.Math.Min(1.0f, m_state.m_timeInState);
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_scriptedVolumeMultiplier = thresh;
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().InterpolateState(true);

            // Fires once, on the tick that crosses 4 seconds, using the value saved by Update
            // before both increments.
            if (m_previousTimeInState <= 4.0f && m_state.m_timeInState > 4.0f) 
            {
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_ONE_SHOT].GetEntity().GetComponent<SoundSourceComponent>().m_allFloors = true;
                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_ONE_SHOT].GetEntity().PlayEndUseSound();
            }

            // Opacity equals time in state, fully opaque from 1 onward. Values above 1 are passed
            // through unchanged.
            SetFade(m_state.m_timeInState * 1.0f);

            // Set offset to come down
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_verticalOffset = Mathf.Max(0.0f, 2.5f - (m_state.m_timeInState * 0.5f));

            // Wait until there
            if (m_state.m_timeInState > 5.0f)
            {
                // After 5 seconds the vertical offset, max(0, 2.5 - 0.5 t), has reached 0.
                SwitchState(AmbulanceState.COMING_BACK_TO_PARK);
            }
        }

        /// <summary>
        /// Runs the loop volume down from 1 at a rate of 0.2 per second of time in state, which
        /// also advances twice per tick here.
        /// </summary>
        private void UpdateHelicopterComingBackToPark(float timeStep)
        {
            m_state.m_timeInState += timeStep;

            // Goes from 1 at the start to 0 at 5 seconds. Nothing clamps it below zero, but the
            // state ends at that point.
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().m_scriptedVolumeMultiplier = 1.0f - (m_state.m_timeInState * 0.2f);
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[HELICOPTER_OBJECT_SOUNDS_LOOP].GetEntity().GetComponent<SoundSourceComponent>().InterpolateState(true);

            // After 5 seconds the helicopter moves on to the parking step.
            if (m_state.m_timeInState > 5.0f)
            {
                SwitchState(AmbulanceState.COMING_BACK_PARKING);
            }
        }

        /// <summary>
        /// After 2 more seconds of doubled time it puts the helicopter back on its tiles and
        /// assigns its parts to the paramedic. It then unloads the patient, or parks directly if
        /// the patient has vanished.
        /// </summary>
        private void UpdateHelicopterComingBackParking(float timeStep)
        {
            m_state.m_timeInState += timeStep;

            if (m_state.m_timeInState > 2.0f)
            {
                // Place ends the PickUp from take-off. On ticks where SetupPatient fails, Place
                // and the part loop run again.
                m_state.m_ambulanceObject.GetEntity().Place();
                foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                {
                    if (part.GetEntity() != null)
                    {
                        part.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                        // Each part's User becomes the paramedic while the hand-over happens.
                        // Every exit to PARKED clears it again.
                        part.GetEntity().User = m_state.m_paramedic.GetEntity();
                    }
                }
                // Without a patient there is nothing to unload. The part users are cleared and the
                // helicopter parks.
                if (m_state.m_patient.GetEntity() == null)
                {
                    m_state.m_patient = null;
                    Debug.LogError("Deleted patient referenced by helicopter coming back after " + m_state.m_timeInState);
                    foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                    {
                        if (part.GetEntity() != null)
                        {
                            part.GetEntity().User = null;
                        }
                    }
                    SwitchState(AmbulanceState.PARKED);
                }
                else
                {
                    m_state.m_patient.GetEntity().GetComponent<WalkComponent>().Stop();
                    // A false return, meaning no stretcher, leaves the state unchanged, so the
                    // unloading is retried next tick.
                    if (SetupPatient())
                    {
                        SwitchState(AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC);
                    }
                }
            }
        }

        /// <summary>
        /// Same hand-over test as the hospital ambulance, except that only m_sentAway qualifies and
        /// the default-department case does not. On success the helicopter lifts off with the
        /// patient; otherwise it parks once the paramedic is free.
        /// </summary>
        private void UpdateHelicopterComingBackWaitingForParamedic()
        {
            // Pins the helicopter to the ground while the stretcher moves around it.
            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_verticalOffset = 0.0f;
            Entity paramedic = m_state.m_paramedic.GetEntity();
            // The paramedic must be idle, and the patient marked sent away, with an idle
            // stretcher, lying on a stretcher_patient object.
            if (!paramedic.GetComponent<WalkComponent>().IsBusy() && m_state.m_patient != null && m_state.m_patient.GetEntity() != null && m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway && m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle() && m_state.m_patient.GetEntity().GetComponent<WalkComponent>().m_state.m_objectSittingOn != null && m_state.m_patient.GetEntity().GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.HasTag("stretcher_patient"))
            {
                m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().TranspotedAway();
                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().SwitchState(PatientState.Left);
                m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().PlaceStretcher();
                m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().ResetStretcherOwner();
                m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().DestroyStretcher();
                paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                m_state.m_patient = null;
                // The helicopter is picked up again and its parts set active, so
                // UpdateHelicopterMovingOut replays the take-off from the pad.
                m_state.m_ambulanceObject.GetEntity().PickUp();
                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                {
                    if (part.GetEntity() != null)
                    {
                        part.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }
                }
                SwitchState(AmbulanceState.TAKING_PATIENT_AWAY); // Has to be last before return, otherwise all of the calls will, be re-done!
                return;
            }
            // A free paramedic without a departing patient means the patient went into the
            // hospital. The helicopter parks without taking off.
            if (paramedic.GetComponent<BehaviorParamedic>().IsFree())
            {
                paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                m_state.m_patient = null;
                foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                {
                    if (part.GetEntity() != null)
                    {
                        part.GetEntity().User = null;
                    }
                }
                // From PARKED a new take-off needs another assigned patient and 5 more seconds.
                SwitchState(AmbulanceState.PARKED);
            }
        }

        /// <summary>
        /// Unloads the carried patient next to the vehicle. It adds a stretcher, puts the patient
        /// lying on it, and attaches the paramedic to the stretcher's moving side so the two can
        /// walk into the hospital. It returns false only when no stretcher can be found or created,
        /// and leaves the patient untouched in that case. It requires m_patient to point to an
        /// existing entity.
        /// </summary>
        public bool SetupPatient()
        {
            Entity patient = m_state.m_patient.GetEntity();

            BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

            Vector2i stretcherPos = new Vector2i();

            // The stretcher goes on the floor of the vehicle's part 0, which may be above ground
            // for a helicopter pad.
            int floor = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().GetFloorIndex();
            Floor floorObj = Hospital.Instance.m_floors[floor];

            if (m_state.m_isHelicopter)
            {
                // A part orientation equal to the enum default counts as invalid. All parts then
                // take the composite's orientation before the offset is chosen.
                if (m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_orientation == default(Direction))
                {
                    Debug.LogError("Helicopter part had invalid orientation, set to " + m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_orientation);
                    foreach (EntityIDPointer<TileObject> part in m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts)
                    {
                        part.GetEntity().m_state.m_orientation = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_orientation;
                    }
                }

                // The stretcher's offset from the helicopter position depends on the heading of
                // part 0. Any heading outside the four listed throws.
                switch (m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_orientation)
                {
                    case Direction.NW:
                        // NW and NE share the same offset. For example, a helicopter at (20.0,
                        // 30.0) puts the stretcher at (22, 33).
                        stretcherPos = new Vector2i((int)m_state.m_position.m_x + 2, (int)m_state.m_position.m_y + 3);
                        break;
                    case Direction.NE:
                        stretcherPos = new Vector2i((int)m_state.m_position.m_x + 2, (int)m_state.m_position.m_y + 3);
                        break;
                    case Direction.SE:
                        // Facing SE the stretcher goes behind and to the side. For example, (20.0,
                        // 30.0) gives (17, 31).
                        stretcherPos = new Vector2i((int)m_state.m_position.m_x - 3, (int)m_state.m_position.m_y + 1);
                        break;
                    case Direction.SW:
                        // Facing SW, (20.0, 30.0) gives (24, 29).
                        stretcherPos = new Vector2i((int)m_state.m_position.m_x + 4, (int)m_state.m_position.m_y - 1);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else // Hospital Ambulance
            {
                // A hospital ambulance at (9.4, 12.8) casts to (9, 12) and puts the stretcher 7
                // rows up, at (9, 19).
                stretcherPos = new Vector2i((int)m_state.m_position.m_x, (int)m_state.m_position.m_y + 7);
            }
            // The patient appears at the vehicle's exact float position before being attached to
            // the stretcher.
            m_state.m_patient.GetEntity().GetComponent<WalkComponent>().ForceWorldPosition(m_state.m_position.m_x, m_state.m_position.m_y);
            // This stretcher faces NE. GoFetchPatient uses NW for the external ambulance.
            CompositeObject stretcherComposite = floorObj.AddCompositeObject(Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_STRETCHER"), stretcherPos, Direction.NE, Color.black, null, false, true);
            // The search returns the closest stretcher_patient object to stretcherPos that staff
            // may use. This may be an existing stretcher rather than the one just added.
            TileObject stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(stretcherPos, floor, MapScriptInterface.Instance.GetActiveDepartment(), "stretcher_patient", AccessRights.STAFF, null, false, true, false, false);
            if (stretcher == null)
            {
                if (stretcherComposite != null)
                {
                    // Part 1 of the stretcher composite is the patient side. Part 0, used as
                    // movingSide below, is where the paramedic holds it.
                    stretcher = stretcherComposite.m_compositeObjectPersistentData.m_parts[1].GetEntity();
                    Debug.LogWarning("Stretcher not available, using composite part directly!");
                }
                else
                {
                    Debug.LogWarning("No stretcher, occupied!");
                    return false;
                }
            }
            // Seats the patient on the stretcher and moves them to its floor before the lying
            // animation starts.
            patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn = stretcher;
            patient.GetComponent<WalkComponent>().Floor = floorObj;
            patient.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(stretcher.Orientation));
            patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
            patient.GetComponent<WalkComponent>().m_state.m_lying = true;
            patient.GetComponent<StretcherComponent>().MoveToStretcher(stretcher);
            // The patient is switched to DeliveredByAmbulance and made visible in the same step,
            // so they never show up in another state.
            patientBehavior.SwitchState(PatientState.DeliveredByAmbulance);
            patientBehavior.m_state.m_hidden = false;
            // The moving side is taken from whichever composite the found stretcher belongs to,
            // not necessarily the one added above.
            TileObject movingSide = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();
            Entity paramedic = m_state.m_paramedic.GetEntity();
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = false;
            // PD-2583 - don't let patient get angry
            patient.GetComponent<MoodComponent>().Reset(-1f);
            // Resets the patient's mood and recomputes their total satisfaction.
            patient.GetComponent<MoodComponent>().UpdateTotalSatisfaction();
            // Links patient, paramedic and both stretcher halves both ways, so the stretcher and
            // the paramedic's behaviour can each find the other parties.
            patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_currentPatient = patient;
            patient.GetComponent<StretcherComponent>().m_state.m_stretcherMovingCharacterSide = movingSide;
            patient.GetComponent<StretcherComponent>().m_state.m_stretcherPatientSide = stretcher;
            // Places the paramedic at the moving side's default attach point, facing its default
            // stretcher orientation, and stops any walk in progress.
            paramedic.GetComponent<WalkComponent>().ForceWorldPosition(movingSide.GetDefaultAttachedCharacterPosition().m_x, movingSide.GetDefaultAttachedCharacterPosition().m_y);
            paramedic.GetComponent<WalkComponent>().Stop();
            paramedic.GetComponent<AnimModelComponent>().SetDirection(movingSide.GetDefaultStretcherOrientation());
            patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            // Both halves are attached and used by the paramedic, then picked up through
            // MapScriptInterface, so they travel with the paramedic instead of staying on their
            // tiles.
            movingSide.SetAttachedToCharacter(true);
            movingSide.User = paramedic;
            stretcher.SetAttachedToCharacter(true);
            stretcher.User = paramedic;
            MapScriptInterface.Instance.PickUpObject(stretcher);
            MapScriptInterface.Instance.PickUpObject(movingSide);
            // Called last, after every link above is in place.
            patientBehavior.SetupDeliveredByAmbulance();
            return true;
        }

        /// <summary>
        /// Sends the external ambulance's paramedic to bring the patient out to the vehicle. It
        /// adds a stretcher beside the ambulance and attaches the paramedic to it. The stretcher
        /// trip is aimed at the ambulance's loading tile, and
        /// UpdateExternalAmbulanceWaitingForParamedic then waits for the stretcher to go idle.
        /// </summary>
        private void GoFetchPatient()
        {
            // Read before the null check below. It is used only after that check has passed.
            Entity patient = m_state.m_patient.GetEntity();

            // Makes sure a paramedic exists, even when the patient turns out to be gone.
            if (m_state.m_paramedic.GetEntity() == null)
            {
                CreateParamedic();
            }
            if (m_state.m_patient.GetEntity() == null)
            {
                LogError("External ambulance was transporting away a deleted patient!");
                return;
            }

            Entity paramedic = m_state.m_paramedic.GetEntity();
            // The loading tile is one column and three rows from the ambulance. For example, (9.0,
            // 20.0) gives (10, 23). The stretcher is added there and is also the trip's
            // destination.
            Vector2i ambPos = new Vector2i((int)m_state.m_position.m_x + 1, (int)m_state.m_position.m_y + 3);
            // External ambulances always load on the ground floor, and the search below uses floor
            // index 0 to match.
            CompositeObject stretcherComposite = Hospital.Instance.GetGroundFloor().AddCompositeObject(
                Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_STRETCHER"),
                ambPos, Direction.NW, Color.black, null, false, true);
            // As in SetupPatient, the closest stretcher_patient object near the loading tile is
            // used, not necessarily the new one.
            TileObject stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(ambPos, 0, MapScriptInterface.Instance.GetActiveDepartment(), "stretcher_patient", AccessRights.STAFF, null, false, true, false, false);
            // Fallback: a second stretcher is put 10 rows out. The search is centred on the
            // second spot, and a null result here would throw on the next line.
            if (stretcher == null)
            {
                Vector2i ambPos2 = new Vector2i((int)m_state.m_position.m_x, (int)m_state.m_position.m_y + 10);
                stretcherComposite = Hospital.Instance.GetGroundFloor().AddCompositeObject(
                    Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_STRETCHER"),
                    ambPos2, Direction.NW, Color.black, null, false, true);
                stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(ambPos2, 0, MapScriptInterface.Instance.GetActiveDepartment(), "stretcher_patient", AccessRights.STAFF, null, false, true, false, false);
            }
            // The paramedic grips part 0 of the found stretcher's composite.
            TileObject movingSide = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = false;
            patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_currentPatient = patient;
            patient.GetComponent<StretcherComponent>().m_state.m_stretcherMovingCharacterSide = movingSide;
            patient.GetComponent<StretcherComponent>().m_state.m_stretcherPatientSide = stretcher;
            paramedic.GetComponent<WalkComponent>().ForceWorldPosition(movingSide.GetDefaultAttachedCharacterPosition().m_x, movingSide.GetDefaultAttachedCharacterPosition().m_y);
            paramedic.GetComponent<AnimModelComponent>().SetDirection(movingSide.GetDefaultStretcherOrientation());
            // Starts the stretcher trip to the loading tile, with the patient covered and the
            // paramedic walking. The stretcher is destroyed and the bed freed at the end. A
            // failure is only logged, and the links below are still set.
            if (!patient.GetComponent<StretcherComponent>().SetDestination(new Vector2f(ambPos), LyingState.COVERED,
                            StretcherUse.DESTROY_STRETCHER, BedReservation.FREE_BED,
                            paramedic, MovementType.WALKING))
            {
                LogError("Can't transport to ambulance!");
            }
            // The moving character is set again after SetDestination, so the paramedic is still
            // linked whatever that call changed.
            patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            movingSide.SetAttachedToCharacter(true);
            movingSide.User = paramedic;
            stretcher.SetAttachedToCharacter(true);
            stretcher.User = paramedic;
            MapScriptInterface.Instance.PickUpObject(stretcher);
            MapScriptInterface.Instance.PickUpObject(movingSide);
        }

        /// <summary>
        /// Only sets the flag. Update keeps running the state machine and skips only the
        /// active-today mark.
        /// </summary>
        public void SetStop(bool stopped)
        {
            m_state.m_stopped = stopped;
        }

        /// <summary>
        /// Reports the flag set by SetStop.
        /// </summary>
        public bool IsStopped()
        {
            return m_state.m_stopped;
        }

        // PD-2739 it seems like somehow, while an ambulance is a mission, the paramedic gets 'free' it seems and the stretcher does not get destroyed.
        private void DEBUG_ClearAbandonedStretchers()
        {
            // Matches are collected first and removed in a second loop, so m_movingObjects is not
            // modified while it is being enumerated.
            List<TileObject> objectsToDestroy = new List<TileObject>();

            // Only ground-floor moving objects are scanned, so stretchers on upper floors are
            // never swept here.
            foreach (TileObject movingObj in Hospital.Instance.GetGroundFloor().m_movingObjects)
            {
                // Only objects in the road strip, x up to 9, are considered; an ambulance's own
                // parts (driving there) are no stretchers.
                if (movingObj.m_state.m_position.m_x <= 9 && !movingObj.HasTag("ambulance"))
                {
                    // Any object on the road strip still used by this vehicle's own paramedic is
                    // removed, whoever owns it.
                    if (movingObj.m_state.m_user == m_state.m_paramedic)
                    {
                        movingObj.LogError("Clearing abandoned stretcher assigned to paramedic " + m_state.m_paramedic);
                        objectsToDestroy.Add(movingObj);
                    }
                    else if (movingObj.m_state.m_owner == null &&
                        movingObj.m_state.m_user.GetEntity() != null &&
                        movingObj.m_state.m_user.GetEntity().GetComponent<BehaviorParamedic>() != null &&
                        movingObj.m_state.m_user.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_paramedicState == ParamedicState.Idle &&
                        movingObj.m_state.m_user.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_currentPatient.GetEntity() == null)
                    {
                        // Also catches ownerless objects held by any idle paramedic with no
                        // current patient, including other vehicles' paramedics.
                        movingObj.LogError("Clearing abandoned stretcher assigned to idle paramedic " + movingObj.m_state.m_user.GetEntity().Name);
                        objectsToDestroy.Add(movingObj);
                    }
                    else if (movingObj.m_state.m_owner == null && movingObj.m_state.m_user == null)
                    {
                        movingObj.LogError("Clearing abandoned stretcher on the road");
                        objectsToDestroy.Add(movingObj);
                    }
                }
            }

            // The objects are only removed from the ground floor's moving-object list; this method
            // makes no other cleanup call.
            foreach (TileObject objToDestroy in objectsToDestroy)
            {
                Hospital.Instance.GetGroundFloor().m_movingObjects.Remove(objToDestroy);
            }
        }
    }
}
