/*
 * Fills a character panel's skill area for one employee: a level row, a row per qualification and
 * up to two specialization rows, each managed by a SegmentController on a GameObject set in the
 * editor. UpdateSkills is the entry point and runs Init on first use. It reads training status
 * from the database, the map and the hospital balance. Layouts and click delegates are rebuilt
 * only when the character, the skill counts or the training status changed since the last call;
 * icons, tooltip texts, hover scaling and skill data are refreshed on every call. Reset clears the
 * cached values so the next UpdateSkills rebuilds.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

/// <summary>
/// Keeps the values from the previous UpdateSkills call in fields so that later calls can tell
/// whether the rows need rebuilding.
/// </summary>
public class CharacterPanelSkillPanelController : MonoBehaviour 
{
	public GameObject m_prefabSkillLevelPanel;
	/// <summary>
	/// Each of the three segment objects carries a SegmentController; GetItemComponent(i) addresses
	/// row i inside that segment.
	/// </summary>
	public GameObject m_levelSegmentStatic;
	public GameObject m_qualificationsSegmentStatic;
	public GameObject m_specializationsSegmentStatic;
	/// <summary>
	/// Floating panel opened by clicking the first specialization row; its level is chosen from the
	/// character's behavior component at click time.
	/// </summary>
	public GameObject m_selectFirstSpecializationPanel;
	/// <summary>
	/// Floating panel opened by clicking the second specialization row, which only happens for
	/// doctors.
	/// </summary>
	public GameObject m_selectSecondSpecializationPanel;
	/// <summary>
	/// The next three fields are compared with fresh values in UpdateSkills, and any difference
	/// forces a rebuild of the layouts and delegates.
	/// </summary>
	private bool m_hasFirstSpecialization = false;
	private bool m_hasSecondSpecialization = false;
	/// <summary>
	/// Reset sets this to -1, which no real list count can equal, so the call after a Reset always
	/// rebuilds.
	/// </summary>
	private int m_qualificationCount;
	/// <summary>
	/// The four training flags hold the status seen on the previous call; a change in any of them
	/// also forces a rebuild.
	/// </summary>
	private bool m_trainingEnabled = false;
	private bool m_trainingRoomExists = false;
	private bool m_trainingRoomFree = false;
	private bool m_trainingNoFunds = false;
	/// <summary>
	/// Lets UpdateSkills call Init lazily, exactly once.
	/// </summary>
	private bool m_initialized = false;
	/// <summary>
	/// Click delegates read this field when they run rather than when they are created, so they act
	/// on whichever character is shown at click time.
	/// </summary>
	private GLib.EntityIDPointer<GLib.Entity> m_character;

	/// <summary>
	/// Calls Awake directly on each SegmentController so they are prepared before SetLayout runs
	/// here, without waiting for Unity to call it.
	/// </summary>
	public void Init()
	{
		m_levelSegmentStatic.GetComponent<SegmentController>().Awake();
		m_qualificationsSegmentStatic.GetComponent<SegmentController>().Awake();
		m_specializationsSegmentStatic.GetComponent<SegmentController>().Awake();

		// pre instantiate segment (prefabs cannot be used?)
		m_levelSegmentStatic.GetComponent<SegmentController>().SetLayout(1,1);
		// These starting layouts are replaced in UpdateSkills: the qualifications layout by the
		// real count, the specializations layout by the number of specializations that are set.
		m_qualificationsSegmentStatic.GetComponent<SegmentController>().SetLayout(2,2);
		m_specializationsSegmentStatic.GetComponent<SegmentController>().SetLayout(0,2);

		m_initialized = true;
	}

	/// <summary>
	/// Clears the per-character cache; the room-exists, room-free and no-funds flags are kept and
	/// are compared with fresh values on the next call.
	/// </summary>
	public void Reset()
	{
		m_hasFirstSpecialization = false;
		m_hasSecondSpecialization = false;
		m_qualificationCount = -1;
		m_trainingEnabled = false;
		m_character = (GLib.Entity)null;
	}

	/// <summary>
	/// Call order matters: training status is computed and cached first, then the level row, then a
	/// rebuild when needed, then the per-row refresh, and the skill counts are cached last.
	/// </summary>
	public void UpdateSkills( EmployeeComponent employeeComponent )
	{
		if( !m_initialized )
		{
			Init();
		}

		// Compared before the field is overwritten; a different entity means every delegate must
		// be rebound to the new character.
		bool newCharacter = employeeComponent.m_entity != m_character;
		m_character = employeeComponent.m_entity;

		bool trainingEnabled = IsTrainingEnabled();
		// Room lookups run only when training is enabled, and the free check only when a room
		// exists, so each flag implies the one before it.
		bool trainingRoomExists = IsTrainingEnabled() && IsTrainingRoomAvailable();
		bool trainingRoomFree = trainingRoomExists && IsTrainingRoomFree( m_character.GetEntity() );
		// Only a negative balance counts as no funds; a balance of exactly 0 still allows
		// training.
		bool trainingNoFunds = (Hospital.Instance.m_state.m_budget.m_currentBalance < 0);
		// Example: the balance drops from 10 to -5, trainingNoFunds flips to true, and the rebuild
		// removes every training delegate even when no skill changed.
		bool trainingStatusChange = m_trainingEnabled != trainingEnabled || m_trainingRoomExists != trainingRoomExists || m_trainingRoomFree != trainingRoomFree || m_trainingNoFunds != trainingNoFunds;
		m_trainingEnabled = trainingEnabled;
		m_trainingRoomExists = trainingRoomExists;
		m_trainingRoomFree = trainingRoomFree;
		m_trainingNoFunds = trainingNoFunds;

		// The level row is refreshed on every call, independent of the rebuild check.
		FillCharacterLevelSegment( employeeComponent );

		SkillSet skillSet = employeeComponent.m_state.m_skillSet;
		bool hasFirstSpecialization = employeeComponent.m_state.m_skillSet.m_specialization1 != null;
		bool hasSecondSpecialization = employeeComponent.m_state.m_skillSet.m_specialization2 != null;
		int qualificationCount = employeeComponent.m_state.m_skillSet.m_qualifications.Count;

		// exhaustive check
		if(
			hasFirstSpecialization != m_hasFirstSpecialization ||
			hasSecondSpecialization != m_hasSecondSpecialization ||
			m_qualificationCount != qualificationCount ||
			newCharacter ||
			trainingStatusChange
		)
		{
			// set layout
			int specializationsCount = (hasFirstSpecialization?1:0) + (hasSecondSpecialization?1:0);

			// Setting the row count to the qualification count keeps row i matched to
			// m_qualifications[i] in the loops below.
			m_qualificationsSegmentStatic.GetComponent<SegmentController>().SetLayout( skillSet.m_qualifications.Count, skillSet.m_qualifications.Count );
			// specializationsCount is 0, 1 or 2; the second argument stays 2, as in Init.
			m_specializationsSegmentStatic.GetComponent<SegmentController>().SetLayout( specializationsCount, 2 );

			// The first specialization always uses row 0 of the specializations segment.
			if( skillSet.m_specialization1 != null )
			{
				// set training button state
				m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(0).m_trainingButton.SetActive(trainingEnabled);
				SkillLevelSegmentController specSegmentComponent1 = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(0);

				// The training delegate is bound only when the room is free and the balance is not
				// negative; otherwise it is removed, so the button and the tooltip text set later
				// agree.
				if (trainingRoomFree && !trainingNoFunds)
				{
					specSegmentComponent1.m_trainingButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
					{
						// Reads the specialization from the captured employeeComponent when
						// clicked, so it toggles whatever specialization1 holds at that time.
						m_character.GetEntity().GetComponent<EmployeeComponent>().ToggleTraining(employeeComponent.m_state.m_skillSet.m_specialization1);
					});
				}
				else
				{
					specSegmentComponent1.m_trainingButton.GetComponent<IconButtonController>().RemoveOnClickDelegate();
				}

				// Picks the panel's specialization level by checking doctor, nurse, lab specialist
				// and janitor in that order; if none match, the previous value is kept.
				m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(delegate()
				{
					if (m_character.GetEntity().GetComponent<BehaviorDoctor>() != null)
						m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.DOCTOR_FIRST;
					else if (m_character.GetEntity().GetComponent<BehaviorNurse>() != null)
						m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.NURSE;
					else if (m_character.GetEntity().GetComponent<BehaviorLabSpecialist>() != null)
						m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.LAB_SPECIALIST;
					else if (m_character.GetEntity().GetComponent<BehaviorJanitor>() != null)
						m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.JANITOR;

					// The character is assigned before CreateButtons so the buttons are built for
					// that character.
					m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_character = m_character;
					m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().CreateButtons();
					m_selectFirstSpecializationPanel.SetActive(true);

					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
				});
			}
			
			// The second specialization always uses row 1.
			if( skillSet.m_specialization2 != null )
			{
				// set training button state
				m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(1).m_trainingButton.SetActive(trainingEnabled);
				SkillLevelSegmentController specSegmentComponent2 = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(1);

				if (trainingRoomFree && !trainingNoFunds)
				{
					specSegmentComponent2.m_trainingButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
					{
						m_character.GetEntity().GetComponent<EmployeeComponent>().ToggleTraining(employeeComponent.m_state.m_skillSet.m_specialization2);
						
					});
				}
				else
				{
					specSegmentComponent2.m_trainingButton.GetComponent<IconButtonController>().RemoveOnClickDelegate();
				}

				// Clicking this row opens the second-specialization panel and plays the sound only
				// for doctors; for other roles it does nothing.
				m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(1).onClick.AddListener(delegate()
				{
					// show
					if (m_character.GetEntity().GetComponent<BehaviorDoctor>() != null ) 
					{
						m_selectSecondSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_character = m_character;
						m_selectSecondSpecializationPanel.SetActive(true);

						UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
					}
				});
			}

			// When training is enabled, each qualification row gets a delegate or has it removed,
			// using the same free-and-funded test as the specialization rows.
			if (trainingEnabled)
			{
				// training buttons
				for( int i = 0; i < skillSet.m_qualifications.Count; i++ )
				{				
					// skill is declared inside the loop body, so each delegate captures its own
					// qualification and not the last one in the list.
					Skill skill = employeeComponent.m_state.m_skillSet.m_qualifications[i];
					SkillLevelSegmentController skillSegmentComponent = m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i );

					if (trainingRoomFree && !trainingNoFunds)
					{
						skillSegmentComponent.m_trainingButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
						                                                                                               {
							m_character.GetEntity().GetComponent<EmployeeComponent>().ToggleTraining(skill);
						});
					}
					else
					{
						skillSegmentComponent.m_trainingButton.GetComponent<IconButtonController>().RemoveOnClickDelegate();
					}
				}
			}
			else
			{
				// properly initialize
				for( int i = 0; i < skillSet.m_qualifications.Count; i++ )
				{
					// With training disabled every qualification's training button is hidden; the
					// refresh loop below keeps them hidden, because it also requires
					// trainingEnabled.
					SkillLevelSegmentController skillSegmentComponent = m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i );
					skillSegmentComponent.m_trainingButton.SetActive(false);
				}
			}
		}

		// check if trained
		for( int i = 0; i < skillSet.m_qualifications.Count; i++ )
		{				
			// NOT_TRAINED is the default and is what the button shows when the character has no
			// EmployeeComponent.
			int icon = (int)GuiInterface.eIcon.NOT_TRAINED;

			if (m_character.GetEntity().GetComponent<EmployeeComponent>() != null)
			{
				IconButtonController buttonController = m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i).m_trainingButton.GetComponent<IconButtonController>();
				// Tooltip choice: room free and funded gives the send-to-training text; room free
				// but balance negative gives NO_FUNDS; a room that exists but is busy gives
				// NO_SPACE; no room gives NOT_EXIST.
				if (trainingRoomFree)
				{
					if (trainingNoFunds)
					{
						buttonController.SetTextLocID( "NO_FUNDS", false );
					}
					else
					{
						buttonController.SetTextLocID( "DLC_TOOLTIP_SEND_TO_TRAINING", false );
						// Three parameters fill the send-to-training text, in order: training
						// hours, the localized skill name and the cost value from the database.
						buttonController.SetToolTipTextParameters( new string[] {
							m_character.GetEntity().GetComponent<EmployeeComponent>().GetTrainingHours().ToString(),
							StringTable.GetInstance().GetLocalizedText( employeeComponent.m_state.m_skillSet.m_qualifications[i].m_gameDBSkill.Entry.DatabaseID.ToString() ),
							Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAINING_COST").Value.ToString()});
					}
				}
				else if (trainingRoomExists)
				{
					buttonController.SetTextLocID("DLC_TOOLTIP_SEND_TO_TRAINING_NO_SPACE", false );
				}
				else
				{
					buttonController.SetTextLocID("DLC_TOOLTIP_SEND_TO_TRAINING_NOT_EXIST", false );
				}

				// The button shows only while training is enabled and the skill is below level 5;
				// for example level 4 shows it and level 5 hides it.
				m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i).m_trainingButton.SetActive(trainingEnabled && employeeComponent.m_state.m_skillSet.m_qualifications[i].m_level < 5);

				// A scheduled training overrides the text chosen above and sets the TRAINED icon,
				// even when the room is busy or funds are negative.
				if (employeeComponent.IsTrainedInSkill( employeeComponent.m_state.m_skillSet.m_qualifications[i] ) )
				{
					icon = (int)GuiInterface.eIcon.TRAINED;
					buttonController.SetTextLocID("DLC_TOOLTIP_TRAINING_SCHEDULED", false );
				}
				else if (trainingRoomFree && !trainingNoFunds)
				{
					// PLAYING marks a skill that can be sent to training right now; otherwise the
					// default icon stays.
					icon = (int)GuiInterface.eIcon.PLAYING;
				}
			}
			// The icon is applied even when no EmployeeComponent was found, in which case it is
			// NOT_TRAINED.
			m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i).m_trainingButton.GetComponent<IconButtonController>().SetIcon(icon);

			// data update
			m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i).UpdateData( skillSet.m_qualifications[i] );

			// scale tooltip button if hovered
			HoverTooltipDelay trainingButtonHover = m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(i).m_trainingButton.GetComponent<HoverTooltipDelay>();
			// The level hover is read from the row's root item, while the training hover comes
			// from the button inside that row.
			HoverTooltipDelay levelButtonHover = m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(i);
			
			// When the training button is hovered, it alone is enlarged; the check below keeps the
			// level row at normal size at the same time, so the two never grow together.
			if( trainingButtonHover.IsMouseOver() ) //if scaling the other on its own cause them to overlap in the training -> skill animation then stay off at least until they have animated once.
			{
				trainingButtonHover.gameObject.transform.localScale = new Vector3( 1.1f, 1.1f, 1.0f );
			}
			if ( levelButtonHover.IsMouseOver() && !trainingButtonHover.IsMouseOver() ) {
				levelButtonHover.gameObject.transform.localScale = new Vector3( 1.1f, 1.1f, 1.0f );
			} else {
				levelButtonHover.gameObject.transform.localScale = Vector3.one;
			}
			
			// update tooltip
			if( levelButtonHover.ShouldShowToolTip() && !trainingButtonHover.IsMouseOver())
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData( 
				                                                                       StringTable.GetInstance().GetLocalizedText( employeeComponent.m_state.m_skillSet.m_qualifications[i].m_gameDBSkill.Entry ),
				                                                                       StringTable.GetInstance().GetLocalizedText( employeeComponent.m_state.m_skillSet.m_qualifications[i].m_gameDBSkill.Entry.AbbreviationLocID ),
				                                                                       employeeComponent.m_state.m_skillSet.m_qualifications[i].m_gameDBSkill.Entry.IconIndex);
			}

		}

		// Specialization rows are refreshed every call through the same helper, with row index 0
		// for the first and 1 for the second.
		if (skillSet.m_specialization1 != null)
		{
			UpdateSpecializationTooltip( skillSet.m_specialization1, 0, trainingEnabled, trainingRoomExists, trainingRoomFree, trainingNoFunds );
		}

		if (skillSet.m_specialization2 != null)
		{
			UpdateSpecializationTooltip( skillSet.m_specialization2, 1, trainingEnabled, trainingRoomExists, trainingRoomFree, trainingNoFunds );
		}

		// cache values
		m_hasFirstSpecialization = hasFirstSpecialization;
		m_hasSecondSpecialization = hasSecondSpecialization;
		m_qualificationCount = qualificationCount;
	}

	/// <summary>
	/// Does for one specialization row what the qualification loop does for each row: it updates
	/// the data, then sets tooltip text, visibility, icon, hover scale and the perk tooltip. index
	/// must match the row used when the layout was built.
	/// </summary>
	private void UpdateSpecializationTooltip( Skill skill, int index, bool trainingEnabled, bool trainingRoomExists, bool trainingRoomFree, bool trainingNoFunds )
	{
		// data update
		m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(index).UpdateData( skill );

		int icon = (int)GuiInterface.eIcon.NOT_TRAINED;
		// Without an EmployeeComponent on the character, only the default icon and the hover
		// handling below run.
		if (m_character.GetEntity().GetComponent<EmployeeComponent>() != null)
		{
			IconButtonController buttonController = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(index).m_trainingButton.GetComponent<IconButtonController>();
			// Same order of tests as for qualifications: free and funded, free with negative
			// balance, exists but busy, and no room.
			if (trainingRoomFree)
			{
				if (trainingNoFunds)
				{
					buttonController.SetTextLocID( "NO_FUNDS", false );
				}
				else
				{
					buttonController.SetTextLocID( "DLC_TOOLTIP_SEND_TO_TRAINING", false );
					buttonController.SetToolTipTextParameters( new string[] {
						m_character.GetEntity().GetComponent<EmployeeComponent>().GetTrainingHours().ToString(),
						StringTable.GetInstance().GetLocalizedText( skill.m_gameDBSkill.Entry.DatabaseID.ToString() ),
						Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAINING_COST").Value.ToString()});
				}
			}
			else if (trainingRoomExists)
			{
				buttonController.SetTextLocID("DLC_TOOLTIP_SEND_TO_TRAINING_NO_SPACE", false );
			}
			else
			{
				buttonController.SetTextLocID("DLC_TOOLTIP_SEND_TO_TRAINING_NOT_EXIST", false );
			}

			// Hidden from level 5 up, the same limit as for qualifications.
			m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(index).m_trainingButton.SetActive(trainingEnabled && skill.m_level < 5);
			
			// Asks the current character's EmployeeComponent whether this skill is scheduled,
			// which replaces the text and sets the TRAINED icon.
			if (m_character.GetEntity().GetComponent<EmployeeComponent>().IsTrainedInSkill( skill ) )
			{
				icon = (int)GuiInterface.eIcon.TRAINED;
				buttonController.SetTextLocID("DLC_TOOLTIP_TRAINING_SCHEDULED", false );
			}
			else if (trainingRoomFree && !trainingNoFunds)
			{
				icon = (int)GuiInterface.eIcon.PLAYING;
			}
		}
		// Applied in every case, including the default NOT_TRAINED.
		m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(index).m_trainingButton.GetComponent<IconButtonController>().SetIcon(icon);

		// scale tooltip button if hovered
		HoverTooltipDelay trainingButtonHover = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(index).m_trainingButton.GetComponent<HoverTooltipDelay>();
		HoverTooltipDelay levelButtonHover = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index);
		
		// Same hover rule as for qualification rows: the training button has priority, and the
		// level part shrinks back to normal size when it is not the one hovered.
		if( trainingButtonHover.IsMouseOver() ) //if scaling the other on its own cause them to overlap in the training -> skill animation then stay off at least until they have animated once.
		{
			trainingButtonHover.gameObject.transform.localScale = new Vector3( 1.1f, 1.1f, 1.0f );
		}
		if ( levelButtonHover.IsMouseOver() && !trainingButtonHover.IsMouseOver() ) {
			levelButtonHover.gameObject.transform.localScale = new Vector3( 1.1f, 1.1f, 1.0f );
		} else {
			levelButtonHover.gameObject.transform.localScale = Vector3.one;
		}
		
		// update tooltip
		if( levelButtonHover.ShouldShowToolTip() && !trainingButtonHover.IsMouseOver())
		{
			// A skill with a custom icon asset passes that asset's XmlID to the tooltip; otherwise
			// it falls back to the skill's IconIndex.
			if (skill.m_gameDBSkill.Entry.CustomIconAssetRef != null)
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData( 
				                                                                       StringTable.GetInstance().GetLocalizedText( skill.m_gameDBSkill.Entry ),
				                                                                       StringTable.GetInstance().GetLocalizedText( skill.m_gameDBSkill.Entry.AbbreviationLocID ),
				                                                                       skill.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID);
			}
			else
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData( 
				                                                                       StringTable.GetInstance().GetLocalizedText( skill.m_gameDBSkill.Entry ),
				                                                                       StringTable.GetInstance().GetLocalizedText( skill.m_gameDBSkill.Entry.AbbreviationLocID ),
				                                                                       skill.m_gameDBSkill.Entry.IconIndex);
			}
		}
	}
	
	/// <summary>
	/// Fills the single level row by role: doctors use a gauge of 5 level icons, nurses, lab
	/// specialists and janitors use 3. If the entity has none of these four behaviors, only the
	/// layout is set.
	/// </summary>
	private void FillCharacterLevelSegment( EmployeeComponent employeeComponent )
	{
		// Called every time, so the level segment always has exactly one row before
		// GetItemComponent(0) is used.
		m_levelSegmentStatic.GetComponent<SegmentController>().SetLayout(1,1);
		
		if( employeeComponent.m_entity.GetComponent<BehaviorDoctor>() != null )
		{
			// The item type is switched only when it differs, so the row is swapped only when the
			// role shown has changed.
			if(m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_DOCTOR )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_DOCTOR);
			}
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues( employeeComponent.m_state.m_level, 5 );
			// The role's localization table is indexed by the level, so for doctors it must have
			// an entry at index 5.
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] );
			
			// At the top level the progress gauge is drawn full at 100 of 100; below it shows
			// points against the amount the next level needs, for example 30 of 120.
			if( employeeComponent.m_state.m_level == 5 )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues(100,100, StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] ) );
			}
			else
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues( employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] ) );
			}
			
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip() )
			{
				// The level description tooltip is shown once the hover delay on the level row has
				// passed.
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("STAFF_LEVEL_DESCRIPTION");
			}
		}
		else if( employeeComponent.m_entity.GetComponent<BehaviorNurse>() != null )
		{
			if(m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_NURSE )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_NURSE);
			}
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues( employeeComponent.m_state.m_level, 3 );
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] );
			
			// Nurses top out at level 3, so that level draws the full gauge.
			if( employeeComponent.m_state.m_level == 3 )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues(100,100, StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] ) );
			}
			else
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues( employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] ) );
			}
			
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip() )
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("STAFF_LEVEL_DESCRIPTION");
			}
		}
		else if( employeeComponent.m_entity.GetComponent<BehaviorLabSpecialist>() != null )
		{
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST);
			}
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues( employeeComponent.m_state.m_level, 3 );
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] );
			
			// Lab specialists also top out at level 3.
			if( employeeComponent.m_state.m_level == 3 )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues(100,100, StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] ) );
			}
			else
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues( employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] ) );
			}
			
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip() )
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("STAFF_LEVEL_DESCRIPTION");
			}
		}
		else if( employeeComponent.m_entity.GetComponent<BehaviorJanitor>() != null )
		{
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_JANITOR )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_JANITOR);
			}
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues( employeeComponent.m_state.m_level, 3 );
			m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] );
			
			// Janitors also top out at level 3.
			if( employeeComponent.m_state.m_level == 3 )
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues(100,100, StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] ) );
			}
			else
			{
				m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>(0).SetValues( employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] ) );
			}
			
			if( m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip() )
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("STAFF_LEVEL_DESCRIPTION");
			}
		}
	}

	/// <summary>
	/// Training counts as enabled when this database entry exists; its value is not read.
	/// </summary>
	private bool IsTrainingEnabled()
	{
		return Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
	}

	private bool IsTrainingRoomAvailable()
	{
		// Looks for a valid room tagged classroom in the department found for the administrative
		// entry; a null result means no room exists.
		Room roomScript = MapScriptInterface.Instance.FindValidRoomWithTags( new string[] {"classroom"}, MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE")));
		return roomScript != null;
	}

	private bool IsTrainingRoomFree(GLib.Entity employee)
	{
		GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("DLC_ADMIN_STAFF_TRAINING");
		Department dept = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
		// True only when the training procedure reports AVAILABLE for this employee in that
		// department, with staff access rights and only free equipment allowed. Any other state
		// counts as the room not being free.
		return ProcedureSceneAvailability.AVAILABLE == employee.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, employee, dept, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
	}
}
