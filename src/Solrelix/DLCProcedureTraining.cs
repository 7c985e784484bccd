/*
 * Runs a staff training session as a per-frame state machine. Activate stores the starting rest
 * need, rolls the boredom and thrill reactions, and calls SelectActivity. SelectActivity picks one
 * of three activities from what the room offers: a beamer, a bookcase with a reading chair, or a
 * PC. It claims the matching chair and objects in the scene's equipment slots and sets the first
 * walking state. ScriptUpdate then waits out each walk or use and counts study time against
 * STUDY_SESSION_HOURS. It ends in the final state, which frees every equipment slot and restores
 * the rest need before returning to idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GLib;

namespace Solrelix {
  public class DLCProcedureTraining : ProcedureScript {
    /// <summary>
    /// State names are compared with == against m_stateData.m_state, so each value must stay
    /// distinct from the others.
    /// </summary>
    public const string STATE_IDLE = "IDLE";

    public const string STATE_STAFF_GOING_TO_TRAINING = "GOING_TO_TRAINING";
    public const string STATE_STAFF_GOING_TO_BEAMER_CHAIR = "GOING_TO_BEAMER_CHAIR";
    public const string STATE_STAFF_WATCHING_BEAMER = "WATCHING_BEAMER";
    public const string STATE_STAFF_GOING_TO_PC = "GOING_TO_PC";
    public const string STATE_STAFF_STUDYING_PC = "STUDYING_PC";
    public const string STATE_STAFF_GOING_TO_BOOKSHELF = "GOING_TO_BOOKSHELF";
    public const string STATE_STAFF_BROWSING_BOOKSHELF = "BROWSING_BOOKSHELF";
    public const string STATE_STAFF_GOING_TO_SIT_WITH_BOOK = "GOING_TO_SIT_WITH_BOOK";
    public const string STATE_STAFF_STUDYING_WITH_BOOK = "STUDYING_WITH_BOOK";
    public const string STATE_STAFF_FINAL_STATE = "FINAL_STATE";

    //Parameters
    public const int ACTIVITY_NONE = 0;
    /// <summary>
    /// Activity ids are stored in the employee's training data as previousActivity; ACTIVITY_NONE
    /// is never added to the candidate list.
    /// </summary>
    public const int ACTIVITY_BEAMER = 1;
    public const int ACTIVITY_BOOK = 2;
    public const int ACTIVITY_PC = 3;

    /// <summary>
    /// Indexes passed to GetParam/SetParam; they persist across frames, so a reaction flagged as
    /// shown is shown at most once per session.
    /// </summary>
    private const int PARAM_STARTING_REST_STATE = 0;
    private const int PARAM_WILL_BE_BORED = 1;
    private const int PARAM_WAS_BORED = 2;
    private const int PARAM_WILL_BE_THRILLED = 3;
    private const int PARAM_WAS_THRILLED = 4;

    //Equipment
    private const int EQUIPMENT_INDEX_INITIAL_CHAIR = 0;
    /// <summary>
    /// Slots in m_procedureScene.m_equipment that SelectActivity fills and ClearUsedObjects later
    /// releases in one loop.
    /// </summary>
    private const int EQUIPMENT_INDEX_CHAIR = 1;
    private const int EQUIPMENT_INDEX_PC = 2;
    private const int EQUIPMENT_INDEX_LIBRARY = 3;
    private const int EQUIPMENT_INDEX_BEAMER = 4;

    /// <summary>
    /// Length of one study block in in-game hours; the thrilled and bored bubbles and the beamer
    /// end time are fractions of it.
    /// </summary>
    public static float STUDY_SESSION_HOURS = 1f;

    /// <summary>
    /// Each state block is a separate if, so a switch made in one block can fall into the next
    /// block in the same frame; returns stop the frame while a walk is still busy.
    /// </summary>
    public override void ScriptUpdate(float deltaTime) {
      m_stateData.m_timeInState += deltaTime;

      // The script counts as broken when the main character is gone, lacks a ProcedureComponent,
      // or is running some other procedure script; an already idle script is left as it is.
      if (m_stateData.m_procedureScene.MainCharacter == null ||
           m_stateData.m_procedureScene.MainCharacter.GetComponent<ProcedureComponent>() == null ||
           m_stateData.m_procedureScene.MainCharacter.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.m_entityID != GetEntityID()) {
        // Broken state, disable procedure
        if (m_stateData.m_state != STATE_IDLE) {
          Debug.LogWarning("Broken training script. Disabling");
          SwitchState(STATE_IDLE);
        }
      }

      if (m_stateData.m_state == null) {
        Debug.LogWarning("Broken training script with no state, failed to activate? Disabling");
        SwitchState(STATE_IDLE);
      }

      // Walking states wait until WalkComponent.IsBusy() is false, then move on; both beamer walks
      // lead to the same watching state.
      if (m_stateData.m_state == STATE_STAFF_GOING_TO_TRAINING) {
        if (m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().IsBusy()) return;
        SwitchState(STATE_STAFF_WATCHING_BEAMER);
      }

      if (m_stateData.m_state == STATE_STAFF_GOING_TO_BEAMER_CHAIR) {
        if (m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().IsBusy()) return;
        SwitchState(STATE_STAFF_WATCHING_BEAMER);
      }

      if (m_stateData.m_state == STATE_STAFF_WATCHING_BEAMER) {
        // With STUDY_SESSION_HOURS = 1 this fires after 0.4 in-game hours and shows the bubble for
        // 0.1 hours; PARAM_WAS_THRILLED keeps it from repeating on later frames.
        if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_stateData.m_timeInState) > ((2f * STUDY_SESSION_HOURS) / 5f) && GetParam(PARAM_WAS_THRILLED) != 1 && GetParam(PARAM_WILL_BE_THRILLED) == 1) {
          m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_THRILLED", STUDY_SESSION_HOURS / 10);
          SetParam(PARAM_WAS_THRILLED, 1);
        }
        // The bored bubble uses the same pattern at 4/5 of the session, 0.8 hours with the default
        // length, so it comes after any thrilled bubble.
        if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_stateData.m_timeInState) > ((4f * STUDY_SESSION_HOURS) / 5f) && GetParam(PARAM_WAS_BORED) != 1 && GetParam(PARAM_WILL_BE_BORED) == 1) {
          m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", STUDY_SESSION_HOURS / 10);
          SetParam(PARAM_WAS_BORED, 1);
        }

        // While watching, the beamer is kept on frame 1 each frame; once the session time has
        // passed it is set back to frame 0 before finishing. Both steps skip an empty or deleted
        // beamer slot.
        if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_stateData.m_timeInState) > STUDY_SESSION_HOURS) {
          if (m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER] != null && m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER].GetEntity() != null) {
            m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
          }
          SwitchState(STATE_STAFF_FINAL_STATE);
        } else {
          if (m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER] != null && m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER].GetEntity() != null) {
            m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
          }
        }
      }

      // At the PC the use lasts until interrupted, so the session timer alone ends it, through the
      // Interrupt call below.
      if (m_stateData.m_state == STATE_STAFF_GOING_TO_PC) {
        if (m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().IsBusy()) return;
        m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
        SwitchState(STATE_STAFF_STUDYING_PC);
      }

      // The timer is converted from real seconds to in-game hours before the comparison, so
      // session length follows game speed.
      if (m_stateData.m_state == STATE_STAFF_STUDYING_PC && DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_stateData.m_timeInState) > STUDY_SESSION_HOURS) {
        m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Interrupt();
        SwitchState(STATE_STAFF_FINAL_STATE);
      }

      // The bookshelf is used once, with a question bubble that stays until HideBubble is called
      // in the browsing step.
      if (m_stateData.m_state == STATE_STAFF_GOING_TO_BOOKSHELF) {
        if (m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().IsBusy()) return;

        m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
        m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
        SwitchState(STATE_STAFF_BROWSING_BOOKSHELF);
      }

      // Moves on once the use component is no longer busy. The use is then interrupted and the
      // character walks to the reading chair kept in the CHAIR slot.
      if (m_stateData.m_state == STATE_STAFF_BROWSING_BOOKSHELF && !m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().IsBusy()) {
        m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().HideBubble();
        m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Interrupt();
        m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().GoSit(m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_CHAIR].GetEntity(), MovementType.WALKING);
        SwitchState(STATE_STAFF_GOING_TO_SIT_WITH_BOOK);
      }

      // Once seated, the reading animation loops; only the session timer ends this state.
      if (m_stateData.m_state == STATE_STAFF_GOING_TO_SIT_WITH_BOOK) {
        if (m_stateData.m_procedureScene.MainCharacter.GetComponent<WalkComponent>().IsBusy()) return;
        m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("sit_read_idle", true);
        SwitchState(STATE_STAFF_STUDYING_WITH_BOOK);
      }

      // Reading ends without any interrupt or animation call; the final state's cleanup frees the
      // chair.
      if (m_stateData.m_state == STATE_STAFF_STUDYING_WITH_BOOK && DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_stateData.m_timeInState) > STUDY_SESSION_HOURS) {
        SwitchState(STATE_STAFF_FINAL_STATE);
      }

      // The final state runs cleanup and switches to idle in the same frame, so it never lasts
      // across frames.
      if (m_stateData.m_state == STATE_STAFF_FINAL_STATE) {
        ClearUsedObjects();
        UpdateFinalState();
      }
    }

    /// <summary>
    /// Must run before the first ScriptUpdate: it records the rest need that UpdateFinalState later
    /// writes back, and SelectActivity sets the first real state.
    /// </summary>
    public override void Activate() {
      GLib.Entity staffMember = m_stateData.m_procedureScene.MainCharacter;
      SetParam(PARAM_STARTING_REST_STATE, staffMember.GetComponent<MoodComponent>().GetNeed("NEED_REST").m_currentValue);

      var perkSet = staffMember.GetComponent<PerkComponent>().m_perkSet;

      // Each roll succeeds when a uniform value in [0,1] exceeds 0.6, about a 40% chance. Hard
      // workers never get the bored flag set, and depressed staff never get the thrilled flag.
      if (!perkSet.HasPerk("PERK_HARD_WORKER")) SetParam(PARAM_WILL_BE_BORED, UnityEngine.Random.RandomRange(0f, 1f) > 0.6 ? 1 : 0);
      if (!perkSet.HasPerk("PERK_DEPRESSED")) SetParam(PARAM_WILL_BE_THRILLED, UnityEngine.Random.RandomRange(0f, 1f) > 0.6 ? 1 : 0);

      SelectActivity();
    }

    /// <summary>
    /// Collects the activities the room can serve right now. It drops the activity used last time
    /// when another remains, picks one at random, and reserves that activity's objects.
    /// </summary>
    public void SelectActivity() {
      GLib.Entity staffMember = m_stateData.m_procedureScene.MainCharacter;
      var walkComponent = staffMember.GetComponent<WalkComponent>();
      var employeeComponent = staffMember.GetComponent<EmployeeComponent>();
      var useComponent = staffMember.GetComponent<UseComponent>();

      if (employeeComponent == null) {
        LogError("No employeeComponent");
        return;
      }

      // Only unclaimed objects count: a bookcase needs no Owner or User, and a PC also needs its
      // chair to be free.
      List<TileObject> allBookcases = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "ui_bookcase" }, AccessRights.STAFF, true).Where((TileObject o) => IsFree(o)).ToList();
      List<TileObject> allPCs = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "pc" }, AccessRights.STAFF, true).Where((TileObject o) => IsFree(o) && IsFree(EmployeeComponent.GetChairForItem(o))).ToList();

      // The chair the character already holds; the helpers below accept it as free even though
      // this character owns it.
      TileObject initialChair = m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_INITIAL_CHAIR].GetEntity();

      var bestBeamerChair = GetBestBeamerChair(initialChair);
      var bestReadingChair = GetReadingChair(initialChair);

      var availableActivities = new List<int>();

      // Reading requires both a free bookcase and a reading chair; the beamer requires only a
      // scored chair.
      if (allBookcases.Count > 0 && bestReadingChair != null) availableActivities.Add(ACTIVITY_BOOK);
      if (allPCs.Count > 0) availableActivities.Add(ACTIVITY_PC);
      if (bestBeamerChair != null) availableActivities.Add(ACTIVITY_BEAMER);

      // Example: if the last session was ACTIVITY_PC and the list is [BOOK, PC], PC is removed; if
      // the list is just [PC], it stays.
      int previousActivity = employeeComponent.m_state.m_trainingData.previousActivity;
      // Make the character avoid repeating
      if (availableActivities.Contains(previousActivity) && availableActivities.Count > 1) availableActivities.Remove(previousActivity);

      // With nothing available the character sits back in the initial chair and watches the first
      // beamer screen in the room, taking the beamer path with no activity recorded.
      if (availableActivities.Count == 0) {
        walkComponent.GoSit(m_stateData.m_procedureScene.m_equipment[0].GetEntity(), MovementType.WALKING);
        m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER] = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "ui_beamer_screen" }, AccessRights.STAFF, true).First();
        SwitchState(STATE_STAFF_GOING_TO_BEAMER_CHAIR);
        return;
      }

      // Random.Range with int bounds excludes the upper bound, so every list entry is a valid
      // pick.
      int activity = availableActivities[UnityEngine.Random.Range(0, availableActivities.Count)];
      employeeComponent.m_state.m_trainingData.previousActivity = activity;

      // Releases everything held from before, including the initial chair, before new objects are
      // claimed; the initial slot is then emptied so the final cleanup does not touch that chair.
      ClearUsedObjects();

      m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_INITIAL_CHAIR] = null;
      switch (activity) {
        case ACTIVITY_BEAMER:
          // The beamer chair gets only Owner set; the character walks there and is seated before
          // watching.
          walkComponent.GoSit(bestBeamerChair.m_chair, MovementType.WALKING);
          bestBeamerChair.m_chair.Owner = staffMember;
          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_CHAIR] = bestBeamerChair.m_chair;
          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_BEAMER] = bestBeamerChair.m_beamer;
          SwitchState(STATE_STAFF_GOING_TO_BEAMER_CHAIR);
          break;
        case ACTIVITY_BOOK:
          // The first free bookcase is reserved; the reading chair is claimed now, before the
          // walk, so other scripts treat it as taken.
          TileObject bookCase = allBookcases[0];
          useComponent.ReserveObject(allBookcases[0]);

          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_CHAIR] = bestReadingChair;
          bestReadingChair.User = staffMember;
          bestReadingChair.Owner = staffMember;

          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_LIBRARY] = bookCase;
          MoveCharacter(staffMember, bookCase.GetDefaultUsePosition(), bookCase.GetFloorIndex());
          SwitchState(STATE_STAFF_GOING_TO_BOOKSHELF);
          break;
        case ACTIVITY_PC:
          // The PC is reserved through the UseComponent and its chair through Owner.
          TileObject pc = allPCs[0];
          TileObject pcChair = EmployeeComponent.GetChairForItem(pc);
          useComponent.ReserveObject(pc);

          pcChair.Owner = staffMember;

          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_CHAIR] = pc;
          m_stateData.m_procedureScene.m_equipment[EQUIPMENT_INDEX_PC] = pcChair;
          walkComponent.GoSit(pcChair, MovementType.WALKING);
          SwitchState(STATE_STAFF_GOING_TO_PC);
          break;
        default: break;
      }
    }

    /// <summary>
    /// Queue order runs from the lowest distance score, the front and centre seats. Depressed staff
    /// take the node dequeued last, at the far end of that order; others take the front.
    /// </summary>
    private BeamerChair GetBestBeamerChair(TileObject reservedChair) {
      var beamerChairs = GetBeamerChairs(reservedChair);

      if (beamerChairs.IsValidQueue() && beamerChairs.Count > 0) {
        bool depressed = m_stateData.m_procedureScene.MainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DEPRESSED");

        // DequeueAllAndReturnLast empties the queue; that is harmless here because the queue is
        // rebuilt on each call.
        if (depressed) {
          return beamerChairs.DequeueAllAndReturnLast();
        } else {
          return beamerChairs.First;
        }
      }

      return null;
    }

    /// <summary>
    /// Scores every pairing of a beamer screen in the room with a free chair that faces it, and
    /// returns them in a priority queue ordered by distance.
    /// </summary>
    private FastPriorityQueue<BeamerChair> GetBeamerChairs(TileObject reservedChair) {
      List<TileObject> allBeamerScreens = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "ui_beamer_screen" }, AccessRights.STAFF, true);

      // The reserved chair passes the filter even when owned, so the current seat can be chosen
      // again.
      var freeSittingChairs = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "sitting" }, AccessRights.STAFF, true).Where((TileObject x) => x == reservedChair || IsFree(x)).ToList();

      // An empty queue with capacity 1 lets callers test Count without a null check.
      if (allBeamerScreens.Count == 0 || freeSittingChairs.Count == 0) {
        return new FastPriorityQueue<BeamerChair>(1);
      }

      // Capacity is the number of possible chair and screen pairs, so Enqueue can never run past
      // it.
      var beamerChairs = new FastPriorityQueue<BeamerChair>(freeSittingChairs.Count * allBeamerScreens.Count);

      foreach (var beamer in allBeamerScreens) {
        // The reference tile is the screen position moved one step against its facing direction;
        // distances are measured from there.
        var beamerAlignmentPosition = beamer.m_state.m_position - beamer.m_state.m_orientation.GetDirectionVector();
        foreach (var chair in freeSittingChairs) {
          // Only chairs turned the opposite way from the screen, and so looking at it, are
          // considered.
          if (chair.m_state.m_orientation != beamer.Orientation.GetOppositeDirection()) continue;

          // Prob not the most effective way, but manageable distance, and performance wasn't the priority.
          int tilesInFrontOf = -1;
          int tilesOnSide = -1;

          // Each facing measures depth along one grid axis and sideways offset along the other,
          // with signs set so positive depth means in front of the screen.
          switch (beamer.Orientation) {
            case GLib.Direction.NE:
              tilesInFrontOf = beamerAlignmentPosition.m_y - chair.m_state.m_position.m_y;
              tilesOnSide = Math.Abs(beamerAlignmentPosition.m_x - chair.m_state.m_position.m_x);
              break;
            case GLib.Direction.SW:
              tilesInFrontOf = -beamerAlignmentPosition.m_y + chair.m_state.m_position.m_y;
              tilesOnSide = Math.Abs(beamerAlignmentPosition.m_x - chair.m_state.m_position.m_x);
              break;
            case GLib.Direction.SE:
              tilesInFrontOf = -beamerAlignmentPosition.m_x + chair.m_state.m_position.m_x;
              tilesOnSide = Math.Abs(beamerAlignmentPosition.m_y - chair.m_state.m_position.m_y);
              break;
            case GLib.Direction.NW:
              tilesInFrontOf = beamerAlignmentPosition.m_x - chair.m_state.m_position.m_x;
              tilesOnSide = Math.Abs(beamerAlignmentPosition.m_y - chair.m_state.m_position.m_y);
              break;
          }

          // If they are facing towards the beamer
          if (tilesInFrontOf >= 0) {
            // Sideways offset counts double. Example: reference (5,9), NE screen, chair at (7,4):
            // depth 9-4 = 5, side |5-7| = 2, score 5 + 2*2 = 9.
            float distancePriority = tilesInFrontOf + 2 * tilesOnSide;
            beamerChairs.Enqueue(new BeamerChair() { m_chair = chair, m_beamer = beamer, m_distance = distancePriority });
          }
        }
      }

      return beamerChairs;
    }

    /// <summary>
    /// Queue node pairing a chair with the screen it faces; the distance score serves as its
    /// priority.
    /// </summary>
    private class BeamerChair : FastPriorityQueueNode {
      public TileObject m_chair;
      public TileObject m_beamer;
      public float m_distance;

      public override double Priority {
        get {
          return m_distance;
        }
      }

      public override string ToString() {
        return m_chair.m_state.m_orientation + ": " + m_chair.m_state.m_position.m_x + ":" + m_chair.m_state.m_position.m_y + " Priority: " + m_distance;
      }
    }

    /// <summary>
    /// Prefers a random free seat that cannot see a screen, leaving beamer seats for beamer
    /// sessions; if none exists, it falls back to the beamer chair at the far end of the queue
    /// order.
    /// </summary>
    private TileObject GetReadingChair(TileObject reservedChair) {
      var freeSittingChairs = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "sitting" }, AccessRights.STAFF, true).Where((TileObject x) => x == reservedChair || IsFree(x)).ToList();
      var beamerChairs = GetBeamerChairs(reservedChair);

      var beamerChairsList = beamerChairs.Select((BeamerChair chair) => chair.m_chair).ToList();
      // Chairs that appear in any beamer pairing are removed, whichever screen they face.
      freeSittingChairs.RemoveAll((TileObject chair) => beamerChairsList.Contains(chair));

      // Returns null when the room has no free sitting object, which disables the book activity in
      // SelectActivity.
      TileObject bestReadingChair = null;
      if (freeSittingChairs.Count > 0) {
        bestReadingChair = freeSittingChairs[UnityEngine.Random.Range(0, freeSittingChairs.Count)];
      } else if (beamerChairs.Count > 0) {
        bestReadingChair = beamerChairs.DequeueAllAndReturnLast().m_chair;
      }

      return bestReadingChair;
    }

    /// <summary>
    /// Clears Owner and User on every equipment slot, skipping empty slots and deleted entities.
    /// </summary>
    private void ClearUsedObjects() {
      foreach (GLib.EntityIDPointer<TileObject> ptr in m_stateData.m_procedureScene.m_equipment) {
        if (ptr != null && ptr.GetEntity() != null) {
          ptr.GetEntity().Owner = null;
          ptr.GetEntity().User = null;
        }
      }
    }

    /// <summary>
    /// A null object counts as not free, so a PC with no chair is filtered out.
    /// </summary>
    private static bool IsFree(TileObject tileObject) {
      return tileObject != null && tileObject.Owner == null && tileObject.User == null;
    }

    public override bool IsIdle() {
      return m_stateData.m_state == STATE_IDLE;
    }

    /// <summary>
    /// Param 0 holds the rest need saved in Activate, so the session leaves that need where it
    /// started.
    /// </summary>
    private void UpdateFinalState() {
      m_stateData.m_procedureScene.MainCharacter.GetComponent<MoodComponent>().GetNeed("NEED_REST").m_currentValue = GetParam(0);
      SwitchState(DLCProcedureTraining.STATE_IDLE);
    }
  }
}
