/*
 * Keeps the game clock as fractional hours of a 24-hour day plus a day counter, held in
 * DayTimePersistentData so the whole clock state can be saved and swapped in. The DayTime
 * singleton advances that clock in MultiUpdate, wrapping at 24 into a new day, and fires hospital
 * open and close callbacks and hourly music changes when the time crosses schedule boundaries.
 * Most other methods test the current hour against schedules read from the game database, and
 * ResetNewDay rolls each day's rain window. InitInstance must run before Instance is used, and the
 * Database must be ready, since building the data reads the patient opening time.
 */
using GLib;
using System;
using UnityEngine;
using Solrelix;

namespace Solrelix
{
public class TimeHMS
{
    public int m_hours;
    public int m_minutes;
    public int m_seconds;

    public TimeHMS(int hours, int minutes, int seconds)
    {
        m_hours = hours;
        m_minutes = minutes;
        m_seconds = seconds;
    }

    public override string ToString()
    {
        // Minutes and seconds are zero-padded but hours are not, e.g. 9:05:00.
        return String.Format("{0}:{1:D2}:{2:D2}", m_hours, m_minutes, m_seconds);
    }
    
    public string ToStringHHMM()
    {
        return String.Format("{0}:{1:D2}", m_hours, m_minutes);
    }
}

public class DayTimePersistentData
{
    /// <summary>
    /// Starts at the patient opening time, so creating this object needs the game database loaded.
    /// </summary>
    public double m_currentTimeHours = Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime; // 0 - 24.0
    public int m_day;
    public int m_lastAutosaveHour = -1;

    public bool m_isNewDay = false;

    public float m_rainStartHour;
    public float m_rainDuration;
}

public class DayTime : Entity
{
	static DayTime sm_instance;
    
	/// <summary>
	/// Replaced wholesale by SetPersistentData when saved data is loaded; every clock read goes
	/// through whichever object is current.
	/// </summary>
	public DayTimePersistentData m_persistentData;

	/// <summary>
	/// Game time runs 24 times faster than real time, so one in-game day lasts 3600 real seconds;
	/// the same constant serves as the day length in hours for the wrap in MultiUpdate.
	/// </summary>
	const double TIME_MULTIPLIER = 24.0;
    const double SECONDS_TO_HOURS = 1.0/3600.0;

    // Used for Skip Transition
    public double m_fastForwardTime = 0.0;
    public int m_autosaveDelayFrames = 0;

	/// <summary>
	/// Private, so instances come only from InitInstance.
	/// </summary>
	private DayTime()
	{
        m_persistentData = new DayTimePersistentData();
	}

	public static void InitInstance()
	{
		sm_instance = new DayTime();
	}

	public static DayTime Instance
	{
		get
		{
			return sm_instance;
		}
	}

    public void SetPersistentData(DayTimePersistentData persistentData)
    {
        m_persistentData = persistentData;
    }

    public void ResetAutosave()
    {
        m_autosaveDelayFrames = -1;
    }

	/// <summary>
	/// Returns to day 1 at patient opening time, clears the new-day flag and rolls fresh rain
	/// values.
	/// </summary>
	public void Reset()
	{
		m_persistentData.m_day = 1;
        m_persistentData.m_currentTimeHours = Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime;
        ResetNewDay();
	}

	public override System.Object GetPersistentData()
	{
		return m_persistentData;
	}

	#region Buisness logic

		/// <summary>
		/// Get game time in hours, minutes and seconds
		/// </summary>
		/// <returns></returns>
		public TimeHMS GetDayTimeHMS()
		{
			// Splits fractional hours by truncation, e.g. 13.75 gives 13 hours, 45 minutes and 0
			// seconds.
			float hours = (int) m_persistentData.m_currentTimeHours;
			float minutes = (float) ( (m_persistentData.m_currentTimeHours - (int) hours) * 60.0);
			float seconds = (float) ( (minutes - (int) minutes) * 60.0);
			return new TimeHMS((int) hours, (int) minutes, (int) seconds);
		}

    /// <summary>
    /// Get time in hours, minutes and seconds from global time. global time in hours
    /// </summary>
    /// <returns></returns>
    public static TimeHMS GetDayTimeHMS(float timeHours)
    {
        float hours = (int)timeHours;
        float minutes = (float)((timeHours - (int)timeHours) * 60.0);
        float seconds = (float)((minutes - (int)minutes) * 60.0);
        return new TimeHMS((int)hours, (int)minutes, (int)seconds);
    }

    public float GetDayTimeHours()
    {
        return (float)m_persistentData.m_currentTimeHours;
    }

		public int GetMinutes()
		{
			// Fractional part of the hour as whole minutes, truncated; 8.5 gives 30.
			return (int) ( (m_persistentData.m_currentTimeHours - Mathf.Floor((float)m_persistentData.m_currentTimeHours) ) * 60.0);
		}

		public int GetDay()
		{
			return m_persistentData.m_day;
		}

