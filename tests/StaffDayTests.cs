using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J39 and J35's other branches: the staff's day and the visit's other branches in a sandbox game
// with a staffed clinic (PatientVisitTests.StartWithClinic), on the shipped data.
public class StaffDayTests
{
    static bool Until(Func<bool> condition, int frames)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return EngineLoop.RunUntil(condition, frames);
    }

    [Fact]
    public void AShiftChangePaysTheWagesAndTheNextShiftComesToWork()
    {
        SandboxTests.RunLogged(ShiftChange);
    }

    static void ShiftChange()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor);
        Entity receptionist = emergency.m_departmentPersistentData.m_nurses[0].GetEntity();
        // The hiring panel's night-shift button, then a second doctor for the same desk.
        HiringManager.Instance.m_shift = Shift.NIGHT;
        Entity night = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalDoctors, 25, 9);

        // The night doctor goes home until his shift; at the staff's closing hour the day shift's
        // wages are booked and the night doctor comes to the desk the day doctor leaves.
        Assert.True(Until(() => night.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome, 100));
        Assert.True(Until(() => DayTime.Instance.GetShift() == Shift.NIGHT, 3000));
        EngineLoop.RunFrame();
        int wages = doctor.GetComponent<EmployeeComponent>().m_state.m_salary + receptionist.GetComponent<EmployeeComponent>().m_state.m_salary;
        Assert.Equal(wages, emergency.m_departmentPersistentData.m_todaysStatistics.m_wagesClinic);
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome
            && night.GetComponent<BehaviorDoctor>().IsAtWorkplace(night.GetComponent<EmployeeComponent>()), 300));
        Assert.Equal(doctor.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity(), night.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity());
        EngineLoop.RunFrames(20);
        Assert.Equal(DoctorState.Idle, night.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
        SandboxTests.ExitToMenu();
    }
}
