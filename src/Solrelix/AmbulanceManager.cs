/*
 * Tracks every ambulance and helicopter the hospital knows about and keeps the ground-floor
 * parking and unloading layout they use. The layout comes from tagged marker objects on the map.
 * UpdateFromMap reads their positions into the persistent state and then deletes the markers. The
 * per-frame Update drops ambulances whose composite object is broken and then updates the rest.
 * The other methods pick free vehicles, count and query them by state, and save or load the list.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Saved layout of the ambulance area. The field defaults stand until UpdateFromMap finds the
	/// matching markers. m_parkingBottom and m_parkingTop are the inclusive low and high corners
	/// that IsParkingAt tests.
	/// </summary>
	public class AmbulanceManagerPersistentData
	{
        public Vector2i m_parkingTop = new Vector2i(5, 5);
        public Vector2i m_parkingBottom = new Vector2i(4, 4);

        public int m_currentParkingLotY = 21;
        public int m_currentUnloadingY = 40;
				
		public bool m_allDeliveredPatientsControlled;
    }
	
	public class AmbulanceManager : Entity
	{
		/// <summary>
		/// Created eagerly, and its constructor calls Reset, so m_state stays null until
		/// SetPersistentData or MakeCompatible supplies it.
		/// </summary>
		static readonly AmbulanceManager sm_instance = new AmbulanceManager();
		
		public AmbulanceManagerPersistentData m_state;
		public List<Ambulance> m_ambulances;
		
		/// <summary>
		/// Fixed road column: external ambulances spawn on it, and it is the exclusive lower x
		/// bound of the extra parking strip in IsParkingAt.
		/// </summary>
		public const int ROAD_X = 9;
		
		private AmbulanceManager()
		{
			Reset();
		}
		
		public static AmbulanceManager Instance
		{
			get
			{
				return sm_instance;
			}
		}
		
		public override object GetPersistentData()
		{
			return m_state;
		}
		
		public void SetPersistentData(AmbulanceManagerPersistentData ambulanceManagerPersistentData)
		{
			m_state = ambulanceManagerPersistentData;
		}

		public void Reset()
		{
			// A null state is the signal MakeCompatible uses to build defaults and re-read the map
			// markers.
			m_state = null;
			m_ambulances = new List<Ambulance>();
		}
        public void MakeCompatible()
        {
            if (m_state == null)
            {
                m_state = new AmbulanceManagerPersistentData();
                // Only runs when no saved state exists, so loaded layouts are not overwritten by
                // the defaults.
                UpdateFromMap();
            }

            MakeAmbulancesCompatible();
        }

		public void UpdateFromMap()
		{
			// The entrance marker wins over the older plain parking marker; if neither exists, the
			// current lot Y is left unchanged.
			TileObject parkingEntrance = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_entrance", AccessRights.STAFF, null, true, true, null, null);
			if(parkingEntrance != null)
			{
				m_state.m_currentParkingLotY = parkingEntrance.m_state.m_position.m_y;
			}
			else
			{
				// Backwards compatible
				TileObject parking = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking", AccessRights.STAFF, null, true, true, null, null);
				if(parking != null)
				{
					m_state.m_currentParkingLotY = parking.m_state.m_position.m_y;
				}
			}
			
			TileObject unloading = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_unloading", AccessRights.STAFF, null, true, true, null, null);
			if(unloading != null)
			{
				m_state.m_currentUnloadingY = unloading.m_state.m_position.m_y;
			}

            TileObject parkingArea_marker_b = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_bottom", AccessRights.STAFF, null, true, true, null, null);
            if (parkingArea_marker_b != null)
            {
                Debug.LogWarning("marker_ambulance_parking_bottom at " + parkingArea_marker_b.m_state.m_position);
            }
            else
            {
                Debug.LogWarning("NO marker_ambulance_parking_bottom! ");
            }

            TileObject parkingArea_marker_t = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_top", AccessRights.STAFF, null, true, true, null, null);
            if (parkingArea_marker_t != null)
            {
                Debug.LogWarning("marker_ambulance_parking_top at " + parkingArea_marker_t.m_state.m_position);
            }
            else
            {
                Debug.LogWarning("NO marker_ambulance_parking_top! ");
            }
            
            // Both corners are required, so a map with only one corner marker keeps the previous
            // rectangle instead of a mixed one.
            if (parkingArea_marker_b != null && parkingArea_marker_t != null)
			{
                m_state.m_parkingBottom = parkingArea_marker_b.m_state.m_position;
                m_state.m_parkingTop = parkingArea_marker_t.m_state.m_position;
			}

            // Markers are deleted after being read, so a later call finds none and keeps the
            // stored values.
            ClearMarkers();
			
			Hospital.Instance.GetGroundFloor().ResetLocks();
		}
		
		private void ClearMarkers()
		{
			string[] markers = new string[]{
            "marker_ambulance_parking", 
            "marker_ambulance_parking_entrance", 
            "marker_ambulance_unloading",
            "marker_ambulance_parking_bottom",
            "marker_ambulance_parking_top" };
            foreach (string marker in markers)
			{
				Hospital.Instance.GetGroundFloor().DeleteObjectsByTag(marker);
			}
		}
		
		public void MakeAmbulancesCompatible()
		{
			foreach(Ambulance ambulance in m_ambulances)
			{
                ambulance.MakeCompatibleee();
			}
		}
		
		public override void Update(int updateCount, float deltaTime)
		{
			// The index only advances when the ambulance is kept, because Remove shifts the next
			// entry into slot i.
			for (int i = 0; i < m_ambulances.Count;)
			{
				Ambulance ambulance = m_ambulances[i];
				if (ambulance.m_state.m_ambulanceObject == null || ambulance.m_state.m_ambulanceObject.GetEntity() == null || ambulance.m_state.m_ambulanceObject.GetEntity().IsBroken())
				{
					ambulance.LogError("Removed ambulance with broken composite object");
					if (ambulance.m_state.m_patient.GetEntity() != null)
					{
                        // The patient is released before the reference is cleared, so it is not
                        // left tied to a vehicle that no longer exists.
                        ambulance.RelaseTransportedAwayPatient();
                        ambulance.m_state.m_patient = null;
					}
					if (ambulance.m_state.m_paramedic.GetEntity() != null)
					{
						ambulance.m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
					}
					
					m_ambulances.Remove(ambulance);
				}
				else
				{
					++i;
				}
			}

			// Runs only over the survivors of the pass above. Each update is wrapped in its own
			// try, so one failing ambulance is logged and reported without stopping the others
			// this frame.
			foreach (Ambulance ambulance in m_ambulances)
			{
				try
				{
					ambulance.Update(updateCount, deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogError(e.GetType() + e.StackTrace);
					AnalyticsManager.Instance.ReportException(e);
				}
			}
		}
		
		public void OnDayStart()
		{
			foreach (Ambulance ambulance in m_ambulances)
			{
				ambulance.m_state.m_callCount = 0;
				// Maintenance is charged only for owned vehicles that were used, and the flag is
				// read before being cleared for the new day.
				if (!ambulance.m_state.m_external && ambulance.m_state.m_activeToday)
				{
					Hospital.Instance.Spend(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value, ExpenseCategory.AMBULANCES);
				}
				ambulance.m_state.m_activeToday = false;
			}
		}

        //AMBULANCE house count
        public int GetAmbulanceCount()
        {
            int ambulances = 0;
            foreach (Ambulance ambulance in m_ambulances)
            {
                // Owned ground ambulances only; external ones and helicopters are excluded.
                if (!ambulance.m_state.m_external && !ambulance.m_state.m_isHelicopter)
                {
                    ambulances++;
                }
            }
            return ambulances;
        }

        //HELICOPTER house count
		public int GetHelicopterCount()
		{
			int helicopters = 0;
			foreach (Ambulance ambulance in m_ambulances)
			{
				// Counts every helicopter, whether or not it is marked external.
				if (ambulance.m_state.m_isHelicopter)
				{
					helicopters++;
				}
			}
			return helicopters;
		}
		
		public void AddAmbulance(CompositeObject ambulanceObject, bool helicopter)
		{
			// Vehicles added here are never external; the insurance check runs at once so
			// requirements that depend on ambulance counts update.
			m_ambulances.Add(new Ambulance(ambulanceObject, false, helicopter));
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
		}
		
		public void RemoveAmbulance(CompositeObject ambulanceObject)
		{
			Ambulance toErase = null;
			foreach (Ambulance ambulance in m_ambulances)
			{
				// No break, so if the same object appears twice the last match is the one removed.
				if (ambulance.m_state.m_ambulanceObject == ambulanceObject)
				{
					toErase = ambulance;
				}
			}

			if (toErase != null)
			{
				// We need to free the tiles assigned to the ambulance
				if (toErase.m_state.m_parkingPosition.m_x > 0)
				{
					// Frees the 3x3 block centred on the parking spot, e.g. spot (12,30) frees x
					// 11..13, y 29..31; an x of 0 or less means no spot was assigned.
					for (int x = toErase.m_state.m_parkingPosition.m_x - 1; x <= toErase.m_state.m_parkingPosition.m_x + 1; x++)
					{
						for (int y = toErase.m_state.m_parkingPosition.m_y - 1; y <= toErase.m_state.m_parkingPosition.m_y + 1; y++)
						{
							MapScriptInterface.Instance.FreeTile(new Vector2i(x, y), 0);
						}
					}
				}
				m_ambulances.Remove(toErase);
			}
		}
		
		public Ambulance GetFreeAmbulance(bool forEvent, bool preferHelicopters)
		{
			// Prefer helicopters for selection
			if (preferHelicopters)
			{
				// Helicopter pass: the first parked, empty, owned, unstopped helicopter under its
				// daily call cap is returned; forEvent ignores the cap.
				foreach (Ambulance ambulance in m_ambulances)
				{
					if (ambulance.m_state.m_patient == null && ambulance.m_state.m_state == AmbulanceState.PARKED && !ambulance.m_state.m_external && ambulance.m_state.m_isHelicopter)
					{
						if (ambulance.m_state.m_callCount < Database.Instance.GetEntry<GameDBTweakableInt>("HELICOPTER_MAX_CALLS_PER_DAY").Value || forEvent)
						{
							if (!ambulance.m_state.m_stopped)
							{
								return ambulance;
							}
						}
					}
				}
			}
			// Ground pass, also the fallback when no helicopter qualifies. When preferHelicopters
			// is false, helicopters are never returned.
			foreach (Ambulance ambulance in m_ambulances)
			{
				if (ambulance.m_state.m_patient == null && ambulance.m_state.m_state == AmbulanceState.PARKED && !ambulance.m_state.m_external && !ambulance.m_state.m_isHelicopter)
				{
					if (ambulance.m_state.m_callCount < Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_MAX_CALLS_PER_DAY").Value || forEvent)
					{
						if (!ambulance.m_state.m_stopped)
						{
							return ambulance;
						}
					}
				}
			}
			return null;
		}
		
		public Ambulance GetFreeExternalAmbulance()
		{
			foreach (Ambulance ambulance in m_ambulances)
			{
				// Only the first external ambulance in the list is considered. If it is busy the
				// result is null, and no second one is created.
				if (ambulance.m_state.m_external)
				{
					if (ambulance.m_state.m_patient == null && ambulance.m_state.m_state == AmbulanceState.PARKED)
					{
						return ambulance;
					}
					else
					{
						return null;
					}
				}
			}
			// No external ambulance exists yet, so one is spawned on the road 10 tiles below the
			// ground floor's top edge, e.g. height 60 gives (9,50), facing NE.
			CompositeObject ambulanceObject = Hospital.Instance.GetGroundFloor().AddCompositeObject(Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_AMBULANCE_01"), new Vector2i(ROAD_X, Hospital.Instance.GetGroundFloor().Size.m_y -10), Direction.NE, Color.black, null, true, true);
			m_ambulances.Add(new Ambulance(ambulanceObject, true,false));
			
			// And we return it
			return m_ambulances[m_ambulances.Count - 1];
		}

        //is there any ambulance that is doing something with the player?
		public Ambulance IsAnyAmbulanceActive()
		{
			foreach (Ambulance ambulance in m_ambulances)
			{
				// Returns the first non-helicopter that is neither parked nor away on a mission,
				// external ones included, meaning it is moving or unloading on the map.
				if (ambulance.m_state.m_isHelicopter || ambulance.m_state.m_state == AmbulanceState.PARKED || ambulance.m_state.m_state == AmbulanceState.OUT_ON_A_MISSION)
				{
					continue;
				}
				return ambulance;
			}
			return null;
		}
		
        
		public Ambulance IsAnyAmbulanceUnloading()
		{
			foreach (Ambulance ambulance in m_ambulances)
			{
				// Narrower than IsAnyAmbulanceActive: the states for driving in, parking and
				// leaving are also skipped, so only the remaining states count as unloading.
				if (ambulance.m_state.m_isHelicopter || ambulance.m_state.m_state == AmbulanceState.PARKED ||
					ambulance.m_state.m_state == AmbulanceState.COMING_BACK_FROM_ROAD ||
					ambulance.m_state.m_state == AmbulanceState.COMING_BACK_PARKING ||
					ambulance.m_state.m_state == AmbulanceState.MOVING_OUT_PARKING ||
					ambulance.m_state.m_state == AmbulanceState.MOVING_OUT_TO_ROAD ||
					ambulance.m_state.m_state == AmbulanceState.MOVING_OUT_FROM_MAP ||
					ambulance.m_state.m_state == AmbulanceState.OUT_ON_A_MISSION)
				{
					continue;
				}
				return ambulance;
			}
			return null;
		}

        //find any owned ground ambulance
		public Ambulance IsAnyAmbulanceOwned()
		{
			foreach (Ambulance ambulance in m_ambulances)
			{
				// Returns the first owned ground ambulance in list order, or null if the hospital
				// owns none.
				if (ambulance.m_state.m_isHelicopter || ambulance.m_state.m_external)
				{
					continue;
				}
				return ambulance;
			}
			return null;
		}
		
		public EntityListSave CreateEntityListSave()
		{
			EntityListSave entityListSave = new EntityListSave();
			
			foreach (Ambulance ambulance in m_ambulances)
			{
				entityListSave.m_entities.Add(new EntitySave(ambulance));
			}
			
			return entityListSave;
		}
		
		public void Load(EntityListSave entityListSave, Floor floor)
		{
			// A missing save or entity list leaves the current list as it is; loaded ambulances
			// are appended, not swapped in.
			if (entityListSave != null && entityListSave.m_entities != null)
			{
				foreach (EntitySave entitySave in entityListSave.m_entities)
				{
					Ambulance entity = (Ambulance)SolrelixEntityFactory.LoadEntity(entitySave, floor);
					m_ambulances.Add(entity);
				}
			}
		}

		public bool IsParkingAt(Vector2i worldPosition, Floor floor)
        {
            // Parking exists only on the ground floor.
            if (floor.m_floorIndex > 0)
            {
                return false;
            }
            // new top
            if (worldPosition.m_x > ROAD_X && worldPosition.m_y > (m_state.m_parkingBottom.m_y + 5) && worldPosition.m_x < m_state.m_parkingBottom.m_x && worldPosition.m_y < (m_state.m_parkingBottom.m_y + 11))
            {
                // Extra strip beside the road, all bounds exclusive: with bottom (20,30), x 10..19
                // and y 36..40 match.
                return true;
            }
            // Otherwise the tile must lie in the inclusive rectangle between the corners; with the
            // defaults (4,4) and (5,5), that is x 4..5, y 4..5.
            if(worldPosition.m_x > m_state.m_parkingTop.m_x || worldPosition.m_y > m_state.m_parkingTop.m_y || worldPosition.m_x < m_state.m_parkingBottom.m_x || worldPosition.m_y < m_state.m_parkingBottom.m_y )
		    {
		        return false;
            }
            return true;
		}

    }
}
