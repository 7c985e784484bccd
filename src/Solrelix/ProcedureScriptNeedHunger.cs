/*
 * Feeds the main character from the object in equipment slot 0. Activate reserves it and starts
 * the walk, and ScriptUpdate starts a single use on arrival. When the use ends, the hunger need is
 * reduced by a role-dependent amount and the script goes idle. Objects tagged "vending" also bill
 * a paying patient once during the use.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedHunger : ProcedureScript
	{
		public const string STATE_IDLE              = "IDLE";
		public const string STATE_GOING_TO_OBJECT   = "GOING_TO_OBJECT";
		public const string STATE_USING_OBJECT      = "USING_OBJECT";

		private const int PARAM_ALREADY_PAID = 0;


		public ProcedureScriptNeedHunger()
		{
				 
		}

		// Called every frame while this TaskComponent is active
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				UpdateStateGoingToObject();
			}
			else if (m_stateData.m_state == STATE_USING_OBJECT)
			{
				UpdateStateUsingObject();
			}
		}

		// Called when the owner of the task component should activate
		public override void Activate()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;
			entity.GetComponent<UseComponent>().ReserveObject(GetEquipment(0));
			entity.GetComponent<WalkComponent>().SetDestination(GetEquipment(0).GetDefaultUsePosition(), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
			SwitchState(STATE_GOING_TO_OBJECT);
			SpeakCharacter (entity, null, "BUBBLE_FOOD", 4.0f);
		}

		private void UpdateStateGoingToObject ()
		{
			Entity   entity   = m_stateData.m_procedureScene.MainCharacter;
			
			if (! entity.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState (STATE_USING_OBJECT);
				entity.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);
			}
		}

		private void UpdateStateUsingObject ()
		{
			Entity   entity   = m_stateData.m_procedureScene.MainCharacter;

			// Billing waits until more than 5 seconds into the use; from then on the character is
			// turned each frame to face opposite the machine's use orientation.
			if (GetEquipment(0).HasTag("vending") && m_stateData.m_timeInState > 5.0f)
			{
				entity.GetComponent<AnimModelComponent> ().SetDirection (m_stateData.m_procedureScene.m_equipment [0].GetEntity ().GetOppositeUseOrientation ());
				BehaviorPatient patient = entity.GetComponent<BehaviorPatient> ();
				// Do billing
				if (patient != null && GetParam (PARAM_ALREADY_PAID) < 1f && patient.ShouldPatientPay()) 
				{
					// Setting PARAM_ALREADY_PAID first keeps the charge to one per use, although
					// this block runs every frame after 5 seconds; the 5 is added to the patient's
					// spending and paid to its department under FOOD.
					SetParam(PARAM_ALREADY_PAID, 1);
					patient.m_state.m_moneySpent += 5;
					patient.m_state.m_department.GetEntity ().Pay (5, PaymentCategory.FOOD, entity);
					// The green "$5" floating notification appears only when the in-game payment
					// display setting is on.
					if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)  
					{
						NotificationManager.GetInstance().AddFloatingIngameNotification(entity, "$" + 5, new Color (0.5f, 1f, 0.5f));
					}
				}
			}

			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				// Unlike the bladder script, a hidden PERK_SPARTAN is revealed through the perk
				// set without checking for a bookmark.
				if (entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SPARTAN"))
				{
					entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SPARTAN");
				}


				// The reduction depends on role, and the janitor check comes first: janitors get
				// 100, other non-patients 70 and patients 30.
				if (entity.GetComponent<BehaviorJanitor>() != null)
				{
					entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 100.0f));
				}
				else if (entity.GetComponent<BehaviorPatient>() == null)
				{
					entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 70.0f));
				}
				else
				{
					entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 30.0f));
				}
				
				SwitchState (STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
