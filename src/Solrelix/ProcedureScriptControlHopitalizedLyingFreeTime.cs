/*
 * Runs a bed-bound hospitalized patient's free time as a per-frame state machine. On activation it
 * picks playing, resting, or a book brought by a nurse, and marks the patient bored when no nurse
 * can be found. ScriptUpdate adds elapsed time to the current state and calls one update method
 * per state; each waits for a walk, a use, an animation or a time limit before switching. The book
 * errand is a round trip shared through PARAM_BOOK_TAKEN: the nurse fetches a book from an
 * "education" object, the patient reads, then the nurse carries it back. The nurse is held in the
 * scene's Nurse field, which is set to null each time the override on her is cancelled.
 */
using System;
using GLib;

namespace Solrelix
{
    public class ProcedureScriptControlHopitalizedLyingFreeTime : ProcedureScript
    {
		/// <summary>
		/// States are matched by string equality in ScriptUpdate. IDLE has no update branch, so
		/// once a script reaches IDLE it stays there and IsIdle reports it finished.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_WATCHING_TV = "WATCHING_TV";
		public const string STATE_NURSE_GOING_TO_PATIENT = "NURSE_GOING_TO_PATIENT ";
        public const string STATE_NURSE_GOING_TO_BOOKSHELF = "NURSE_GOING_TO_BOOKSHELF";
        public const string STATE_NURSE_STOPPED_USING_PATIENT = "NURSE_STOPPED_USING_PATIENT";
        public const string STATE_NURSE_STOPPED_USING_BOOKCASE = "NURSE_STOPPED_USING_BOOKCASE";
        public const string STATE_READING = "READING";
		public const string STATE_PLAYING = "PLAYING";
		public const string STATE_RESTING = "RESTING";
		public const string STATE_BLOCKED_CONFUSED = "BLOCKED_CONFUSED";

		/// <summary>
		/// Indices into the script's integer parameters. BOOK_TAKEN is 1 while the patient holds a
		/// book and 0 otherwise. ENTERTAINMENT_TIME is the length of the current activity, compared
		/// against m_timeInState, which accumulates deltaTime.
		/// </summary>
		public const int PARAM_BOOK_TAKEN = 0;
		public const int PARAM_ENTERTAINMENT_TIME = 1;

		/// <summary>
		/// Time is added before dispatch, so each state's threshold check already includes this
		/// frame's delta.
		/// </summary>
		public override void ScriptUpdate( float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;
			if ( this.m_stateData.m_state == STATE_PLAYING)
			{
				this.UpdateStatePlaying();
			}
			else if (this.m_stateData.m_state == STATE_RESTING)
			{
				this.UpdateStateResting();
			}
			else if ( this.m_stateData.m_state == STATE_NURSE_GOING_TO_PATIENT)
			{
				this.UpdateStateGoingToPatient();
			}
			else if ( this.m_stateData.m_state == STATE_NURSE_GOING_TO_BOOKSHELF)
			{
				this.UpdateStateGoingToBookshelf();
			}
			else if ( this.m_stateData.m_state == STATE_NURSE_STOPPED_USING_PATIENT)
			{
				this.UpdateStateStoppedUsingPatient();
			}
			else if ( this.m_stateData.m_state == STATE_NURSE_STOPPED_USING_BOOKCASE)
			{
				this.UpdateStateStoppedUsingBookcase();
			}
			else if ( this.m_stateData.m_state == STATE_READING)
			{
				this.UpdateStateReading();
			}
			else if ( this.m_stateData.m_state == STATE_BLOCKED_CONFUSED)
			{
				this.UpdateStateBlocked();
			}
		}

		public override void Activate()
		{
			this.ChooseSomething();
		}

		/// <summary>
		/// Draws a default activity length, then rolls 0 to 99 with UnityEngine.Random.Range. A
		/// roll of 0 starts playing and a roll above 99 starts resting. Any other roll looks for a
		/// nurse to run the book errand, and without one the patient becomes bored.
		/// </summary>
		private void ChooseSomething()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;

			// This draw is only kept for playing or resting; ChooseAction replaces it with a 60 to
			// 120 reading time when it sends the nurse for a book.
			this.SetParam(PARAM_ENTERTAINMENT_TIME, UnityEngine.Random.Range(10, 25));

