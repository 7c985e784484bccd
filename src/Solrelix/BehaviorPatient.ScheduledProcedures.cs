/*
 * Drives a patient through scheduled care: it starts the next planned examination with the
 * assigned doctor or a lab specialist, plans and starts treatments, may queue an emergency
 * observation stay, and finally makes the patient leave, with statistics, payment and cleanup. The
 * methods share the patient's `m_state` (doctor, lab specialist, department, `m_sentHome`,
 * `m_untreated`) and the `ProcedureComponent` procedure queue. Examinations are always taken from
 * index 0 of the planned list and are removed only once started or reported finished. `Leave` is
 * the common exit for the treatment, examination, closing-hours and death paths, and `Die` depends
 * on `Leave` running before it sets its own final state.
 */
using GLib;
using System.Collections.Generic;
namespace Solrelix
{
  public partial class BehaviorPatient : Behavior
  {

    /// <summary>
    /// Dispatches the examination at the head of the queue along one of three routes. If the
    /// assigned doctor is bound to another patient, the patient is sent back to wait. If no lab
    /// qualification is needed, the assigned doctor runs it. Otherwise a lab specialist is looked
    /// up and the doctor is released. If the doctor is not free and no lab is needed, no branch
    /// runs and the examination stays queued for a later call.
    /// </summary>
    public void TryToStartScheduledExamination()
    {
      ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();
      // Precondition: the planned examination list must hold at least one entry, because indexing
      // [0] on an empty list throws.
      GameDBExamination examination = procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry;
      // needsLabQualification means the examination needs a lab qualification, so it is run by a lab specialist
      // instead of the assigned doctor.
      bool needsLabQualification = examination.Procedure.RequiredStatLabQualificationRef != null;
      // The pointer check comes first so that `IsFree` is only queried when a doctor is actually
      // assigned; with no doctor this is simply false.
      bool isDoctorFree = this.m_state.m_doctor != GLib.EntityIDPointer<Entity>.Null && this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree(this.m_entity);
      // This branch is skipped for lab examinations, because those never use the doctor. It
      // catches a doctor whose `CurrentPatient` is someone else, so two patients never start with
      // the same doctor.
      if (!needsLabQualification && this.m_state.m_doctor != GLib.EntityIDPointer<Entity>.Null && this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient != this.m_entity)
      {
        this.m_entity.LogError("NOT MY DOCTOR? " + this.m_state.m_doctor.GetEntity().Name + " " + (object) this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_doctorState);
        // A doctor chosen by the player is kept on the patient, so only automatically assigned
        // doctors are dropped here.
        if (!this.m_state.m_doctorAssignedByPlayer)
          this.SetDoctor(null);
        this.GoToWaitingRoom();
      }
      else
      {
        // Availability is computed once with the doctor and only free equipment, and no room is
        // forced. Only the doctor path reads it; the lab path recomputes it with the specialist.
        ProcedureSceneAvailability procedureAvailabilty = procedureComponent.GetProcedureAvailabilty(examination.Procedure, this.m_entity, this.m_state.m_doctor.GetEntity(), (Entity) null, (Entity) null, AccessRights.PATIENT_PROCEDURE, (Room) null, EquipmentListRules.ONLY_FREE);
        if (!needsLabQualification && isDoctorFree)
        {
          // Order matters. The examination starts, then the doctor is reserved and bound to this
          // patient (so the check above passes on later calls), and only then is the queue head
          // removed.
          if (procedureAvailabilty == ProcedureSceneAvailability.AVAILABLE)
          {
            this.m_entity.GetComponent<SpeechComponent>().HideBubble();
            procedureComponent.StartExamination(examination, this.m_entity, this.m_state.m_doctor.GetEntity(), (Entity) null, (Entity) null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
            this.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().SetReserved(examination.DatabaseID.ToString() ?? "", this.m_entity);
            this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = this.m_entity;
            if (!this.GetComponent<WalkComponent>().IsSitting())
              this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            // Removing the head only after a successful start keeps an examination that could not
            // start at the front for the next attempt.
            procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(0);
            this.m_state.m_waitingForPlayer = false;
            // Hospitalized patients keep their current state; only outpatients move to
            // `BeingExamined`.
            if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
              this.SwitchState(PatientState.BeingExamined);
          }
          else if ((procedureAvailabilty & ProcedureSceneAvailability.PROCEDURE_FINISHED) > ProcedureSceneAvailability.AVAILABLE)
            procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(0);
          else if ((procedureAvailabilty & ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE) > ProcedureSceneAvailability.AVAILABLE)
          {
            // The doctor's room lacks the examination's equipment: the doctor is released and the
            // patient waits to be called to a room that has it, as on the lab path.
            this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
            // Same rule as above: a player-assigned doctor stays assigned even though the doctor
            // is released from this patient.
            if (!this.m_state.m_doctorAssignedByPlayer)
              this.SetDoctor(null);
            this.GoToWaitingRoom();
          }
        }
        else if (needsLabQualification)
        {
          // Without room tags no specialist can be searched for. The warning is logged and the
          // examination stays at the head of the queue, so this repeats on every call.
          if (examination.Procedure.RequiredRoomTags == null)
          {
            this.m_entity.LogWarning("Missing RequiredRoomTags in " + examination.DatabaseID.ToString());
          }
          else
          {
            // A specialist already recorded in state is reused; a null pointer or a vanished
            // entity falls through to a new search.
            Entity specialist = this.m_state.m_labSpecialist != GLib.EntityIDPointer<Entity>.Null ? this.m_state.m_labSpecialist.GetEntity() : (Entity) null;
            
            if (specialist == null)
            {
              // On success `FindLabSpecialist` also stores the specialist in
              // `m_state.m_labSpecialist`, which the lines below read.
              specialist = this.FindLabSpecialist(examination, DayTime.Instance.GetShift());
              // When the current night-shift search recorded no specialist and the hospital runs
              // an emergency night clinic, day-shift specialists are searched as well.
              if (this.m_state.m_labSpecialist == GLib.EntityIDPointer<Entity>.Null && DayTime.Instance.GetShift() == Shift.NIGHT && Hospital.Instance.HasEmergencyNightClinic())
                  specialist = this.FindLabSpecialist(examination, Shift.DAY);
            }
            
            // Only outpatients give up: the condition is marked ambiguous and the patient leaves.
            // A hospitalized patient keeps the examination queued and waits.
            if (specialist == null)
            {
              if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
              {
                this.m_state.m_medicalCondition.m_ambiguous = true;
                this.Leave(true, false, false);
              }
            }
            else
            {
              // The doctor is released before the lab specialist takes over, so the doctor can see
              // other patients meanwhile.
              this.FreeDoctor();
              // Both conditions must hold: the scene must be available with the specialist from
              // state, and that specialist must be free for this patient. If either fails, the
              // patient returns to the waiting room and the examination stays queued.
              if (procedureComponent.GetProcedureAvailabilty(procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.Procedure, this.m_entity, this.m_state.m_doctor.GetEntity(), (Entity) null, this.m_state.m_labSpecialist.GetEntity(), AccessRights.PATIENT_PROCEDURE, (Room) null, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && specialist.GetComponent<BehaviorLabSpecialist>().IsFree(this.m_entity))
              {
                // Same order as the doctor path: bind and reserve the specialist, start, then pop
                // the queue head.
                this.m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = this.m_entity;
                this.m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().SetReserved(procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.DatabaseID.ToString() ?? "", this.m_entity);
                procedureComponent.StartExamination(procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry, this.m_entity, (Entity) null, (Entity) null, this.m_state.m_labSpecialist.GetEntity(), AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(0);
                this.m_entity.GetComponent<SpeechComponent>().HideBubble();
                this.m_state.m_waitingForPlayer = false;
                if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
                  this.SwitchState(PatientState.BeingExamined);
              }
              else
                this.GoToWaitingRoom();
            }
          }
        }
      }
    }

    /// <summary>
    /// Walks the procedure's required room tags in order and returns the first specialist found.
    /// For each tag it searches the procedure's detached department if one is set, otherwise the
    /// patient's own department, then the fallback lab department. Example: with tags [a, b], no
    /// match for a in either department and a match for b, the b specialist is returned. If nothing
    /// matches, or the tag list is empty, it returns null and leaves state untouched.
    /// </summary>
    private Entity FindLabSpecialist(GameDBExamination examination, Shift shift)
    {
      Entity labSpecialist = (Entity) null;
      foreach (string roomTag in examination.Procedure.RequiredRoomTags)
      {
        GameDBSkill labQualification = examination.Procedure.RequiredStatLabQualificationRef.Entry;
        DatabaseEntryRef<GameDBDepartment> departmentRef = examination.Procedure.DetachedDepartmentRef;
        // A detached department reference redirects the search to the department of that type
        // instead of the one the patient belongs to.
        Department department = departmentRef == null ? this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(departmentRef.Entry);
        GameDBEmployeeRole labRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
        labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTag(this.m_entity, department, roomTag, labQualification, labRole, false, shift);
        // The fallback department is tried only for the current tag, before the loop moves on to
        // the next tag.
        if (labSpecialist == null && examination.Procedure.FallbackLabDepartmentRef != null)
        {
          Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.FallbackLabDepartmentRef.Entry);
          labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTag(this.m_entity, departmentOfType, roomTag, labQualification, labRole, false, shift);
        }
        if (labSpecialist != null)
        {
          // Any previously held specialist is released before the pointer is overwritten, so it is
          // not left reserved.
          this.FreeLabSpecialist();
          this.m_state.m_labSpecialist = labSpecialist;
          break;
        }
      }
      return labSpecialist;
    }


    /// <summary>
    /// Releases the doctor, searches for a doctor or lab specialist with the flag set to true, then
    /// sends the patient to wait.
    /// </summary>
    public void TryToDeliverSample()
    {
      this.FreeDoctor();
      this.FindDoctorOrLabSpecialist(true);
      this.GoToWaitingRoom();
    }

    /// <summary>
    /// For a hospitalized patient, the room the patient stands in is reused if it suits the
    /// examination; otherwise a search runs with the third argument true. Outpatients always
    /// search, with false.
    /// </summary>
    private Room GetExaminationRoom(GameDBExamination examination)
    {
      Room room;
      if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
      {
        room = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
        return MapScriptInterface.Instance.IsRoomValidForExamination(room, examination) ? room : MapScriptInterface.Instance.FindRoomForExamination(examination, this.GetDepartment(), true);
      }
      else
      {
        room = MapScriptInterface.Instance.FindRoomForExamination(examination, this.GetDepartment(), false);
        return room;
      }
    }

    /// <summary>
    /// Returns true only when it has just queued an observation hospitalization. Patients in trauma
    /// hospitalization are never moved. Without `forceIfPossible`, the patient must be in the
    /// emergency department and have a worst possible hazard other than Low. Such a patient then
    /// qualifies with a High hazard or a symptom needing hospitalization; a forced call qualifies
    /// on its own. Example: an emergency patient whose hazard is neither Low nor High passes the
    /// first filter and needs a hospitalization symptom to continue.
    /// </summary>
    private bool ObservationCheck(bool forceIfPossible = false)
    {
      GameDBDepartment emergencyDepartmentType = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
      if (this.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
        return false;
      if (!forceIfPossible)
      {
        if (this.GetDepartment().GetDepartmentType() != emergencyDepartmentType)
          return false;
        if (this.m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.Low)
          return false;
      }

      
      if (this.m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.High || this.m_state.m_medicalCondition.AnySymptomNeedsHospitalization() || forceIfPossible)
      {
        GameDBTreatment observationTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
        // The department must be able to hospitalize for the observation procedure, and the
        // treatment must not already be planned or active. This keeps repeated calls from queueing
        // or counting it twice.
        if (ProcedureScene.IsProcedureAvailable(this.GetDepartment().CanHospitalize(observationTreatment.Procedure)) && !this.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasPlannedTreatment(observationTreatment) && !this.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasActiveTreatment(observationTreatment))
        {
          // A patient whose current hospitalization already is observation is not requested again.
          if (this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == GameDBPointer<GameDBTreatment>.Null || this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry != observationTreatment)
          {
            this.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedTreatment(observationTreatment);
            this.RequestHospitalization(observationTreatment, Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ER_OBSERVATION_ROOM"));
            this.GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency = true;
            // Counted once per successful request in the department's daily clinic statistics. The
            // guards above keep a later call from counting the same patient again.
            this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicHospitalized++;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Plans treatments from the medical condition and handles failure. The patient is moved to the
    /// diagnosed condition's department when it differs; otherwise an outpatient is blocked as
    /// untreatable.
    /// </summary>
    public void TryToScheduleTreatments(bool canFail)
    {
      ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();
      // Outpatients who were already treated, or who are not AI-controlled, are
      // skipped. Hospitalized patients are always replanned.
      if ((this.HasBeenTreated() || this.GetControlMode() != PatientControlMode.AI) && !this.GetComponent<HospitalizationComponent>().IsHospitalized())
        return;
      
      // `canFail` is passed through to the planner; the third argument is always false here.
      TreatmentPlanningResult planningResult = procedureComponent.PlanAllTreatments(this.m_state.m_medicalCondition, canFail, false);
      // An ICU-hospitalized patient returns here whatever the planning result, so an ICU patient
      // is never moved or blocked by this method.
      if (planningResult == TreatmentPlanningResult.PLANNED || this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == (GameDBPointer<GameDBTreatment>) Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
        return;
      
      // When the diagnosed condition belongs to another department type, the patient is
      // transferred instead of being blocked.
      if (this.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry != this.GetDepartment().GetDepartmentType())
      {
        Department leastBusyDepartmentOfType = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
        if (leastBusyDepartmentOfType != null)
        {
          this.m_entity.Log("Department changed to " + leastBusyDepartmentOfType.GetDepartmentType().DatabaseID.ToString());
          // For a hospitalized patient, `HospitalizationChange` is called after the transfer so
          // the stay follows the new department.
          this.ChangeDepartment(leastBusyDepartmentOfType, false, false, HospitalizationLevel.NONE);
          if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
            this.GetComponent<HospitalizationComponent>().HospitalizationChange();
        }
        else
        {
          GameDBSymptom gameDbSymptom = this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
          // Assumes the main symptom lists at least one treatment; the first one names the
          // treatment in the notification.
          GameDBTreatment treatment = (GameDBTreatment) gameDbSymptom.Treatments[0];
          NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
          this.SwitchState(PatientState.BlockedByNoTreatment);
        }
      }
      else if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
      {
        // Reached by outpatients whose planning failed in their own department. Hospitalized
        // patients in the same case get no reaction here.
        this.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5f);
        if (!this.GetComponent<WalkComponent>().IsSitting())
          this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
        this.m_state.m_medicalCondition.m_ambiguous = true;
        GameDBSymptom gameDbSymptom = this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
        GameDBTreatment treatment = (GameDBTreatment) gameDbSymptom.Treatments[0];
        // The no-treatment notification is suppressed when planning failed only because
        // hospitalization was unavailable, but the patient is blocked either way.
        if (planningResult != TreatmentPlanningResult.NOT_PLANNED_NO_HOSPITALIZATION)
          NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
        this.SwitchState(PatientState.BlockedByNoTreatment);
      }
    }


    /// <summary>
    /// Tries to start the planned treatment at `treatmentIndex` and returns true when it was
    /// started, handed to a room, or left with the doctor. The routes are tried in order: required
    /// room with the doctor, a reserved default room, then receipt in the current or the doctor's
    /// home room. If the index is out of range or no route applies, control reaches the
    /// untreated-leave block at the end.
    /// </summary>
    public bool TryToStartScheduledTreatment(EquipmentListRules equipmentListRules, int treatmentIndex)
    {
      if (!this.GetComponent<WalkComponent>().IsSitting())
        this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
      Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
      ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();
      // An index equal to or past the count is logged as an error. Example: two planned treatments
      // and index 2 fails the check.
      if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count <= treatmentIndex)
      {
        this.m_entity.LogError("Treatment index out of range " + treatmentIndex.ToString());
      }
      else
      {
        GameDBTreatment treatment = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_treatment.Entry;
        if (treatment.TreatmentType == TreatmentType.RECEIPT || treatment.TreatmentType == TreatmentType.PRESCRIPTION)
        {
          // An outpatient standing in a lab specialist's workspace is not given a receipt or
          // prescription there and is sent back to wait.
          if (!this.GetComponent<HospitalizationComponent>().IsHospitalized() && roomAt != null && roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace"))
          {
            this.GoToWaitingRoom();
            return false;
          }
        }
        if (treatment.TreatmentType == TreatmentType.SURGERY || treatment.HospitalizationTreatmentRef != null && !this.GetComponent<HospitalizationComponent>().IsHospitalized())
        {
          NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_SURGERY_ONLY_HOSPITALIZED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
          this.SwitchState(PatientState.BlockedByNoTreatment);
          return false;
        }
        // This route needs the procedure to be available in the current room with the assigned
        // doctor and only free equipment.
        if (treatment.Procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM || treatment.Procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
        {
          if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(treatment.Procedure, this.m_entity, this.m_state.m_doctor.GetEntity(), AccessRights.PATIENT_PROCEDURE, roomAt, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
          {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
              this.m_entity.Log("Can be treated with: " + treatment.DatabaseID.ToString());
            // The queue is advanced before the start. Hospitalization treatments are only switched
            // to, not started here, yet the method still returns true.
            procedureComponent.SwitchToNextTreatment(treatmentIndex);
            if (treatment.TreatmentType != TreatmentType.HOSPITALIZATION)
            {
              procedureComponent.StartTreatment(treatment, this.m_entity, this.m_state.m_doctor.GetEntity(), this.m_state.m_department.GetEntity(), roomAt, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
              if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
              {
                // Only outpatients bind the doctor and enter `BeingTreated`; the doctor is
                // reserved in both cases.
                this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = this.m_entity;
                this.SwitchState(PatientState.BeingTreated);
              }
              this.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().SetReserved(treatment.DatabaseID.ToString() ?? "", this.m_entity);
            }
            return true;
          }
        }
        // Outpatient-only route: a scene is reserved in the department's default rooms and the
        // patient walks there.
        if (treatment.Procedure.StaffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || treatment.Procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
        {
          if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
          {
            ProcedureSceneAvailability sceneAvailability = this.GetComponent<ProcedureComponent>().ReserveTreatment(treatment, this.m_entity, this.GetDepartment(), (Room) null, AccessRights.PATIENT_PROCEDURE);
            if (sceneAvailability == ProcedureSceneAvailability.AVAILABLE)
            {
              // Precondition: the reserved scene has at least one piece of equipment; the patient
              // sits at the first one.
              this.GetComponent<WalkComponent>().GoSit(this.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_procedureScene.m_equipment[0].GetEntity(), MovementType.WALKING);
              // The doctor is freed because the treatment happens away from the doctor's room.
              this.FreeDoctor();
              this.GetComponent<ProcedureComponent>().StartReservedTreatment(treatment);
              this.m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment(treatmentIndex);
              this.SwitchState(PatientState.GoingToTreatment);
              return true;
            }
          }
        }
        // Receipt route. The current room is tried first, then the doctor's home room if it is a
        // different room. Both use the caller's `equipmentListRules`, not the fixed only-free
        // rule.
        if (treatment.TreatmentType == TreatmentType.RECEIPT)
        {
          if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(treatment.Procedure, this.m_entity, this.m_state.m_department.GetEntity(), roomAt, AccessRights.PATIENT_PROCEDURE, equipmentListRules) == ProcedureSceneAvailability.AVAILABLE)
          {
            procedureComponent.SwitchToNextTreatment(treatmentIndex);
            if (treatment.TreatmentType != TreatmentType.HOSPITALIZATION)
            {
              procedureComponent.StartTreatment(treatment, this.m_entity, this.m_state.m_department.GetEntity(), roomAt, AccessRights.PATIENT_PROCEDURE, equipmentListRules);
              if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
                return true;
            }
          }
          else if (roomAt != this.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity() && this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(treatment.Procedure, this.m_entity, this.m_state.m_department.GetEntity(), this.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), AccessRights.PATIENT_PROCEDURE, equipmentListRules) == ProcedureSceneAvailability.AVAILABLE)
          {
            procedureComponent.SwitchToNextTreatment(treatmentIndex);
            if (treatment.TreatmentType != TreatmentType.HOSPITALIZATION)
            {
              procedureComponent.StartTreatment(treatment, this.m_entity, this.m_state.m_department.GetEntity(), this.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), AccessRights.PATIENT_PROCEDURE, equipmentListRules);
              if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
                return true;
            }
          }
          // An outpatient returns true with the doctor bound to them, whether or not a receipt
          // scene started above. A hospitalized patient reaching this point returns false.
          if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
          {
            this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = this.m_entity;
            return true;
          }
          return false;
        }
      }
    // Outpatients not yet treated who reach here are counted as untreated and leave. The exception
    // is a patient with no diagnosis who still has examinations queued: the method returns false
    // and they stay.
    if (!this.HasBeenTreated() && !this.GetComponent<HospitalizationComponent>().IsHospitalized())
    {
      if (this.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
        this.m_entity.LogWarning("No treatment for: " + this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
      else if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
        return false;
      // Department and doctor untreated counters rise together, and `m_untreated` is set so that
      // `Leave` does not count the patient again.
      this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
      this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicUntreated++;
      Entity doctor = this.m_state.m_doctor.GetEntity();
      BehaviorDoctor behaviorDoctor;
      if (doctor == null)
        behaviorDoctor = (BehaviorDoctor) null;
      else
        behaviorDoctor = doctor.GetComponent<BehaviorDoctor>();

      if (behaviorDoctor != null)
      {
        ++behaviorDoctor.m_state.m_todaysStatistics.m_untreated;
        ++behaviorDoctor.m_state.m_allTimeStatisics.m_untreated;
      }
      this.m_state.m_untreated = true;
      this.Leave(true, false, false);
      return false;
    }
    // Reached by treated or hospitalized patients for whom no treatment route applied; they leave
    // as well.
    this.m_entity.LogWarning("Already treated!");
    this.Leave(true, false, false);
    return false;
  }

  /// <summary>
  /// Releases the chair and the waiting-room queue place, then leaves without payment via the
  /// after-hours path.
  /// </summary>
  private void LeaveAfterClosingHours()
  {
    this.m_state.m_chair = EntityIDPointer<TileObject>.Null;
    if (this.m_state.m_waitingRoom != EntityIDPointer<Room>.Null && this.m_state.m_waitingRoom.GetEntity() != null)
      this.m_state.m_waitingRoom.GetEntity().DequeueCharacter(this.m_entity);
    this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UNTREATED");
    this.Leave(true, true, false);
    // Patients who were sent home are skipped here, because `Leave` already counts a sent-home
    // untreated patient. This avoids counting them twice.
    if (!this.m_state.m_sentHome)
    {
      if (this.m_state.m_department.GetEntity() != null)
      {
        this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
        this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicUntreated++;
      }
      if (this.m_state.m_doctor.GetEntity() != null)
      {
        BehaviorDoctor behaviorDoctor = this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
        ++behaviorDoctor.m_state.m_todaysStatistics.m_untreated;
        ++behaviorDoctor.m_state.m_allTimeStatisics.m_untreated;
      }
    }
    this.m_state.m_untreated = true;
  }

  /// <summary>
  /// Common exit for the patient. It detaches the doctor and specialist, scores past doctors,
  /// updates statistics and the speech bubble, walks to a random spawn position, pays if due, and
  /// ends any visitor. Finally it switches to `Leaving` unless the pharmacy check takes over.
  /// </summary>
  public void Leave(bool pay = true, bool leaveAfterHours = false, bool leavingHospitalizationPatient = false)
  {
    this.m_state.m_continuousWaitingTime = 0.0f;
    this.CheckDoctorValid(leavingHospitalizationPatient);
    if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
      this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment = GameDBPointer<GameDBTreatment>.Null;
    Entity doctor = this.m_state.m_doctor.GetEntity();
    BehaviorDoctor behaviorDoctor;
    if (doctor == null)
      behaviorDoctor = (BehaviorDoctor) null;
    else
      behaviorDoctor = doctor.GetComponent<BehaviorDoctor>();
    BehaviorDoctor currentDoctor = behaviorDoctor;
    if (currentDoctor != null && currentDoctor.CurrentPatient == this.m_entity)
      currentDoctor.CurrentPatient = null;
    foreach (EntityIDPointer<Entity> pastDoctor in this.m_state.m_pastDoctors)
    {
      // Satisfaction and discomfort are capped at 100 before scoring. Every past doctor still
      // present receives the same score.
      if (pastDoctor.GetEntity() != null)
        pastDoctor.GetEntity().GetComponent<BehaviorDoctor>().AddPatientScore(System.Math.Min(100, this.GetComponent<MoodComponent>().GetTotalSatisfaction()), System.Math.Min(100, this.GetComponent<MoodComponent>().GetTotalDiscomfort()), this.m_state.m_collapseCount, this.m_state.m_medicalCondition.m_wrongDiagnoses == null ? 0 : this.m_state.m_medicalCondition.m_wrongDiagnoses.Count, false);
    }
    if (this.m_state.m_labSpecialist != EntityIDPointer<Entity>.Null && this.m_state.m_labSpecialist.GetEntity() != null)
      this.FreeLabSpecialist();
    if (this.m_state.m_department != (EntityIDPointer<Department>) null)
    {
      this.m_state.m_department.GetEntity().RemovePatient(this.m_entity);
    }

    if (this.m_state.m_sentHome)
    {
      this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", 10f);
      if (this.HasBeenTreated())
      {
        // `m_treatedCounted` keeps a treated patient from being counted twice; a second attempt
        // only logs a warning.
        if (!this.m_state.m_treatedCounted)
          this.CountTreatedPatient();
        else
          this.m_entity.LogWarning("Treated patient already counted in statistics!");
      }
      else if (!this.m_state.m_untreated)
      {
        // `m_untreated` guards this count, so a patient already counted as untreated elsewhere is
        // not counted again.
        this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
        this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicUntreated++;
        if (this.m_state.m_doctor.GetEntity() != null)
        {
          BehaviorDoctor assignedDoctor = this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
          ++assignedDoctor.m_state.m_todaysStatistics.m_untreated;
          ++assignedDoctor.m_state.m_allTimeStatisics.m_untreated;
        }
        this.m_state.m_untreated = true;
      }
    }
    else if (!leaveAfterHours)
    {
      // Satisfaction is bucketed in steps of 20 and capped at 4, and the bubble id is 20 minus the
      // step. Example: 73 gives 3 and bubble 17; 100 or more gives 4 and bubble 16; 0 to 19 gives
      // 20.
      int satisfactionSteps = this.m_entity.GetComponent<MoodComponent>().GetTotalSatisfaction() / 20;
      if (satisfactionSteps > 4)
        satisfactionSteps = 4;
      this.m_entity.GetComponent<SpeechComponent>().SetBubble(20 - satisfactionSteps, 10f);
    }
    else
      this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 10f);
    this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);

    // Only treated patients pay, and not when leaving after hours or when `pay` is false.
    // `STAT_TREATED` rises even when `ShouldPatientPay` is false.
    if (this.HasBeenTreated() && pay && !leaveAfterHours)
    {
      if (this.ShouldPatientPay())
      {
        this.m_state.m_department.GetEntity().Pay(this.GetInsurancePayment(true), PaymentCategory.INSURANCE_CLINIC, this.m_entity);
        this.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0.0f, true, false);
        if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
          NotificationManager.GetInstance().AddFloatingIngameNotification(this.m_entity, "$" + (object) this.GetInsurancePayment(false), new UnityEngine.Color(0.5f, 1f, 0.5f));
      }
      PlayerStatistics.Instance.IncrementStatistic("STAT_TREATED", 1);
    }
    InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);

    // The visitor is finished and the pointer cleared, so a second `Leave` does not finish it
    // again.
    if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor != EntityIDPointer<Entity>.Null && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor.GetEntity() != null)
    {
      this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
      this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor = EntityIDPointer<Entity>.Null;
    }
    this.m_state.m_bookmarked = false;
    BookmarkedCharacterManager.Instance.RemoveCharacter(this.m_entity);
    // When `CheckPharmacy` returns true, the switch to `Leaving` is skipped.
    if (this.CheckPharmacy())
      return;
    this.SwitchState(PatientState.Leaving);
  }

    /// <summary>
    /// `Leave` runs first, with payment enabled, and its `Leaving` state is then overridden by
    /// `Dead` at the end. The department untreated counter is raised here directly, and
    /// `m_untreated` is set afterwards.
    /// </summary>
    public void Die()
    {
    this.Leave(true, false, false);
    this.m_state.m_medicalCondition.GetLastCollapseSymptom().m_killedPatient = true;
    this.ReleaseWatchingNurse();
    NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_PATIENT_DIED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
    this.m_entity.GetComponent<SpeechComponent>().HideBubble();
    this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
    this.CountDeadPatient();
    this.m_state.m_untreated = true;
    this.SwitchState(PatientState.Dead);
  }
    
    /// <summary>
    /// The nurse is told the procedure is finished and the pointer is cleared, so repeated calls do
    /// nothing.
    /// </summary>
    private void ReleaseWatchingNurse()
    {
      if (this.m_state.m_watchingNurse != EntityIDPointer<Entity>.Null)
      {
        this.m_state.m_watchingNurse.GetEntity().GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));
        this.m_state.m_watchingNurse = EntityIDPointer<Entity>.Null;
      }
    }

    /// <summary>
    /// Goes through needs from most critical and acts on the first one above 50. It returns true as
    /// soon as a need's procedure starts on the same floor. A boredom need is ignored while the
    /// patient is walking somewhere. Unmet hunger adds a waited-for-food modifier, and unmet
    /// boredom adds a bored modifier only once. Example: hunger 70 with no free food spot adds the
    /// modifier, and the loop moves on to the next need.
    /// </summary>
    public bool CheckNeeds(AccessRights accessRights)
    {
      if (this.GetComponent<MoodComponent>() == null)
        return false;
      List<Need> sortedFromMostCritical = this.GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
      foreach (Need need in sortedFromMostCritical)
      {
        if (need.m_currentValue > 50.0)
        {
          GameDBNeed boredomNeed = Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM");

          if (need.m_gameDBNeed.Entry != boredomNeed || !this.GetComponent<WalkComponent>().IsBusy())
          {
            if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, this.m_entity, this.m_state.m_department.GetEntity(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR) == ProcedureSceneAvailability.AVAILABLE)
            {
              // The chair is cleared because the patient gives it up to go to the need's
              // equipment.
              this.m_state.m_chair = (EntityIDPointer<TileObject>) null;
              this.GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, this.m_entity, this.m_state.m_department.GetEntity(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR);
              return true;
            }
          }
          if (need.m_gameDBNeed == (GameDBPointer<GameDBNeed>) Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT"))
            this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WAITED_FOR_FOOD");
          else if (need.m_gameDBNeed == (GameDBPointer<GameDBNeed>) boredomNeed && !this.m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
          {
            this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5f);
            this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Sets `m_sentHome` and clears planned procedures; `Leave` later reads the flag to choose the
    /// home bubble and the untreated counting.
    /// </summary>
    public void SendHome()
    {
      this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", 5f);
      this.m_state.m_sentHome = true;
      this.GetComponent<ProcedureComponent>().ClearPlannedProcedures();
    }

    /// <summary>
    /// Only records the requested treatment and room type in state; nothing is scheduled here.
    /// </summary>
    public void RequestHospitalization(
      GameDBTreatment hospitalizationTreatment,
      GameDBRoomType roomType)
    {
      this.m_state.m_requestedHospitalizationTreatment = (GameDBPointer<GameDBTreatment>) hospitalizationTreatment;
      this.m_state.m_hopspitalizationRoomType = (GameDBPointer<GameDBRoomType>) roomType;
    }
  }
}
