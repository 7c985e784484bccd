/*
 * Drives a paramedic character through a small state machine whose fields live in a serializable
 * data object, so the behavior can be saved and rebuilt from it. Update adds elapsed time and
 * dispatches on the current state. ReceiveMessage puts the paramedic into the overridden stretcher
 * states that outside code sets, and ReturnStretcher starts the walk back with both stretcher
 * halves attached. UpdateStateReturningStretcher finishes that walk by detaching and placing the
 * halves and going Idle. While a stretcher is pushed, look-ahead, door distance, fading and walk
 * animation names change.
 */
using GLib;
using UnityEngine;

namespace Solrelix {

// Data class to enable saving on Behavior.
[System.Xml.Serialization.XmlRoot]
public class BehaviorParamedicPersistentData
{
    public ParamedicState m_paramedicState;
    /// <summary>
    /// Accumulated deltaTime since the last SwitchState; states assigned directly in Update or
    /// ReceiveMessage do not reset it.
    /// </summary>
    public float m_timeInState;
    public bool m_hidden;

    // Related to stretchers
    public EntityIDPointer<TileObject> m_stretcherPatientSide;
    public EntityIDPointer<TileObject> m_stretcherParamedicSide;
    public Direction m_stretcherOrientation; // Orientation saved for the when the stretcher has already ben deleted (and the pointers to them are null).
    /// <summary>
    /// Cleared by ReturnStretcher; IsFree treats a missing patient, or one whose state is Left, as
    /// no patient.
    /// </summary>
    public EntityIDPointer<Entity> m_currentPatient;
}

public class BehaviorParamedic : Behavior
{
    // Members
    public BehaviorParamedicPersistentData m_state;

    public BehaviorParamedic(Entity character) : base(character)
    {
        m_state = new BehaviorParamedicPersistentData();
    }

    /// <summary>
    /// Keeps the given object as its state, so GetPersistentData hands back that same instance.
    /// </summary>
    public BehaviorParamedic(Entity character, BehaviorParamedicPersistentData state): base(character)
    {
        m_state = state;
    }

    // Public methods
    public override void AddToHospital()
    {
        EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
        // Every paramedic added to the hospital gets the map's default department.
        employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetDefaultDepartment();
    }

    public override object GetPersistentData()
    {
        return m_state;
    }

    private static readonly string[] overridenAnimations = { "walk", "run" };

    public void SwitchState(ParamedicState state)
    {
        m_state.m_paramedicState = state;
        // Resetting here restarts the stuck-patient timeout in Update.
        m_state.m_timeInState = 0;

        if(SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_paramedicState);
    }

    // Virtual methods inherited from Behavior
    public override void Update(float deltaTime)
    {
        // Time is added before the switch so the timeout check below sees this frame's total.
        m_state.m_timeInState += deltaTime;

        switch(m_state.m_paramedicState)
        {
            case ParamedicState.Idle:
                UpdateStateIdle();
                break;
            case ParamedicState.OverridenGoingToStretcher:
            case ParamedicState.OverridenMovingStretcher:
                // A paramedic heading to or moving a stretcher for a patient that no longer exists
                // falls back to Idle after more than 3600 units of accumulated deltaTime, e.g. at
                // 3600.5 but not at exactly 3600.
                if(m_state.m_currentPatient.GetEntity() == null && m_state.m_timeInState > 60 * 60)
                {
                    m_entity.LogError("Paramedic stuck bringing a stretcher to a deleted patient!");

                    m_state.m_paramedicState = ParamedicState.Idle;
                }

                break;
            case ParamedicState.OverridenReturningStretcher:
                UpdateStateReturningStretcher();
                break;
        }
    }

    private bool IsAtWorkplace(EmployeeComponent employeeComponent)
    {
        return false;
    }

    private void UpdateStateIdle()
    {
    }

    private void UpdateStateReturningStretcher()
    {
        // Nothing happens until the walk component stops reporting busy, so the stretcher is
        // released only when the walk set in ReturnStretcher has ended.
        if(!GetComponent<WalkComponent>().IsBusy())
        {
            // Uses the saved orientation rather than the stretcher, so the facing is still set
            // when the stretcher entities are gone.
            GetComponent<AnimModelComponent>().m_state.m_direction = MapEditorController.RotateDirection90CW(m_state.m_stretcherOrientation);
            GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

            if(m_state.m_stretcherParamedicSide.GetEntity() != null)
            {
                // Both halves are refreshed while still attached, mirroring the Update calls in
                // ReturnStretcher, before being detached below.
                m_state.m_stretcherParamedicSide.GetEntity().Update(1, 0.0f);
                m_state.m_stretcherPatientSide.GetEntity().Update(1, 0.0f);
                m_state.m_stretcherParamedicSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherParamedicSide.GetEntity().User = null;
                m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherPatientSide.GetEntity().User = null;
                m_state.m_stretcherParamedicSide.GetEntity().StopSounds();
                // Each half is snapped to the integer tile of its move position.
                MapScriptInterface.Instance.MoveObject(m_state.m_stretcherParamedicSide.GetEntity(), m_state.m_stretcherParamedicSide.GetEntity().m_state.m_movePosition.ToVector2i());
                MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i());
                // Composite objects at the paramedic-side half's position are removed on the floor
                // the paramedic is walking on.
                Hospital.Instance.m_floors[GetComponent<WalkComponent>().GetFloorIndex()].
                    RemoveCompositeObjects(m_state.m_stretcherParamedicSide.GetEntity().m_state.m_position, true, false);
            }
            else
            {
                m_entity.LogError("Paramedic returns a deleted stretcher!");
            }

            // Pointers are cleared in both branches, so a later return starts without stale
            // stretcher references.
            m_state.m_stretcherParamedicSide = (TileObject)null;
            m_state.m_stretcherPatientSide = (TileObject)null;

            SwitchState(ParamedicState.Idle);
        }
    }

