/*
 * Ambulance trip states with implicit values from 0, PARKED being the default; they cover leaving,
 * returning with a patient, parking, taking a patient away and waiting for audio.
 */
namespace Solrelix
{
    public enum AmbulanceState
    {
        PARKED,
        MOVING_OUT_PARKING,
        MOVING_OUT_TO_ROAD,
        MOVING_OUT_FROM_MAP,
        OUT_ON_A_MISSION,
        COMING_BACK_WITH_PATIENT,
        COMING_BACK_TO_PARK,
        COMING_BACK_FROM_ROAD,
        COMING_BACK_WAITING_FOR_PARAMEDIC,
        COMING_BACK_PARKING,
        TAKING_PATIENT_AWAY,
        TAKEN_PATIENT_AWAY,
        COMING_TAKEN_PATIENT_AWAY,
        WAITING_FOR_AUDIO,
    }
}