		public bool IsNewDay()
		{
			return m_persistentData.m_isNewDay;
		}

		/// <summary>
		/// Get current shift (day shift during the staff opening hours)
		/// </summary>
		/// <returns></returns>
		public Shift GetShift()
		{
			// Both bounds are exclusive, so the exact staff start and end times count as night.
			if ( m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").StartTime) &&
				 m_persistentData.m_currentTimeHours < (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").EndTime) )
			{
				return Shift.DAY;
			}
			return Shift.NIGHT;
		}

		/// <summary>
		/// Check if hospital is open for patients
		/// </summary>
		/// <returns></returns>
		public bool IsOpenForPatients()
		{
            // Any night outpatient doctor in the emergency department keeps the hospital open to
            // patients around the clock; otherwise the exclusive patient opening window applies.
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            if (emergency.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight > 0)
            {
                return true;
            }
			return ( m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime) &&
				     m_persistentData.m_currentTimeHours < (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").EndTime) );
		}

    public bool IsOpenForReleasingPatients()
    {
        // A start later than the end is only logged; in that case the range test below can never
        // be true, so releasing never opens.
        if (Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_HOSPITALIZATION_RELEASE_START").Value > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_HOSPITALIZATION_RELEASE_END").Value)
        {
            LogError("Start time for releasing patient was set higher then end time");
        }
        return (m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_HOSPITALIZATION_RELEASE_START").Value) &&
                 m_persistentData.m_currentTimeHours < (Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_HOSPITALIZATION_RELEASE_END").Value));
    }

    /// <summary>
    /// This function returns true during the staff opening hours
    /// </summary>
    public bool IsOpenForStaff()
    {
        return (m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").StartTime) &&
                 m_persistentData.m_currentTimeHours < (Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").EndTime));
    }

    /// <summary>
    /// Return true if it is actionTime. dbAction ad index in gamedb
    /// </summary>
    public bool IsScheduledActionTime(string databaseAction, bool onlyStart = false)
    {
        // With onlyStart there is no end bound, so the result stays true from the start time until
        // the clock wraps at midnight.
        if(onlyStart)
        {
            return (m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBSchedule>(databaseAction).StartTime));
        }
        else
        {
            return (m_persistentData.m_currentTimeHours > (Database.Instance.GetEntry<GameDBSchedule>(databaseAction).StartTime) &&
                    m_persistentData.m_currentTimeHours < (Database.Instance.GetEntry<GameDBSchedule>(databaseAction).EndTime) );
        }
    }

    /// <summary>
    /// Return true if hours are between startTime and endTime 
    /// </summary>
    public bool IsScheduleActive(GameDBSchedule schedule)
    {
        // A start before the end is a same-day window with exclusive bounds.
        if(schedule.StartTime < schedule.EndTime)
        {
            if(m_persistentData.m_currentTimeHours > schedule.StartTime && m_persistentData.m_currentTimeHours < schedule.EndTime)
            {
                return true; 
            }
        }
        // A start after the end wraps past midnight: the schedule is active unless the time lies
        // strictly between end and start. With 22 to 6, hour 23 is active, 12 is not, and exactly
        // 6 or 22 count as active. Equal start and end never match.
        if(schedule.StartTime > schedule.EndTime)
        {
            if(!(m_persistentData.m_currentTimeHours > schedule.EndTime) || !(m_persistentData.m_currentTimeHours < schedule.StartTime))
            {
                return true;
            }
        }
        return false;
    }

    public void ResetNewDay()
    {
        m_persistentData.m_isNewDay = false;         // clear flag
        // Rain starts at a random hour between 9 and 16.
        m_persistentData.m_rainStartHour = UnityEngine.Random.Range(9.0f, 16.0f);
        // The integer Range(0, 100) yields 0–99, so 74 of 100 outcomes give a 2 to 3 hour shower;
        // the rest give duration 0, for which IsRaining is never true.
        m_persistentData.m_rainDuration = UnityEngine.Random.Range(0, 100) > 25 ? UnityEngine.Random.Range(2.0f, 3.0f) : 0.0f;
    }

    public bool IsRaining()
    {
        return m_persistentData.m_currentTimeHours > m_persistentData.m_rainStartHour && m_persistentData.m_currentTimeHours < m_persistentData.m_rainStartHour + m_persistentData.m_rainDuration;
    }

    public float GetRainOpacity()
    {
        // Opacity ramps up over the first hour of rain and down over the last, e.g. rain from 10
        // lasting 2.5 hours gives min(0.25, 2.25) = 0.25 at 10.25; outside the window the value is
        // negative.
        float start = (float)m_persistentData.m_currentTimeHours - m_persistentData.m_rainStartHour;
        float end = m_persistentData.m_rainStartHour + m_persistentData.m_rainDuration - (float)m_persistentData.m_currentTimeHours;
        return Math.Min(1.0f, Math.Min(start, end));
    }

		/// <summary>
		/// This method should be called every frame.
		/// </summary>
		/// <param name="deltaTime"></param>
		public void MultiUpdate(int updateCount, float deltaTime)
		{
            // Open states are sampled before the clock moves so the checks after it can tell
            // whether this step crossed a boundary.
            bool wasOpenForPatients = IsOpenForPatients();

		    double currentTimeHours = m_persistentData.m_currentTimeHours;
            bool wasOpenForStaff = IsOpenForStaff();
            
            // Converts real seconds into game hours, e.g. 2 updates of 0.02 s give 0.96 game
            // seconds, about 0.00027 hours.
            double incrementInHours = updateCount * deltaTime * TIME_MULTIPLIER * SECONDS_TO_HOURS;

            // Fast-forward ends, and normal time mode returns, on the first update that finds the
            // day shift; the check uses the time before this step's increment.
            if (m_fastForwardTime > 0.0 && GetShift() == Shift.DAY)
            {
                GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.NORMAL;
                m_fastForwardTime = 0.0;
            }

		    m_persistentData.m_currentTimeHours += incrementInHours;

			// Only one wrap is done per call, so the increment must stay below a full day;
			// m_isNewDay stays set until ResetNewDay clears it.
			if (m_persistentData.m_currentTimeHours > TIME_MULTIPLIER) {
				m_persistentData.m_currentTimeHours -= TIME_MULTIPLIER;			// reset the clock
				m_persistentData.m_isNewDay = true;								// set flag
				m_persistentData.m_day++;										// increment day
			}

			// Each transition fires once, on the step that crosses it; the two closing callbacks
			// run before the opening one.
			if (wasOpenForPatients && !IsOpenForPatients())
			{
				Hospital.Instance.OnHospitalCloseForPatients();
			}
            
            if (wasOpenForStaff && !IsOpenForStaff())
            {
                Hospital.Instance.OnHospitalCloseForDayShift();
            }

            if (!wasOpenForPatients && IsOpenForPatients())
			{
				Hospital.Instance.OnHospitalOpenForPatients();
			}

		    // The integer hours differ when the step crosses an hour or wraps past midnight, where
		    // 23.99 to 0.01 reports hour 0; if a step spans several hours only the final one is
		    // reported.
		    if ((int)currentTimeHours != (int)m_persistentData.m_currentTimeHours)
		    {
		        OnNewHour((int) m_persistentData.m_currentTimeHours);
		    }
		}

        /// <summary>
        /// Predicts, without changing any state, whether the coming step with the same increment
        /// enters an autosave hour: 8 or 20, or any hour when every-hour autosave is on, and only
        /// while autosave is enabled.
        /// </summary>
        public bool WillAutosave(int updateCount, float deltaTime)
        {
            double currentTimeHours = m_persistentData.m_currentTimeHours;
            double incrementInHours = updateCount * deltaTime * TIME_MULTIPLIER * SECONDS_TO_HOURS;
            double futureTimeHours = m_persistentData.m_currentTimeHours + incrementInHours;
            // The predicted time is not wrapped, so crossing midnight yields hour 24, which only
            // every-hour autosave accepts.
            if ((int)currentTimeHours != (int)futureTimeHours && SettingsManager.Instance.m_gameSettings.m_autosaveEnabled.m_value)
            {
                int hour = (int)futureTimeHours;
                if (hour == 8 || hour == 20 || SettingsManager.Instance.m_gameSettings.m_autosaveEveryHour.m_value) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Switches to day music at 7 and to night music at 20; other hours do nothing.
        /// </summary>
        void OnNewHour(int hour)
        {
            if (hour == 7)
            {
                UISoundManager.sm_instance.SwitchToDayMusic();
            }

            if (hour == 20)
            {
                UISoundManager.sm_instance.SwitchToNightMusic();
            }
        }

    /// <summary>
    /// Locks the time mode with a positive fast-forward value; MultiUpdate restores normal mode
    /// once the day shift begins.
    /// </summary>
    public void SkipUntilMorning()
    {
        SetFastForwardTime(1.0f);
    }

    /// <summary>
    /// One game hour equals 3600 / 24 = 150 real seconds.
    /// </summary>
    public float IngameTimeHoursToRealTimeSeconds(float timeHours)
    {
        return (float)(timeHours * 60 * 60 / TIME_MULTIPLIER);
    }

    /// <summary>
    /// Inverse of IngameTimeHoursToRealTimeSeconds: 150 real seconds give 1 game hour.
    /// </summary>
    public float RealTimeSecondsToIngameTimeHours(float timeSeconds)
    {
        float seconds = timeSeconds * 24 / (60 * 60);
        return seconds;
    }

    public void SetFastForwardTime(float fastForwardTime)
    {
        m_fastForwardTime = fastForwardTime;
        GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.LOCKED;
    }

    public void ResetFastForwardTime()
    {
        // A negative value counts as inactive for the positive check in MultiUpdate.
        m_fastForwardTime = -1.0;
        GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.NORMAL;
    }

	#endregion
}
}
