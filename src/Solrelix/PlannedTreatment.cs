/*
 * Declares treatment planning modes and outcomes, including a failure due to no hospitalization.
 */
namespace Solrelix {
    public enum TreatmentPlanningMode {
        SEQUENCE,
        ALL_SYMPTOMS,
    }
    public enum TreatmentPlanningResult {
        PLANNED,
        NOT_PLANNED,
        NOT_PLANNED_NO_HOSPITALIZATION,
    }
}
