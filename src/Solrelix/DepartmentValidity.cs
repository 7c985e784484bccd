/*
 * Mutable value type of public counters and flags, one per staff role or facility, most split into
 * day and night fields. As a struct it is copied on assignment or when passed by value, so changes
 * to a copy do not reach the original. A new or default instance starts with every int at 0 and
 * every bool false.
 */
namespace Solrelix
{
    public struct DepartmentValidity
    {
        /// <summary>
        /// Room and staffing checks are bools while head counts are ints; some roles pair an
        /// unsuffixed field with a Night field, as m_outpatientDoctors does with
        /// m_outpatientDoctorsNight.
        /// </summary>
        public bool m_outpatientRooms;
        public int m_outpatientDoctors;
        public int m_outpatientDoctorsNight;
        public int m_outpatientSpecialists;
        public int m_outpatientSpecialistsNight;
        public int m_receptionists;
        public int m_receptionistsNight;
        public int m_specialistNursesDay;
        public int m_specialistNursesNight;
        public bool m_inpatientRooms;
        public int m_inpatientDoctorsDay;
        public int m_inpatientDoctorsNight;
        public int m_inpatientNursesDay;
        public int m_inpatientNursesNight;
        public int m_inpatientStretcherCount;
        public int m_surgeonsDay;
        public int m_surgeonAssistCountDay;
        public int m_surgeonsNight;
        public int m_surgeonAssistCountNight;
        public int m_technologistCountDay;
        public int m_technologistCountNight;
        public int m_advancedBiochemistsCountDay;
        public int m_advancedBiochemistsCountNight;
        public int m_cardioTechnologistCountDay;
        public int m_cardioTechnologistCountNight;
        public int m_usgTechnologistCountDay;
        public int m_usgTechnologistCountNight;
        public int m_neuroTechnologistCountDay;
        public int m_neuroTechnologistCountNight;
        public int m_surgeryNursesDay;
        public int m_surgeryNursesNight;
        public int m_anesthesiologistsDay;
        public int m_anesthesiologistsNight;
        public int m_anesthesiologistsDayICU;
        public int m_anesthesiologistsNightICU;
        public int m_advancedDiagnosesClinicDay;
        public int m_advancedDiagnosesClinicNight;
        public int m_advancedDiagnosesDay;
        public int m_advancedDiagnosesNight;
        /// <summary>
        /// The struct holds no logic tying m_inpatientStaff to its separate day and night flags, so
        /// each must be set on its own.
        /// </summary>
        public bool m_inpatientStaff;
        public bool m_inpatientStaffDay;
        public bool m_inpatientStaffNight;
        public bool m_surgeryStaff;
        public bool m_surgeryStaffNight;
        public int m_janitorDay;
        public int m_janitorNight;
        public int m_janitorVendorDay;
        public int m_janitorVendorNight;
        public int m_janitorManagerDay;
        public int m_janitorManagerNight;
    }
}
