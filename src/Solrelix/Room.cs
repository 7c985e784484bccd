/*
 * Models a room on one floor as an entity whose bounds and covered-tile bitmap, kept in
 * RoomPersistentData, define which tiles belong to it. Construction, AddRange and Crop edit that
 * bitmap and then call CacheData, which derives tile count, biggest rectangular area, center and
 * size validity. Most queries scan the bounding box and keep only tiles that pass
 * IsPositionInRoom. Update, run per tick, moves the sound source, fades the character light and
 * accumulates used and free time that becomes hourly day or night usage samples. Three waiting
 * queues decide whose turn it is to use the room.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GLib;

namespace Solrelix 
{
	public class Room : Entity 
	{
		/// <summary>
		/// Holds all saved state; the other fields are derived or transient and rebuilt by
		/// CacheData or at runtime.
		/// </summary>
		public RoomPersistentData                  m_roomPersistentData;

        /// <summary>
        /// The full-room sound currently playing, or null. EnqueueCharacter and CheckAmbience start
        /// it; DequeueCharacter and CheckAmbience fade it out and clear it.
        /// </summary>
        private SoundEvent                         m_soundEvent;
        private int                                m_tileCount;
        private Vector2f                           m_center;
        private Vector2f                           m_top;
        private Vector2f                           m_bottom;
        /// <summary>
        /// Biggest rectangle of covered tiles in world coordinates; center, top and bottom come
        /// from it rather than from the full bounds.
        /// </summary>
        private Range2i                            m_biggestArea;
        /// <summary>
        /// True when the biggest area is smaller than the room type's minimum size; recomputed by
        /// every CacheData call.
        /// </summary>
        public  bool                               m_sizeInvalid;

        /// <summary>
        /// Caps the character light factor at 1.0, and is also the timer value below which fading
        /// starts.
        /// </summary>
        private const float                        CHARACTER_LIGHT_LEVEL        = 1.0f;
        /// <summary>
        /// Seconds the character light stays on after ActivateCharacterLight; during the last
        /// CHARACTER_LIGHT_LEVEL second it fades.
        /// </summary>
        private const float                        CHARACTER_LIGHT_TIMER        = 2.5f;

        /// <summary>
        /// Normalizes the two corners: bottom takes the per-axis minimum clamped to at least 0, and
        /// top takes the per-axis maximum clamped to the floor size minus one. For corners (5,2)
        /// and (1,7) on a 10x10 floor, bottom is (1,2) and top is (5,7). The covered bitmap is then
        /// 5x6 with every tile set.
        /// </summary>
        public Room (GameDBRoomType roomType, Vector2i positionTop, Vector2i positionBotton, Floor floor) : base("Room", 65u)
        {
            m_roomPersistentData                                  = new RoomPersistentData();
            // Twelve hourly slots per shift, matching the loops in AddUsageStatisticDay and
            // AddUsageStatisticNight.
            m_roomPersistentData.m_usageStatisticsDay             = new float[12];
            m_roomPersistentData.m_usageStatisticsNight           = new float[12];
            m_roomPersistentData.m_roomType                       = roomType;
            Vector2i m_positionBottom                             = new Vector2i(Math.Max(0, Math.Min(positionTop.m_x, positionBotton.m_x)), Math.Max(0, Math.Min(positionTop.m_y, positionBotton.m_y)));
            Vector2i m_positionTop                                = new Vector2i(Math.Min(Math.Max(positionTop.m_x, positionBotton.m_x), floor.Size.m_x - 1), Math.Min(Math.Max(positionTop.m_y, positionBotton.m_y), floor.Size.m_y - 1));
            m_roomPersistentData.m_positionBottom                 = m_positionBottom;
            m_roomPersistentData.m_positionTop                    = m_positionTop;
            m_roomPersistentData.m_coveredTiles                   = new BoolArraySerializable(m_positionTop.m_x - m_positionBottom.m_x + 1, m_positionTop.m_y - m_positionBottom.m_y + 1, true);
            m_roomPersistentData.m_characterQueue                 = new List<EntityIDPointer<Entity>>();
            m_roomPersistentData.m_characterQueueLab              = new List<EntityIDPointer<Entity>>();
            m_roomPersistentData.m_characterQueueUnits            = new List<EntityIDPointer<Entity>>();
            m_roomPersistentData.m_assignedJanitors               = new List<EntityIDPointer<Entity>>();
            m_roomPersistentData.m_nearbyRooms                    = new List<EntityIDPointer<Room>>();
            m_roomPersistentData.m_nearbyRoomTypeCount            = new FakeMap<GameDBPointer<GameDBRoomType>, Int32>();
            // Update positions this sound source every tick.
            AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
            m_roomPersistentData.m_floorIndex                     = floor.m_floorIndex;
            // Runs last because it reads both the bitmap and the room type set above.
            CacheData();
        }
		
        /// <summary>
        /// Repairs loaded data. Missing queues, maps, light array and statistics arrays are
        /// recreated empty, and a non-empty segment list is converted into bounds and a bitmap.
        /// </summary>
        public Room(RoomPersistentData roomPersistentData)
        {
            m_roomPersistentData = roomPersistentData;
            if (m_roomPersistentData.m_characterQueue == null)
            {
                m_roomPersistentData.m_characterQueue = new List<EntityIDPointer<Entity>>();
            }
            if (m_roomPersistentData.m_characterQueueLab == null)
            {
                m_roomPersistentData.m_characterQueueLab = new List<EntityIDPointer<Entity>>();
            }
            if (m_roomPersistentData.m_characterQueueUnits == null)
            {
                m_roomPersistentData.m_characterQueueUnits = new List<EntityIDPointer<Entity>>();
            }
            if (m_roomPersistentData.m_nearbyRooms == null)
            {
                m_roomPersistentData.m_nearbyRooms = new List<EntityIDPointer<Room>>();
            }
            if (m_roomPersistentData.m_nearbyRoomTypeCount == null)
            {
                m_roomPersistentData.m_nearbyRoomTypeCount = new FakeMap<GameDBPointer<GameDBRoomType>, Int32>();
            }
            // Bounds are the minimum of the segment bottoms and the maximum of the segment tops,
            // then every tile of each segment is set. For segments (0,0)-(1,1) and (3,0)-(3,2),
            // the bounds are (0,0)-(3,2): a 4x3 bitmap with 7 tiles set.
            if (m_roomPersistentData.m_segments != null && m_roomPersistentData.m_segments.Count > 0)
            {
                Int32 minX = Int32.MaxValue;
                Int32 minY = Int32.MaxValue;
                Int32 maxX = 0;
                Int32 maxY = 0;
                foreach (RoomSegment segment in m_roomPersistentData.m_segments)
                {
                    minX = Math.Min(minX, segment.m_positionBottom.m_x);
                    minY = Math.Min(minY, segment.m_positionBottom.m_y);
                    maxX = Math.Max(maxX, segment.m_positionTop.m_x);
                    maxY = Math.Max(maxY, segment.m_positionTop.m_y);
                }
                m_roomPersistentData.m_positionBottom   = new Vector2i(minX, minY);
                m_roomPersistentData.m_positionTop      = new Vector2i(maxX, maxY);
                m_roomPersistentData.m_coveredTiles     = new BoolArraySerializable(maxX - minX + 1, maxY - minY + 1);
                foreach (RoomSegment s in m_roomPersistentData.m_segments)
                {
                    for (int x = s.m_positionBottom.m_x; x <= s.m_positionTop.m_x; ++x)
                    {
                        for (int y = s.m_positionBottom.m_y; y <= s.m_positionTop.m_y; ++y)
                        {
                            m_roomPersistentData.m_coveredTiles.m_data[x - m_roomPersistentData.m_positionBottom.m_x, y - m_roomPersistentData.m_positionBottom.m_y] = true;
                        }
                    }
                }
                // Cleared after conversion, so the bitmap is the only source of coverage and this
                // conversion runs only once for this data.
                m_roomPersistentData.m_segments.Clear();
            }
            // Guarantees three channels, since UpdateLightLevel writes indexes 0 to 2 without
            // checking the length.
            if (m_roomPersistentData.m_lightLevel == null || m_roomPersistentData.m_lightLevel.Length < 3)
            {
                m_roomPersistentData.m_lightLevel = new Int32[3]{0, 0, 0};
            }
            if (m_roomPersistentData.m_usageStatisticsDay == null)
            {
                m_roomPersistentData.m_usageStatisticsDay = new float[12];
            }
            if (m_roomPersistentData.m_usageStatisticsNight == null)
            {
                m_roomPersistentData.m_usageStatisticsNight = new float[12];
            }
            if (m_roomPersistentData.m_assignedJanitors == null)
            {
                m_roomPersistentData.m_assignedJanitors = new List<EntityIDPointer<Entity>>();
            }
            AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
            // Unlike the other constructor, the floor index is kept as loaded rather than taken
            // from a floor.
            CacheData();
        }

        public override Object GetPersistentData()
		{
			return m_roomPersistentData;
		}
		
		/// <summary>
		/// updateCount * deltaTime is the total time covered by this call, so batched updates
		/// advance the light and statistics timers as much as separate calls would.
		/// </summary>
		public override void Update(Int32 updateCount, float deltaTime) 
		{
            SoundSourceComponent ssc = GetComponent<SoundSourceComponent>();
            if (ssc != null)
            {
                // The sound source follows the cached center on the room's own floor.
                GetComponent<SoundSourceComponent>().SetPosition(GetCenter(), false, GetFloorIndex());
                GetComponent<SoundSourceComponent>().SoundEngineUpdate(deltaTime);
            }
            UpdateLightFading(updateCount * deltaTime);
            UpdateProcedureStatistics(updateCount * deltaTime);
            // A janitor who has gone home cannot keep the room reserved. The reservation is
            // dropped, and an error is logged on that janitor.
            if (m_roomPersistentData.m_reservedByCharacter != null && m_roomPersistentData.m_reservedByCharacter.GetEntity() != null && m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>() != null && m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>().m_state.m_janitorState == BehaviorJanitorState.AtHome)
            {
                m_roomPersistentData.m_reservedByCharacter.GetEntity().LogError("Cleared janitor at home still reserving a room");
                m_roomPersistentData.m_reservedByCharacter = null;
            }
            // Cleared at the end of every update, after the statistics have read it. Whoever lies
            // in the room must set it again each tick for that time to count as used.
            m_roomPersistentData.m_currentLyingPatient = null;
        }

        private void UpdateLightFading(float deltaTime)
        {
            m_roomPersistentData.m_characterLightTimer -= deltaTime;
            // Light is only recomputed inside the fade window, because before it the character
            // contribution stays at full 255. Once the timer passes zero, a last recompute adds no
            // character light and the light is switched off.
            if (m_roomPersistentData.m_characterLightOn && m_roomPersistentData.m_characterLightTimer < CHARACTER_LIGHT_LEVEL)
            {
                UpdateLightLevel(Hospital.Instance.GetCurrentFloor());
                if (m_roomPersistentData.m_characterLightTimer < 0.0f) 
                { 
                    m_roomPersistentData.m_characterLightOn = false;
                }
            }
        }

        /// <summary>
        /// Splits elapsed time into used and free. Stat labs weigh it by researcher occupancy;
        /// other rooms count it as used while a procedure owner or a lying patient is set. When the
        /// two totals together exceed one in-game hour, one usage percentage is pushed to the
        /// current shift's history and both totals reset.
        /// </summary>
        private void UpdateProcedureStatistics(float deltaTime)
        {
            if (m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab"))
            {
                UpdateProcedureStatisticsLab(deltaTime);
            }
            else
            {
                if (m_roomPersistentData.m_currentProcedureOwner != null && m_roomPersistentData.m_currentProcedureOwner.GetEntity() == null) 
                {
                    // Drops an owner whose entity no longer exists; otherwise the room would stay
                    // counted as used.
                    LogWarning("Cleaned up room reserved by a deleted script"); 
                    m_roomPersistentData.m_currentProcedureOwner = null;
                }

                if (m_roomPersistentData.m_currentProcedureOwner != null || m_roomPersistentData.m_currentLyingPatient != null)
                {
                    m_roomPersistentData.m_timeUsedLastHour += deltaTime;
                }
                else
                {
                    m_roomPersistentData.m_timeFreeLastHour += deltaTime;
                }
            }

            float hourInSec = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1.0f);
            if (m_roomPersistentData.m_timeFreeLastHour + m_roomPersistentData.m_timeUsedLastHour > hourInSec) // statistics are reevaluated every in game hour
            {
                float usage;
                // Usage depends on the room tag. Hospitalization uses bed reservation, pharmacy
                // uses 33 points per waiting patient capped at 200, gift shops get 0 or 100, and
                // other rooms get the used share of the hour. Four waiting pharmacy patients give
                // min(200, 132) = 132; seven give 200.
                if (m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization"))
                {
                    usage = GetBedReservationPercent(Hospital.Instance.m_floors[GetFloorIndex()]);
                }
                else if (m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy"))
                {
                    usage = Math.Min(200, Hospital.Instance.m_currentHospitalStatus.m_patientsWaitingForPharmacy * 33);
                }
                else if (m_roomPersistentData.m_roomType.Entry.HasTag("gift_shop"))
                {
                    usage = Hospital.Instance.m_currentHospitalStatus.m_visitorsWaitingForGiftShop > 0 ? 100 : 0;
                }
                else
                {
                    // Example: 30 s used and 90 s free give 100*30/120 = 25 percent.
                    usage = 100.0f * m_roomPersistentData.m_timeUsedLastHour / (m_roomPersistentData.m_timeFreeLastHour + m_roomPersistentData.m_timeUsedLastHour);
                }
                // The sample goes to the shift active when the hour completes, even if part of
                // that hour fell in the other shift.
                if (DayTime.Instance.GetShift() == Shift.DAY)
                {
                    AddUsageStatisticDay(usage);
                }
                else
                {
                    AddUsageStatisticNight(usage);
                }
                
                m_roomPersistentData.m_timeUsedLastHour = 0.0f;
                m_roomPersistentData.m_timeFreeLastHour = 0.0f;
            }
        }

        /// <summary>
        /// Counts lab procedures assigned to this room that keep a researcher busy. Excluded are
        /// those with sampling finished, those with results ready and an equipment index at or past
        /// the required equipment count, and samples still on their way from a sleeping
        /// hospitalized patient. Occupancy is that count divided by the staffed PCs for the current
        /// shift, capped at 1.0. Three procedures and two staffed PCs give 1.0; one procedure and
        /// four PCs give 0.25 used and 0.75 free.
        /// </summary>
        private void UpdateProcedureStatisticsLab(float deltaTime)
        {
            Int32 researcherOccupation = 0;
            foreach (LabProcedure lp in LabProcedureManager.Instance.m_labProcedures)
            {
                if (lp.m_state.m_statLab != null && lp.m_state.m_statLab.GetEntity() == this)
                {
                    GameDBExamination exam = lp.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
                    // The length of the required equipment list serves as the limit that the
                    // equipment index is compared against.
                    Int32 maxResearchers   = exam.Procedure.RequiredEquipment.Length;
                    if (lp.m_state.m_labProcedureState == LabProcedureState.SamplingFinished)
                    {
                        continue;
                    }
                    else if (lp.m_state.m_labProcedureState == LabProcedureState.ResultsReady && lp.m_state.m_equipmentIndex >= maxResearchers)
                    {
                        continue;
                    }
                    else if (lp.m_state.m_labProcedureState == LabProcedureState.SampleBeingDelivered && (lp.m_state.m_patient != null && lp.m_state.m_patient.GetEntity() != null && lp.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Sleeping))
                    {
                        continue;
                    }
                    researcherOccupation++;
                }
            }
            // Math.Max keeps the divisor at least 1, so with no staffed PC any single active
            // procedure makes the room fully used.
            Int32 employeeCount           = Math.Max(1, GetEmployeeCount(DayTime.Instance.GetShift()));
            float researcherOccupationRaw = Math.Min(1.0f, (float)researcherOccupation / employeeCount);

            m_roomPersistentData.m_timeUsedLastHour += researcherOccupationRaw * deltaTime;
            m_roomPersistentData.m_timeFreeLastHour += (1.0f - researcherOccupationRaw) * deltaTime;
        }

        /// <summary>
        /// Shifts the 12-slot history left, dropping the oldest sample at index 0, and writes the
        /// new sample at index 11. The average is then recomputed over all 12 slots. Empty slots
        /// count as 0, so after one sample of 60 the average is 5.
        /// </summary>
        private void AddUsageStatisticDay(float percent)
        {
            for (int i = 1; i < 12; ++i)
            {
                m_roomPersistentData.m_usageStatisticsDay[i - 1] = m_roomPersistentData.m_usageStatisticsDay[i];
            }
            m_roomPersistentData.m_usageStatisticsDay[11] = percent;
            m_roomPersistentData.m_usageStatisticsAverageDay = 0.0f;
            for (int i = 0; i < 12; ++i)
            {
                m_roomPersistentData.m_usageStatisticsAverageDay += m_roomPersistentData.m_usageStatisticsDay[i] / 12.0f;
            }
        }

        /// <summary>
        /// Same rolling 12-slot history and average as the day version, kept for the night shift.
        /// </summary>
        private void AddUsageStatisticNight(float percent)
        {
            for (int i = 1; i < 12; ++i)
            {
                m_roomPersistentData.m_usageStatisticsNight[i - 1] = m_roomPersistentData.m_usageStatisticsNight[i];
            }
            m_roomPersistentData.m_usageStatisticsNight[11] = percent;
            m_roomPersistentData.m_usageStatisticsAverageNight = 0.0f;
            for (int i = 0; i < 12; ++i)
            {
                m_roomPersistentData.m_usageStatisticsAverageNight += m_roomPersistentData.m_usageStatisticsNight[i] / 12.0f;
            }
        }

        /// <summary>
        /// Converts to bitmap coordinates relative to the bottom corner; positions outside the
        /// bitmap return false instead of indexing out of range. With bottom (2,3), position (4,3)
        /// reads cell (2,0).
        /// </summary>
        public bool IsPositionInRoom(Vector2i position)
        {
            Vector2i localPos = position - m_roomPersistentData.m_positionBottom;
            if (localPos.m_x < 0 || localPos.m_x >= m_roomPersistentData.m_coveredTiles.m_sizeX || localPos.m_y < 0 || localPos.m_y >= m_roomPersistentData.m_coveredTiles.m_sizeY)
            {
                return false;
            }
            return m_roomPersistentData.m_coveredTiles.m_data[localPos.m_x, localPos.m_y];
        }

        /// <summary>
        /// Routes the character to one of three queues. A patient whose lab specialist exists goes
        /// to the lab queue when that specialist's home room is tagged stat_lab, and otherwise to
        /// the units queue. Everyone else goes to the main queue. Each add happens at most once per
        /// queue, CheckQueue then purges stale entries, and sorting by priority is optional.
        /// </summary>
        public void EnqueueCharacter(Entity character, bool sort = true)
        {
            if (character.GetComponent<BehaviorPatient>() != null && character.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.GetEntity() != null)
            {
                // The specialist must have an EmployeeComponent, since it is read without a null
                // check.
                Room statlab = character.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                if (statlab != null && statlab.m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab"))
                {
                    if (!m_roomPersistentData.m_characterQueueLab.Contains(character))
                    {
                        m_roomPersistentData.m_characterQueueLab.Add(character);
                    }
                    CheckQueue(m_roomPersistentData.m_characterQueueLab);
                    if (sort)
                    {
                        SortQueue(m_roomPersistentData.m_characterQueueLab);
                    }
                }
                else
                {
                    if (!m_roomPersistentData.m_characterQueueUnits.Contains(character))
                    {
                        m_roomPersistentData.m_characterQueueUnits.Add(character);
                    }
                    CheckQueue(m_roomPersistentData.m_characterQueueUnits);
                    if (sort)
                    {
                        SortQueue(m_roomPersistentData.m_characterQueueUnits);
                    }
                }
            }
            else
            {
                if (!m_roomPersistentData.m_characterQueue.Contains(character))
                {
                    m_roomPersistentData.m_characterQueue.Add(character);
                }
                CheckQueue(m_roomPersistentData.m_characterQueue);
                if (sort)
                {
                    SortQueue(m_roomPersistentData.m_characterQueue);
                }

                // Only the main queue drives the full-room sound. It starts once three or more are
                // waiting and nothing is playing. With more than three, an existing sound's volume
                // is set to the event's VolumeDB plus the queue length, at most 6: five waiting
                // give base plus 5.
                if (m_roomPersistentData.m_characterQueue.Count >= 3 && m_soundEvent == null)
                {
                    if (m_roomPersistentData.m_roomType.Entry.FullRoomSoundEvent != null)
                    {
                        m_soundEvent = GetComponent<SoundSourceComponent>().PlaySoundEvent(m_roomPersistentData.m_roomType.Entry.FullRoomSoundEvent.Entry, SoundEventCategory.SFX, 1.0f, -40.0f, false, true);
                    }
                }
                else if (m_roomPersistentData.m_characterQueue.Count > 3 && m_soundEvent != null)
                {
                    m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + Math.Min(6, m_roomPersistentData.m_characterQueue.Count));
                }
            }
        }

        /// <summary>
        /// Counts patients of this room's department who are hospitalized, sitting on their
        /// assigned bed and located in this room. One or more start the full-room sound with a
        /// small random variation and a volume raised by up to 3; none fades the sound out over 2
        /// seconds. The room must have a department, because its patient list is read directly.
        /// </summary>
        public void CheckAmbience()
        {
            int usingHospitalizationCounter = 0;
            if (m_roomPersistentData.m_roomType.Entry.FullRoomSoundEvent != null)
            {
                foreach (EntityIDPointer<Entity> entityId in m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_patients)
                {
                    Entity patient = entityId.GetEntity();
                    if (patient != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<HospitalizationComponent>().m_state.m_bed != null && patient.GetComponent<WalkComponent>().IsSittingOn(patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity()) && MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()) == this)
                    {
                        usingHospitalizationCounter++;
                    }
                }
                if (usingHospitalizationCounter >= 1 && m_soundEvent == null)
                {
                    m_soundEvent = GetComponent<SoundSourceComponent>().PlaySoundEvent(m_roomPersistentData.m_roomType.Entry.FullRoomSoundEvent.Entry, SoundEventCategory.SFX, 1.0f + UnityEngine.Random.Range(-0.1f, 0.1f), 0.0f, false, true);
                    if (m_soundEvent != null)
                    {
                        m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + Math.Min(3, usingHospitalizationCounter));
                    }
                }
                else if (usingHospitalizationCounter == 0 && m_soundEvent != null)
                {
                    m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + Math.Min(3, usingHospitalizationCounter));
                    if (usingHospitalizationCounter == 0)
                    {
                        m_soundEvent.FadeOut(2.0f);
                        m_soundEvent = null;
                    }
                }
            }
        }


        /// <summary>
        /// The sound adjustment uses the main queue length before the character is removed. A
        /// length of exactly 3 at that point fades the sound out over 2 seconds and forgets it. The
        /// character is then removed from every queue that holds it, and all three queues are
        /// purged of deleted characters.
        /// </summary>
        public void DequeueCharacter(Entity character)
        {
            if (m_soundEvent != null)
            {
                m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + Math.Min(6, m_roomPersistentData.m_characterQueue.Count));
                if (m_roomPersistentData.m_characterQueue.Count == 3)
                {
                    m_soundEvent.FadeOut(2.0f);
                    m_soundEvent = null;
                }
            }
            if (m_roomPersistentData.m_characterQueueLab.Contains(character))
            {
                m_roomPersistentData.m_characterQueueLab.Remove(character);
            }
            if (m_roomPersistentData.m_characterQueue.Contains(character))
            {
                m_roomPersistentData.m_characterQueue.Remove(character);
            }
            if (m_roomPersistentData.m_characterQueueUnits.Contains(character))
            {
                m_roomPersistentData.m_characterQueueUnits.Remove(character);
            }
            CheckQueue(m_roomPersistentData.m_characterQueueLab);
            CheckQueue(m_roomPersistentData.m_characterQueueUnits);
            CheckQueue(m_roomPersistentData.m_characterQueue);
        }

        /// <summary>
        /// Returns true when all queues are empty or when the character heads any of them.
        /// Otherwise each queue is scanned in order: entries not yet waiting are passed over, but
        /// the first waiting entry that is not the character ends that queue's scan. In a main
        /// queue of A walking, then B and C waiting, B gets true and C gets false.
        /// </summary>
        public bool IsCharactersTurn(Entity character)
        {
            if (m_roomPersistentData.m_characterQueue.Count == 0 && m_roomPersistentData.m_characterQueueLab.Count == 0 && m_roomPersistentData.m_characterQueueUnits.Count == 0)
            {
                return true;
            }
            if (m_roomPersistentData.m_characterQueue.Count > 0 && m_roomPersistentData.m_characterQueue[0] == character)
            {
                return true;
            }
            if (m_roomPersistentData.m_characterQueueLab.Count > 0 && m_roomPersistentData.m_characterQueueLab[0] == character)
            {
                return true;
            }
            if (m_roomPersistentData.m_characterQueueUnits.Count > 0 && m_roomPersistentData.m_characterQueueUnits[0] == character)
            {
                return true;
            }
            foreach (EntityIDPointer<Entity> otherCharacter in m_roomPersistentData.m_characterQueueLab)
            {
                // Lab and units queues only receive patients from EnqueueCharacter, so
                // BehaviorPatient is read directly.
                BehaviorPatient patient = otherCharacter.GetEntity().GetComponent<BehaviorPatient>();
                if (patient.m_state.m_patientState == PatientState.WaitingSitting || patient.m_state.m_patientState == PatientState.WaitingStandingIdle)
                {
                    if (otherCharacter != character) 
                    {
                        break;
                    }
                }
                if (otherCharacter == character)
                {
                    return true;
                }
            }
            foreach (EntityIDPointer<Entity> otherCharacter in m_roomPersistentData.m_characterQueueUnits)
            {
                BehaviorPatient patient = otherCharacter.GetEntity().GetComponent<BehaviorPatient>();
                if (patient.m_state.m_patientState == PatientState.WaitingSitting || patient.m_state.m_patientState == PatientState.WaitingStandingIdle)
                {
                    if (otherCharacter != character) 
                    {
                        break;
                    }
                }
                if (otherCharacter == character)
                {
                    return true;
                }
            }
            // The main queue mixes patients and visitors. The caller's own component decides which
            // waiting states apply, and every scanned entry is read as that same type.
            if (character.GetComponent<BehaviorPatient>() != null)
            {
                foreach (EntityIDPointer<Entity> otherCharacter in m_roomPersistentData.m_characterQueue)
                {
                    BehaviorPatient patient = otherCharacter.GetEntity().GetComponent<BehaviorPatient>();
                    if (patient.m_state.m_patientState == PatientState.WaitingSitting || patient.m_state.m_patientState == PatientState.WaitingStandingIdle)
                    {
                        if (otherCharacter != character) 
                        {
                            break;
                        }
                    }
                    if (otherCharacter == character)
                    {
                        return true;
                    }
                }
            }
            else if (character.GetComponent<BehaviorVisitor>() != null)
            {
                foreach (EntityIDPointer<Entity> otherCharacter in m_roomPersistentData.m_characterQueue)
                {
                    BehaviorVisitor visitor = otherCharacter.GetEntity().GetComponent<BehaviorVisitor>();
                    if (visitor.m_state.m_visitorState == BehaviorVisitorState.WaitingInGiftShop || visitor.m_state.m_visitorState == BehaviorVisitorState.Spawned)
                    {
                        if (otherCharacter != character) 
                        {
                            break;
                        }
                    }
                    if (otherCharacter == character)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes null references and entries whose entity no longer resolves, logging an error
        /// for each. The index only advances when nothing was removed, so the element that shifts
        /// into the current slot is checked too.
        /// </summary>
        public void CheckQueue(List<EntityIDPointer<Entity>> characterQueue)
        {
            int current = 0;
            while (current < characterQueue.Count)
            {
                if (characterQueue[current] == null || !characterQueue[current].CheckEntity() || characterQueue[current].GetEntity() == null)
                {
                    LogError("Room queue had a deleted character.");
                    characterQueue.RemoveAt(current);
                }
                else
                {
                    ++current;
                }
            }
        }

        /// <summary>
        /// Orders by descending patient priority and puts non-patients after all patients.
        /// List.Sort is not stable, so entries of equal priority may change order. Every entry must
        /// resolve to an entity, which is why callers run CheckQueue first.
        /// </summary>
        public void SortQueue(List<EntityIDPointer<Entity>> characterQueue)
        {
            characterQueue.Sort(delegate(EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
            {
                BehaviorPatient patient1 = character1.GetEntity().GetComponent<BehaviorPatient>();
                BehaviorPatient patient2 = character2.GetEntity().GetComponent<BehaviorPatient>();
                if (patient1 == null && patient2 == null)
                {
                    return 0;
                }
                if (patient1 == null)
                {
                    return 1;
                }
                if (patient2 == null)
                {
                    return -1;
                }
                return patient1.m_state.m_priority > patient2.m_state.m_priority ? -1 : patient1.m_state.m_priority == patient2.m_state.m_priority ? 0 : 1;
            });
        }

        /// <summary>
        /// Derives all cached geometry from the bitmap. The biggest area is found in bitmap
        /// coordinates and moved to world coordinates by adding the bottom corner.
        /// </summary>
        public void CacheData()
        {
            m_tileCount                                 = m_roomPersistentData.m_coveredTiles.GetValueCount();
            Range2i biggestArea                         = m_roomPersistentData.m_coveredTiles.GetBiggestArea();
            m_biggestArea                               = new Range2i(biggestArea.m_start + m_roomPersistentData.m_positionBottom, biggestArea.m_end + m_roomPersistentData.m_positionBottom);
            // Center is the area's center shifted back by half a tile on both axes; top is the
            // area end minus one, bottom is its start.
            m_center                                    = m_biggestArea.GetCenter().subtract(new Vector2f(0.5f, 0.5f));
            m_top                                       = new Vector2f(m_biggestArea.m_end.m_x - 1, m_biggestArea.m_end.m_y - 1);
            m_bottom                                    = new Vector2f(m_biggestArea.m_start.m_x, m_biggestArea.m_start.m_y);
            // actualMinWidth is the shorter side and actualMinHeight the longer, so orientation
            // does not matter. The room is undersized when MinWidth + 1 exceeds the longer side or
            // MinHeight + 1 exceeds the shorter one. A 3x5 area with MinWidth 3 and MinHeight 2
            // tests 4 > 5 and 3 > 3, both false, so it is valid.
            Int32 actualMinWidth                        = Math.Min(biggestArea.GetSize().m_x, biggestArea.GetSize().m_y);
            Int32 actualMinHeight                       = Math.Max(biggestArea.GetSize().m_x, biggestArea.GetSize().m_y);
            m_sizeInvalid                               = (m_roomPersistentData.m_roomType.Entry.MinWidth + 1) > actualMinHeight || (m_roomPersistentData.m_roomType.Entry.MinHeight + 1) > actualMinWidth;
            // Marks the room dirty after every geometry change.
            SetDirty(true);
        }

        public Int32 GetTileCount()
        {
            return m_tileCount;
        }

        public Vector2f GetCenter()
        {
            return m_center;
        }

        public Vector2f GetTop()
        {
            return m_top;
        }
        
        public Vector2f GetBottom()
        {
            return m_bottom;
        }

        public Range2i GetBiggestAreaSegment()
        {
            return m_biggestArea;
        }

        /// <summary>
        /// Returns the room at the position only if one exists and has exactly the given type;
        /// otherwise returns null.
        /// </summary>
        public static Room GetSimilarNeighbour(GameDBRoomType roomType, Vector2i position, Floor floor)
        {
            Room neighbour = floor.GetRoomTileSafe(position.m_x, position.m_y);
            if (neighbour != null && neighbour.m_roomPersistentData.m_roomType.Entry == roomType)
            {
                return neighbour;
            }
            return null;
        }

        /// <summary>
        /// Grows the bounds to include the range, then copies the old bitmap into a new one,
        /// shifted by how far the bottom corner moved, before setting every tile of the range. Old
        /// bounds (2,2)-(4,4) and range (0,3)-(1,3) give new bounds (0,2)-(4,4) and offset (2,0),
        /// so old cell (0,0) lands at (2,0).
        /// </summary>
        public void AddRange(Range2i range)
        {
            Vector2i  oldPos                     = m_roomPersistentData.m_positionBottom;
            Vector2i  newPos                     = new Vector2i(Math.Min(m_roomPersistentData.m_positionBottom.m_x, range.m_start.m_x), Math.Min(m_roomPersistentData.m_positionBottom.m_y, range.m_start.m_y));   
            Vector2i  newEnd                     = new Vector2i(Math.Max(m_roomPersistentData.m_positionTop.m_x, range.m_end.m_x)        , Math.Max(m_roomPersistentData.m_positionTop.m_y   , range.m_end.m_y));   
            Vector2i  offset                     = oldPos - newPos;
            BoolArraySerializable newCoveredTiles= new BoolArraySerializable(newEnd.m_x - newPos.m_x + 1, newEnd.m_y - newPos.m_y + 1);
            BoolArraySerializable oldCoveredTiles= m_roomPersistentData.m_coveredTiles;
            for (int x = 0; x < oldCoveredTiles.m_sizeX; ++x)
            {
                for (int y = 0; y < oldCoveredTiles.m_sizeY; ++y)
                {
                    newCoveredTiles.m_data[x + offset.m_x, y + offset.m_y] = oldCoveredTiles.m_data[x, y];
                }
            }
            // Bounds are replaced before the range loop, because that loop indexes relative to the
            // new bottom corner.
            m_roomPersistentData.m_positionBottom= newPos;
            m_roomPersistentData.m_positionTop   = newEnd;
            m_roomPersistentData.m_coveredTiles  = newCoveredTiles;
            for (int x = range.m_start.m_x; x <= range.m_end.m_x; ++x)
            {
                for (int y = range.m_start.m_y; y <= range.m_end.m_y; ++y)
                {
                    m_roomPersistentData.m_coveredTiles.m_data[x - m_roomPersistentData.m_positionBottom.m_x, y - m_roomPersistentData.m_positionBottom.m_y] = true;
                }
            }
            CacheData();
        }

        /// <summary>
        /// Collects every object on each covered tile of the bounding box, scanning x first and
        /// then y.
        /// </summary>
        public List<TileObject> GetAllObjects(Floor floor)
        {
            List<TileObject> list = new List<TileObject>();
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        list.AddRange(floor.m_tileObjects[x, y].GetAllObjects());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// True if any covered tile's center object is tagged hospitalization and owned by an
        /// entity with a HospitalizationComponent; the bed need not be in use.
        /// </summary>
        public bool HasHospitalizedPatient (Floor floor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") && floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same bed scan, but the owner must also not have lunch ready.
        /// </summary>
        public bool HasHospitalizedHungryPatientForLunch(Floor floor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") && floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null && !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires a bed with both a user and an owner, medicine prescribed but not received, and
        /// the owner's hospitalization component free.
        /// </summary>
        public bool HasHospitalizedPatientForMedicine(Floor floor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") && floor.m_tileObjects[x, y].m_centerObject.User != null && floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed && !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires a bed in use and owned by an AI-controlled patient of the given doctor who has
        /// not finished the doctor's rounds and whose hospitalization component is free.
        /// </summary>
        public bool HasHospitalizedPatientForDoctorsRounds(Floor floor, Entity doctor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") && floor.m_tileObjects[x, y].m_centerObject.User != null && floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == doctor && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI && !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_finishedDoctorsRounds && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool HasHospitalizedPatientForPatientCheckUp(Floor floor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_centerObject != null)
                    {
                        TileObject bed = floor.m_tileObjects[x, y].m_centerObject;
                        if (bed.HasTag("hospitalization") && bed.User != null && bed.Owner != null && bed.Owner.GetComponent<BehaviorPatient>() != null && bed.Owner.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI)
                        {
                            Entity patient = bed.Owner;
                            if (patient.GetComponent<HospitalizationComponent>() != null)
                            {
                                // A check-up is due when the stored check-up time, converted from
                                // real seconds to in-game hours, exceeds CheckUpTime().
                                if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(patient.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime) > patient.GetComponent<HospitalizationComponent>().CheckUpTime())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears covered tiles inside the inclusive start-end rectangle, but keeps the bounds and
        /// bitmap size, so later scans still walk the old box. CacheData then recomputes the
        /// geometry.
        /// </summary>
        public void Crop(Vector2i start, Vector2i end)
        {
            for (int y = start.m_y; y <= end.m_y; ++y)
            {
                for (int x = start.m_x; x <= end.m_x; ++x)
                {
                    Vector2i pos = new Vector2i(x, y);
                    if (IsPositionInRoom(pos))
                    {
                        Vector2i localCoord = pos - m_roomPersistentData.m_positionBottom;
                        m_roomPersistentData.m_coveredTiles.m_data[localCoord.m_x, localCoord.m_y] = false;
                    }
                }
            }
            CacheData();
        }

        /// <summary>
        /// Counts tagged objects on covered tiles. With needsToBeValid, invalid objects are
        /// skipped, and so are objects whose composite parent has an unusable part; without it
        /// every tagged object counts.
        /// </summary>
        public Int32 GetObjectCountWithTag(string tag, Floor floor, bool needsToBeValid = true)
        {
            Int32 count = 0;
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        List<TileObject> allObjects = floor.m_tileObjects[x, y].GetAllObjects();
                        foreach (TileObject obj in allObjects)
                        {
                            if (obj.HasTag(tag))
                            {
                                if (obj.IsValid() || !needsToBeValid)
                                { 
                                    if (obj.m_state.m_compositeParent.GetEntity() != null && needsToBeValid && obj.m_state.m_compositeParent.GetEntity().HasUnusablePart())
                                    {
                                        continue;
                                    }
                                    count++;
                                }
                            }
                            // Runs for every scanned object, tagged or not. An object whose
                            // department differs from the room's is removed from its old
                            // department and added to this one unless already listed, so this
                            // query also reattaches objects.
                            if (obj.m_state.m_department.GetEntity() != m_roomPersistentData.m_department.GetEntity())
                            {
                                UnityEngine.Debug.LogWarning("Object in a room detached from department!" + obj + " at " + obj.m_state.m_position);
                                if (obj.m_state.m_department.GetEntity() != null)
                                {
                                    obj.m_state.m_department.GetEntity().RemoveObject(obj);
                                }
                                obj.m_state.m_department = m_roomPersistentData.m_department.GetEntity();
                                if (!obj.m_state.m_department.GetEntity().m_departmentPersistentData.m_objects.Contains(obj))
                                {
                                    obj.m_state.m_department.GetEntity().AddObject(obj);
                                }
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts valid hospitalization objects as the total, and those with an owner or user as
        /// reserved, whether valid or not. Three reserved out of four valid beds give 75.
        /// </summary>
        public float GetBedReservationPercent(Floor floor)
        {
            Int32 bedCountTotal = 0;
            Int32 bedCountReserved = 0;
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        List<TileObject> allObjects = floor.m_tileObjects[x, y].GetAllObjects();
                        foreach (TileObject obj in allObjects)
                        {
                            if (obj.HasTag("hospitalization"))
                            {
                                if (obj.IsValid())
                                {
                                    bedCountTotal++;
                                }
                                if (obj.Owner != null || obj.User != null)
                                { 
                                    bedCountReserved++;
                                }
                            }
                        }
                    }
                }
            }
            return 100.0f * bedCountReserved / bedCountTotal;
        }

        /// <summary>
        /// Returns the first valid tagged object in scan order, lowest x first and then lowest y,
        /// or null if none match.
        /// </summary>
        public TileObject GetFirstObjectWithTag(string tag, Floor floor)
        {
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        List<TileObject> allObjects = floor.m_tileObjects[x, y].GetAllObjects();
                        foreach (TileObject obj in allObjects)
                        {
                            if (obj.HasTag(tag) && obj.IsValid())
                            {
                                return obj;
                            }
                        } 
                    }
                }
            }
            return null;
        }

        public Range2i GetRange()
        {
            return new Range2i(m_roomPersistentData.m_positionBottom, m_roomPersistentData.m_positionTop);
        }

        /// <summary>
        /// Increments the per-type counter, starting a new type at 1, so two calls for one type
        /// give 2.
        /// </summary>
        public void CountNearbyRoomType(GameDBRoomType type)
        {
            if (!m_roomPersistentData.m_nearbyRoomTypeCount.ContainsKey(type))
            {
                m_roomPersistentData.m_nearbyRoomTypeCount.Put(type, 1);
            }
            else
            {
                m_roomPersistentData.m_nearbyRoomTypeCount.Put(type, m_roomPersistentData.m_nearbyRoomTypeCount[type] + 1);
            }
        }

        /// <summary>
        /// Resets the count, then counts covered tiles whose center object is tagged sitting; only
        /// center objects are checked, one per tile.
        /// </summary>
        public void CountChairs(Floor floor)
        {
            m_roomPersistentData.m_chairCount = 0;
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("sitting"))
                    {
                        ++m_roomPersistentData.m_chairCount;
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the 2.5 second timer on every call. The light is recomputed only when it was
        /// off, since while on it stays at full strength until the fade window.
        /// </summary>
        public void ActivateCharacterLight()
        {
            m_roomPersistentData.m_characterLightTimer = CHARACTER_LIGHT_TIMER;
            if (!m_roomPersistentData.m_characterLightOn)
            {
                UpdateLightLevel(Hospital.Instance.GetCurrentFloor());
            }
            m_roomPersistentData.m_characterLightOn = true;
        }

        /// <summary>
        /// Rebuilds the RGB sum from zero on each call. The character light adds 255 times the
        /// timer, capped at 1, to every channel. Each enabled object with a positive red level then
        /// adds a twelfth of its red, green and blue levels, using integer division. A timer of 0.5
        /// gives 127; levels 240, 120 and 60 add 20, 10 and 5.
        /// </summary>
        public void UpdateLightLevel(Floor floor)
        {
            m_roomPersistentData.m_lightLevel[0] = 0;
            m_roomPersistentData.m_lightLevel[1] = 0;
            m_roomPersistentData.m_lightLevel[2] = 0;
            if (m_roomPersistentData.m_characterLightTimer > 0.0f)
            {
                Int32 characterLight = (Int32)(255.0f * Math.Min(CHARACTER_LIGHT_LEVEL, m_roomPersistentData.m_characterLightTimer));
                m_roomPersistentData.m_lightLevel[0] += characterLight;
                m_roomPersistentData.m_lightLevel[1] += characterLight;
                m_roomPersistentData.m_lightLevel[2] += characterLight;
            }
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)))
                    {
                        List<TileObject> allObjects = floor.m_tileObjects[x, y].GetAllObjects();
                        foreach (TileObject obj in allObjects)
                        {
                            if (obj.m_state.m_gameDBObject.Entry.LightLevelRed > 0 && obj.m_state.m_lightEnabled)
                            {
                                m_roomPersistentData.m_lightLevel[0] += obj.m_state.m_gameDBObject.Entry.LightLevelRed / 12;
                                m_roomPersistentData.m_lightLevel[1] += obj.m_state.m_gameDBObject.Entry.LightLevelGreen / 12;
                                m_roomPersistentData.m_lightLevel[2] += obj.m_state.m_gameDBObject.Entry.LightLevelBlue / 12;
                            }
                        }
                    }
                }
            }
        }

        public Int32 GetFloorIndex()
        {
            return m_roomPersistentData.m_floorIndex;
        }

        /// <summary>
        /// Builds one localized line per set validity flag. The SEGMENT flag returns at once with
        /// only the planning line, so no other flags, workload or janitor lines appear. Otherwise
        /// day and night workload lines follow when ShowsWorkloadStatistics allows, and a janitor
        /// count line when any are assigned.
        /// </summary>
        public string GetValidationText()
        {
            StringBuilder builder = new StringBuilder();
            if ((m_roomPersistentData.m_valid & RoomValidity.SEGMENT) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_PLANNING_ONLY", new string[0]));
                builder.Append("\n");
                return builder.ToString();
            }
            if ((m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_MISSING_EQUIPMENT", new string[0]));
                builder.Append("\n");
            }
            if ((m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_INACCESSIBLE", new string[0]));
                builder.Append("\n");
            }
            if ((m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE_PATIENTS) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_INACCESSIBLE_PATIENTS", new string[0]));
                builder.Append("\n");
            }
            if ((m_roomPersistentData.m_valid & RoomValidity.MISSING_STAFF) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_MISSING_STAFF", new string[0]));
                builder.Append("\n");
            }
            if ((m_roomPersistentData.m_valid & RoomValidity.DEPARTMENT_CLOSED) > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_DEPARTMENT_CLOSED", new string[0]));
                builder.Append("\n");
            }
            if (ShowsWorkloadStatistics())
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_USAGE_DAY", new string[0]));
                builder.Append(GetWorkloadDescription(GetWorkloadDayPercent()));
                builder.Append("\n");
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_USAGE_NIGHT", new string[0]));
                builder.Append(GetWorkloadDescription(GetWorkloadNightPercent()));
                builder.Append("\n");
            }
            if (m_roomPersistentData.m_assignedJanitors.Count > 0)
            {
                builder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_ASSIGNED_JANITORS", new string[0]));
                builder.Append(m_roomPersistentData.m_assignedJanitors.Count);
                builder.Append("\n");
            }
            return builder.ToString();
        }

        public bool ShowsWorkloadStatistics()
        {
            // Covers patient-procedure and biohazard access rooms plus rooms tagged
            // hospitalization, stat_lab, gift_shop or pharmacy, the same tags
            // UpdateProcedureStatistics handles specially.
            return (m_roomPersistentData.m_roomType.Entry.AccessRights == AccessRights.PATIENT_PROCEDURE || m_roomPersistentData.m_roomType.Entry.AccessRights == AccessRights.BIOHAZARD || m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization") || m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab") || m_roomPersistentData.m_roomType.Entry.HasTag("gift_shop") || m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy"));
        }

        public Int32 GetWorkloadDayPercent()
        {
            // Applies the type's StatisticsMultiplier only when it is positive, then truncates and
            // clamps to 0..100. An average of 40 with multiplier 1.5 gives 60; an average of 80
            // with it gives 100.
            return Math.Max(0, Math.Min(100, (Int32)(m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier > 0.0f ? m_roomPersistentData.m_usageStatisticsAverageDay * m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier : m_roomPersistentData.m_usageStatisticsAverageDay)));
        }

        public Int32 GetWorkloadNightPercent()
        {
            // Night counterpart of GetWorkloadDayPercent, with the same multiplier and clamping.
            return Math.Max(0, Math.Min(100, (Int32)(m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier > 0.0f ? m_roomPersistentData.m_usageStatisticsAverageNight * m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier : m_roomPersistentData.m_usageStatisticsAverageNight)));
        }

        /// <summary>
        /// Maps usage to the first tweakable threshold it falls below, checking NONE, LOW, MEDIUM
        /// and HIGH in that order, so thresholds are meant to ascend. At or above HIGH,
        /// hospitalization rooms still read high rather than critical. In the editor the integer
        /// percentage is appended, except in that hospitalization case.
        /// </summary>
        private string GetWorkloadDescription(float usage)
        {
            if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_NONE").Value)
            {
                if (UnityEngine.Application.isEditor)
                {
                    return StringTable.GetInstance().GetLocalizedText("WORKLOAD_NONE", new string[0]) + " (" + (int)usage + "%)";
                }
                return StringTable.GetInstance().GetLocalizedText("WORKLOAD_NONE", new string[0]);
            }
            else if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_LOW").Value)
            {
                if (UnityEngine.Application.isEditor)
                {
                    return StringTable.GetInstance().GetLocalizedText("WORKLOAD_LOW", new string[0]) + " (" + (int)usage + "%)";
                }
                return StringTable.GetInstance().GetLocalizedText("WORKLOAD_LOW", new string[0]);
            }
            else if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_MEDIUM").Value)
            {
                if (UnityEngine.Application.isEditor)
                {
                    return StringTable.GetInstance().GetLocalizedText("WORKLOAD_MEDIUM", new string[0]) + " (" + (int)usage + "%)";
                }
                return StringTable.GetInstance().GetLocalizedText("WORKLOAD_MEDIUM", new string[0]);
            }
            else if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value)
            {
                if (UnityEngine.Application.isEditor)
                {
                    return StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH", new string[0]) + " (" + (int)usage + "%)";
                }
                return StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH", new string[0]);
            }
            if (UnityEngine.Application.isEditor)
            {
                return m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization") ? StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH", new string[0]) : StringTable.GetInstance().GetLocalizedText("WORKLOAD_CRITICAL", new string[0]) + " (" + (int)usage + "%)";
            }
            return m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization") ? StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH", new string[0]) : StringTable.GetInstance().GetLocalizedText("WORKLOAD_CRITICAL", new string[0]);
        }

        /// <summary>
        /// Uses the same thresholds and hospitalization cap as GetWorkloadDescription, returned as
        /// an enum.
        /// </summary>
        public WorkloadLevel GetWorkloadLevel(float usage)
        {
            if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_NONE").Value)
            {
                return WorkloadLevel.NONE;
            }
            if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_LOW").Value)
            {
                return WorkloadLevel.LOW;
            }
            if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_MEDIUM").Value)
            {
                return WorkloadLevel.MEDIUM;
            }
            if (usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value)
            {
                return WorkloadLevel.HIGH;
            }
            else
            {
                return m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization") ? WorkloadLevel.HIGH : WorkloadLevel.CRITICAL;
            }
        }

        /// <summary>
        /// Uses equality rather than flag tests, so it is true only when the validity equals
        /// exactly one of these values. A combination such as MISSING_STAFF plus DEPARTMENT_CLOSED
        /// gives false.
        /// </summary>
        public bool GetEquipmentOk()
        {
            return (RoomValidity.OK == m_roomPersistentData.m_valid || RoomValidity.INACCESSIBLE_PATIENTS == m_roomPersistentData.m_valid || RoomValidity.MISSING_STAFF == m_roomPersistentData.m_valid || RoomValidity.DEPARTMENT_CLOSED == m_roomPersistentData.m_valid);
        }

        /// <summary>
        /// True if the room type has any one of the procedure's required tags; an empty tag list
        /// gives false.
        /// </summary>
        public bool AllowsProcedure(GameDBProcedure procedure)
        {
            foreach (string tag in procedure.RequiredRoomTags)
            {
                if (m_roomPersistentData.m_roomType.Entry.HasTag(tag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts covered tiles whose attachment object is tagged pc and has a workspace owner for
        /// the given shift. It reads the room's own floor, not the current one.
        /// </summary>
        public Int32 GetEmployeeCount(Shift shift)
        {
            Floor floor = Hospital.Instance.m_floors[m_roomPersistentData.m_floorIndex];
            Int32 employees = 0;
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_attachmentObject != null && floor.m_tileObjects[x, y].m_attachmentObject.HasTag("pc") && floor.m_tileObjects[x, y].m_attachmentObject.GetWorkspaceOwner(shift) != null)
                    {
                        employees++;
                    }
                }
            }
            return employees;
        }

        /// <summary>
        /// True when the range starts at or before the room's bottom corner and ends strictly past
        /// its top corner on both axes. Range (0,0)-(5,5) passes for bounds (1,1)-(4,4) but not for
        /// (1,1)-(5,5).
        /// </summary>
        public bool IsInRange(Range2i range)
        {
            if (range.m_start.m_x > m_roomPersistentData.m_positionBottom.m_x)
            {
                return false;
            }
            if (range.m_end.m_x <= m_roomPersistentData.m_positionTop.m_x)
            {
                return false;
            }
            if (range.m_start.m_y > m_roomPersistentData.m_positionBottom.m_y)
            {
                return false;
            }
            if (range.m_end.m_y <= m_roomPersistentData.m_positionTop.m_y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the flag first, so a room that is no longer exposed reads false. Then it sets the
        /// flag and stops at the first covered tile whose floor exposure value is 0.
        /// </summary>
        public void ValidateExposedToOutdoors(Floor floor)
        {
            m_roomPersistentData.m_exposedToOutdoors = false;
            for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_exposedToOutdoors[x, y] == 0)
                    {
                        m_roomPersistentData.m_exposedToOutdoors = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds nothing beyond calling the base Destroy.
        /// </summary>
        public virtual void Destroy()
        {
            base.Destroy();
        }
        
    }
	
}