    /// <summary>
    /// Switches state first, so the timer restarts, then stores the halves and orientation that
    /// UpdateStateReturningStretcher needs once the walk to position ends. Both halves are attached
    /// only when the paramedic-side half is not already used by this entity.
    /// </summary>
    public void ReturnStretcher(Vector2f position, Direction orientation, int floorIndex, TileObject stretcherPatientSide, TileObject stretcherParamedicSide)
    {
        SwitchState(ParamedicState.OverridenReturningStretcher);

        m_state.m_stretcherParamedicSide = stretcherParamedicSide;
        m_state.m_stretcherPatientSide = stretcherPatientSide;
        m_state.m_stretcherOrientation = orientation;

        GetComponent<WalkComponent>().SetDestination(position, floorIndex, MovementType.WALKING);
        GetComponent<AnimModelComponent>().SetDirection(stretcherParamedicSide.GetDefaultStretcherOrientation());

        if(stretcherParamedicSide.User != m_entity)
        {
            stretcherParamedicSide.SetAttachedToCharacter(true);
            stretcherParamedicSide.User = m_entity;
            stretcherPatientSide.SetAttachedToCharacter(true);
            stretcherPatientSide.User = m_entity;
        }

        stretcherParamedicSide.Update(1, 0.0f);
        stretcherPatientSide.Update(1, 0.0f);

        // With the patient cleared, IsFree becomes true as soon as the return finishes and the
        // state is Idle.
        m_state.m_currentPatient = (Entity)null;
    }

    public override void ReceiveMessage(Message message)
    {
        if(SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            m_entity.Log("Received message " + message.m_messageID);

        // In the cases below we do not need to call SwitchState, since we can't return to
        // normal states by ourselves.

        if(message.m_messageID == Messages.OVERRIDE_BY_GOING_TO_STRETCHER)
            m_state.m_paramedicState = ParamedicState.OverridenGoingToStretcher;
        else if(message.m_messageID == Messages.OVERRIDE_BY_MOVING_STRETCHER)
            m_state.m_paramedicState = ParamedicState.OverridenMovingStretcher;
        else if(message.m_messageID == Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER)
            m_state.m_paramedicState = ParamedicState.Idle;
    }

    public override bool IsFree()
    {
        // Idle alone is not enough: a patient still referenced and not yet Left keeps the
        // paramedic busy.
        return m_state.m_paramedicState == ParamedicState.Idle &&
               (m_state.m_currentPatient.GetEntity() == null || m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left);
    }

    public override bool IsHidden()
    {
        return m_state.m_hidden;
    }

    override public bool IsBookmarked()
    {
        return false;
    }

    private bool IsPushingStretcher()
    {
        // Going to a stretcher is not pushing; only moving or returning one counts.
        return m_state.m_paramedicState == ParamedicState.OverridenMovingStretcher ||
               m_state.m_paramedicState == ParamedicState.OverridenReturningStretcher;
    }

    public override int GetLookAheadDistance()
    {
        // Pushing a stretcher looks 3 ahead instead of 1.
        return IsPushingStretcher() ? 3 : 1;
    }

    public override float GetSpeedModifier()
    {
        return 1f;
    }

    // Returns the pushing variant of the walk animation while this person moves a stretcher.
    public override string GetSpecificAnimation(string animationID)
    {
        if(IsPushingStretcher() && animationID == "walk")
        {
            // "walk" becomes "walk_push_stretcher", "run" maps to "walk_fast_push_stretcher", and
            // any other ID passes through unchanged.
            return animationID + "_push_stretcher";
        }
        else if(IsPushingStretcher() && animationID == "run")
        {
            return "walk_fast_push_stretcher";
        }
        else
        {
            return animationID;
        }
    }

    public override int GetDoorOpeningDistance()
    {
        // Doors are opened from 3 away while pushing, otherwise from 1.
        return IsPushingStretcher() ? 3 : 1;
    }

    public override bool ShouldFadeEarly()
    {
        return IsPushingStretcher();
    }

    public override string GetProfilerName()
    {
        return "Hospital::UpdateCharacterParamedic";
    }
}

} // Solrelix