			int decision = UnityEngine.Random.Range(0, 100);
			if ( decision < 1)
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_GAME", 5.0f);
				// Patients with PERK_GAMER play longer: their time is redrawn from 40 to 60.
				if (mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GAMER"))
				{
					this.SetParam(PARAM_ENTERTAINMENT_TIME, UnityEngine.Random.Range(40, 60));
				}
				this.SwitchState(STATE_PLAYING);
			}
			else if ( decision > 99)
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FREETIME", 5.0f);
				this.SwitchState(STATE_RESTING);
			}
			else if ( this.GetNurse() != null )
			{
				this.ChooseAction();
			}
			else
			{
				this.PatientBored();
			}
		}

		/// <summary>
		/// Reuses the nurse already stored on the scene. Otherwise it searches for a patient-care
		/// nurse assigned to a nurses' station in the patient's department, stores her on the
		/// scene, reserves her for this patient, and sends the override message so this script
		/// drives her. It returns null when none is found, and callers then skip the book service.
		/// </summary>
		private Entity GetNurse()
		{
			if ( this.m_stateData.m_procedureScene.Nurse != null )
			{
				if ( this.m_stateData.m_procedureScene.Nurse.GetEntity() != null )
				{
					this.LogWarning("ProcedureScriptControlHopitalizedLyingFreeTime could break nurse reservation info");
					return this.m_stateData.m_procedureScene.Nurse.GetEntity();
				}
			}

			Entity nurse = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), true, this.m_stateData.m_procedureScene.MainCharacter.GetComponent<BehaviorPatient>().GetDepartment(),
				Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PATIENT_CARE"), null);
			if ( nurse != null )
			{
				this.m_stateData.m_procedureScene.Nurse = nurse;
				nurse.GetComponent<EmployeeComponent>().SetReserved( "NURSE_STATE_PatientCheckUp", this.m_stateData.m_procedureScene.MainCharacter);
				this.SendMessage( nurse, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			}

			return nurse;
		}

		/// <summary>
		/// Reads the scene's Nurse directly, so callers only reach it after GetNurse returned
		/// non-null. It serves both legs of the errand: with BOOK_TAKEN 0 the nurse goes to fetch a
		/// book; with 1 the flag is reset and she walks to the patient to collect it.
		/// </summary>
		private void ChooseAction()
		{
			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;

			TileObject bookshelf = this.GetEntertainmentItem(this.m_stateData.m_procedureScene.MainCharacter, "education");
			if (bookshelf != null )
			{
				if ( this.GetParam(PARAM_BOOK_TAKEN) < 1)
				{
					this.SetParam(PARAM_BOOK_TAKEN, 1);
					// Reading lasts 60 to 120, replacing the draw made in ChooseSomething.
					this.SetParam(PARAM_ENTERTAINMENT_TIME, UnityEngine.Random.Range(60, 120));

					nurse.GetComponent<UseComponent>().ReserveObject(bookshelf);
					this.MoveCharacter(nurse, bookshelf.GetDefaultUsePosition(), bookshelf.GetFloorIndex());
					this.SwitchState( STATE_NURSE_GOING_TO_BOOKSHELF);
				}
				else
				{
					// The flag is cleared before the walk so that, on arrival,
					// UpdateStateStoppedUsingPatient takes the return branch and sends the nurse
					// back to a shelf.
					this.SetParam(PARAM_BOOK_TAKEN, 0);
					this.MoveCharacter( nurse, mainCharacter.GetComponent<BehaviorPatient>().GetInteractionPosition(), mainCharacter.GetComponent<WalkComponent>().GetFloorIndex() );
					this.SwitchState( STATE_NURSE_GOING_TO_PATIENT);
				}
			}
			else
			{
				// hmm seems no books can be accessed
				this.SendMessage(nurse, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				// Dropping the reference after cancelling the override means a later GetNurse
				// searches again instead of reusing the released nurse.
				this.m_stateData.m_procedureScene.Nurse = null;
				this.SwitchState( STATE_BLOCKED_CONFUSED);
			}
		}

		/// <summary>
		/// Searches only inside the room the patient stands in, starting from the patient's current
		/// tile, by tag and with staff access rights. When the patient is in no room it returns
		/// null.
		/// </summary>
		private TileObject GetEntertainmentItem( Entity mainCharacter, string tag)
		{
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			Room mainCharacterRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			if (mainCharacterRoom != null )
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, mainCharacterRoom, tag,
					AccessRights.STAFF, false, null, false);
				return tileObject;
			}
			return null;
		}

		/// <summary>
		/// Removes the boredom-reduced modifier. The bubble and the bored modifier are only added
		/// when the patient is not already bored, so repeated failures do not re-add them. The
		/// script then waits in BLOCKED_CONFUSED.
		/// </summary>
		private void PatientBored()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED"))
			{
				mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
			}
			if (!mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5.0f);
				mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
			}
			this.SwitchState(STATE_BLOCKED_CONFUSED);
		}

		/// <summary>
		/// Reports the value to the patient's behavior as BOREDOM_REDUCED and swaps the bored
		/// modifier for boredom-reduced, the reverse of PatientBored. Playing gives 60, resting 50,
		/// and reading gives 100 when a nurse collects the book or 70 when none does.
		/// </summary>
		private void Entertained( int value)
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			mainCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, value));
			if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
			{
				mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BORED");
			}
			mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
		}


		/// <summary>
		/// Ends once m_timeInState passes the drawn time; with a draw of 15, the first update after
		/// 15 has accumulated ends it. The bubble set in ChooseSomething is then hidden.
		/// </summary>
		private void UpdateStatePlaying()
		{
			if ( this.m_stateData.m_timeInState > this.GetParam(PARAM_ENTERTAINMENT_TIME))
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;

				this.Entertained(60);

				mainCharacter.GetComponent<SpeechComponent>().HideBubble();
				this.SwitchState(STATE_IDLE);
			}
		}

		private void UpdateStateResting()
		{
			if (this.m_stateData.m_timeInState > this.GetParam(PARAM_ENTERTAINMENT_TIME))
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;

				this.Entertained(50);

				mainCharacter.GetComponent<SpeechComponent>().HideBubble();
				this.SwitchState(STATE_IDLE);
			}
		}

		/// <summary>
		/// A fixed 20-unit pause after boredom or a missing bookshelf before the script reports
		/// idle.
		/// </summary>
		private void UpdateStateBlocked()
		{
			if (this.m_stateData.m_timeInState > 20.0f)
			{
				this.SwitchState(STATE_IDLE);
			}
		}

		/// <summary>
		/// When the nurse stops walking she uses the reserved shelf once. This same step serves
		/// both taking a book and putting it back.
		/// </summary>
		private void UpdateStateGoingToBookshelf()
		{
			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!nurse.GetComponent<WalkComponent>().IsBusy())
			{
				nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState(STATE_NURSE_STOPPED_USING_BOOKCASE);
			}
		}

		/// <summary>
		/// Waits for that use to end, then BOOK_TAKEN picks the leg: 1 means the nurse carries the
		/// book to the patient, 0 means it was a return, so she is released and the script ends.
		/// </summary>
		private void UpdateStateStoppedUsingBookcase()
		{
			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!nurse.GetComponent<UseComponent>().IsBusy())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				if ( this.GetParam(PARAM_BOOK_TAKEN) < 1)
				{
					this.SendMessage(nurse, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.m_stateData.m_procedureScene.Nurse = null;
					this.SwitchState( STATE_IDLE);
				}
				else
				{
					this.MoveCharacter(nurse, mainCharacter.GetComponent<BehaviorPatient>().GetInteractionPosition(), mainCharacter.GetComponent<WalkComponent>().GetFloorIndex());
					this.SwitchState( STATE_NURSE_GOING_TO_PATIENT);
				}
			}
		}

		/// <summary>
		/// On arrival the nurse turns toward the patient's interaction orientation and plays
		/// stand_idle. The next state waits for the animation to report idle.
		/// </summary>
		private void UpdateStateGoingToPatient()
		{
			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!nurse.GetComponent<WalkComponent>().IsBusy())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				nurse.GetComponent<AnimModelComponent>().SetDirection(mainCharacter.GetComponent<BehaviorPatient>().GetInteractionOrientation(nurse));
				nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", false);
				this.SwitchState(STATE_NURSE_STOPPED_USING_PATIENT);
			}
		}

		/// <summary>
		/// Hand-over point between nurse and patient. With BOOK_TAKEN 0 the nurse has collected the
		/// book and heads to a shelf, or is released if none is found. With 1 she has delivered it
		/// and is released, and the patient reads for the drawn time.
		/// </summary>
		private void UpdateStateStoppedUsingPatient()
		{
			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if ( nurse.GetComponent<AnimModelComponent>().IsIdle())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				if (this.GetParam(PARAM_BOOK_TAKEN) < 1)
				{
					TileObject bookshelf = this.GetEntertainmentItem(mainCharacter, "education");
					if (bookshelf != null)
					{
						nurse.GetComponent<UseComponent>().ReserveObject(bookshelf);
						this.MoveCharacter(nurse, bookshelf.GetDefaultUsePosition(), bookshelf.GetFloorIndex());
						this.SwitchState( STATE_NURSE_GOING_TO_BOOKSHELF);
					}
					else
					{
						this.SendMessage(nurse, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
						this.m_stateData.m_procedureScene.Nurse = null;
						this.SwitchState( STATE_IDLE);
					}
				}
				else
				{
					this.SendMessage(nurse, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SpeakCharacter(mainCharacter, null, "BUBBLE_READING", 4.0f);
					this.SwitchState( STATE_READING);
					this.m_stateData.m_procedureScene.Nurse = null;
				}
			}
		}

		/// <summary>
		/// After reading, if a nurse can be obtained, ChooseAction sends her to collect the book,
		/// since BOOK_TAKEN is still 1. Otherwise the script goes idle with the flag left at 1.
		/// </summary>
		private void UpdateStateReading()
		{
			if ( this.m_stateData.m_timeInState > this.GetParam(PARAM_ENTERTAINMENT_TIME))
			{
				if (this.GetNurse() != null)
				{
					this.Entertained(100);
					this.ChooseAction();
				}
				else
				{
					this.Entertained(70);
					this.SwitchState( STATE_IDLE);
				}
			}
		}

		/// <summary>
		/// Polled by the owner to learn the script has finished; only IDLE counts.
		/// </summary>
		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}
	}
}
