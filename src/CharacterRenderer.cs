/*
 * Draws each character on a floor as an animated isometric model, together with its speech bubble,
 * a separate legs mesh while lying, and portrait bubbles over reserved objects and lab equipment.
 * RenderCharacters is the per-floor entry point. It first purges cached objects whose characters
 * or lab procedures have gone, then rebuilds geometry only for characters that are dirty or
 * forced, placing each by its sitting, lying, using or walking state. Renderer objects are created
 * lazily and kept in dictionaries keyed by entity or lab procedure, so they persist across frames
 * until Destroy or the purge releases them. Doctor-mode filter toggles are copied once per pass
 * before any character is tinted, so every character reads the same snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;

public partial class CharacterRenderer
{
	/// <summary>
	/// Public character scale; every CreateGeometry call below passes the same value, 2, as a
	/// literal.
	/// </summary>
	public const float CHARACTER_SCALE = 2f;

	/// <summary>
	/// Body renderer object per character, built by GetObjectForCharacter with a click collider and
	/// registered with GameObjectManager. Its key set is what ClearAbandonedCharacters compares
	/// against the floor's character list.
	/// </summary>
	private readonly Dictionary<Entity, RendererObject> m_characterRendererObjects;

	/// <summary>
	/// Second renderer object per character that carries only the legs while lying. Keeping it
	/// apart lets legs and body take different depth offsets. It is destroyed together with the
	/// body object.
	/// </summary>
	private readonly Dictionary<Entity, RendererObject> m_characterBackRendererObjects;

	/// <summary>
	/// Speech bubble quad per character, parented to the body object so its position is local to
	/// the character.
	/// </summary>
	private readonly Dictionary<Entity, RendererObject> m_characterSpeechBubbles;

	/// <summary>
	/// Icon quad drawn inside the speech bubble, also parented to the body object.
	/// </summary>
	private readonly Dictionary<Entity, RendererObject> m_characterSpeechBubbleIcons;

	/// <summary>
	/// Debug line renderers from a staff member to their current patient. They are only deactivated
	/// when unused, and are removed only by Destroy.
	/// </summary>
	private readonly Dictionary<Entity, GameObject> m_DEBUG_connectionHighlights = new Dictionary<Entity, GameObject>();

	/// <summary>
	/// Portrait bubbles keyed by lab procedure, placed over the procedure's used equipment.
	/// </summary>
	private readonly Dictionary<LabProcedure, PortraitBubble> m_labProcedureBubbles;

	/// <summary>
	/// Portrait bubbles keyed by character, shown over the object the character has reserved or is
	/// about to sit on.
	/// </summary>
	private readonly Dictionary<Entity, PortraitBubble> m_reservationBubbles;

	/// <summary>
	/// Snapshot of the filter toggles, written by CacheCharacterFilters and read by
	/// UpdateHighlighting within the same RenderCharacters pass.
	/// </summary>
	private readonly CachedCharacterFilters m_cachedCharacterFilters = new CachedCharacterFilters();

	/// <summary>
	/// Count of characters whose geometry was rebuilt in the last pass. It is reset at the start of
	/// RenderCharacters and counts only dirty or forced characters that passed the view test.
	/// </summary>
	public int m_renderedCharacters;

	/// <summary>
	/// Parent object for the character objects, reservation bubbles and lab procedure bubbles.
	/// </summary>
	private readonly GameObject m_sceneCharactersFolder;

	/// <summary>
	/// Scratch list reused on every purge. Keys are gathered first and removed afterwards, because
	/// removing from a Dictionary while enumerating its Keys throws InvalidOperationException.
	/// </summary>
	private readonly List<Entity> m_abandonedCharacters = new List<Entity>();

	/// <summary>
	/// Scratch list for lab procedures that no longer exist, used the same way as the character
	/// list.
	/// </summary>
	private readonly List<LabProcedure> m_abandonedLabProcedures = new List<LabProcedure>();

	/// <summary>
	/// Cyan tint for characters under a procedure, used when the debug setting for that is on.
	/// </summary>
	private static readonly Vector3 sm_procedureHighlightColor = new Vector3(0f, 1f, 1f);

	/// <summary>
	/// Reddish tint for a forced (hired) character standing on a tile where it cannot be placed.
	/// </summary>
	private static readonly Vector3 sm_validationHighlightColor = new Vector3(1f, 0.5f, 0.5f);

	/// <summary>
	/// Eight flags mirroring the character filter states. They are filled from the filter database
	/// entries named in CacheCharacterFilters.
	/// </summary>
	private class CachedCharacterFilters
	{
		public bool m_hazard;

		public bool m_profit;

		public bool m_satisfaction;

		public bool m_critical;

		/// <summary>
		/// m_trt and m_exm mirror the waiting-for-treatment and waiting-for-examination filters.
		/// </summary>
		public bool m_trt;

		public bool m_exm;

		public bool m_noDiagnosis;

		public bool m_controlled;
	}

	/// <summary>
	/// Only creates empty caches. Nothing is drawn until RenderCharacters runs.
	/// </summary>
	public CharacterRenderer(GameObject sceneCharactersFolder)
	{
		m_characterRendererObjects = new Dictionary<Entity, RendererObject>();
		m_characterBackRendererObjects = new Dictionary<Entity, RendererObject>();
		m_characterSpeechBubbles = new Dictionary<Entity, RendererObject>();
		m_characterSpeechBubbleIcons = new Dictionary<Entity, RendererObject>();
		m_labProcedureBubbles = new Dictionary<LabProcedure, PortraitBubble>();
		m_reservationBubbles = new Dictionary<Entity, PortraitBubble>();
		m_sceneCharactersFolder = sceneCharactersFolder;
	}

	/// <summary>
	/// Releases every body, legs, lab procedure bubble, reservation bubble and debug highlight
	/// object, then clears those dictionaries so a later render starts from nothing.
	/// </summary>
	public void Destroy()
	{
		// Null entries are skipped, so a partly filled cache can still be torn down.
		foreach (RendererObject rendererObject in m_characterRendererObjects.Values)
		{
			if (rendererObject != null)
			{
				rendererObject.Destroy();
			}
		}
		m_characterRendererObjects.Clear();
		foreach (RendererObject legsRendererObject in m_characterBackRendererObjects.Values)
		{
			if (legsRendererObject != null)
			{
				legsRendererObject.Destroy();
			}
		}
		m_characterBackRendererObjects.Clear();
		// The bubble and portrait halves are checked separately. The bubble is created before the
		// portrait, and the portrait exists only once a portrait texture has been found.
		foreach (PortraitBubble labProcedureBubble in m_labProcedureBubbles.Values)
		{
			if (labProcedureBubble.m_bubble != null)
			{
				labProcedureBubble.m_bubble.Destroy();
			}
			if (labProcedureBubble.m_portrait != null)
			{
				labProcedureBubble.m_portrait.Destroy();
			}
		}
		m_labProcedureBubbles.Clear();
		foreach (PortraitBubble reservationBubble in m_reservationBubbles.Values)
		{
			if (reservationBubble.m_bubble != null)
			{
				reservationBubble.m_bubble.Destroy();
			}
			if (reservationBubble.m_portrait != null)
			{
				reservationBubble.m_portrait.Destroy();
			}
		}
		m_reservationBubbles.Clear();
		foreach (GameObject connectionHighlight in m_DEBUG_connectionHighlights.Values)
		{
			// DestroyImmediate removes the plain debug GameObjects at once instead of at the end
			// of the frame.
			UnityEngine.Object.DestroyImmediate(connectionHighlight);
		}
		m_DEBUG_connectionHighlights.Clear();
	}

	/// <summary>
	/// Runs once per floor per frame. It purges stale objects, resets the counter, optionally
	/// caches filters, renders each character, then handles the hired character and the lab
	/// procedure bubbles.
	/// </summary>
	public void RenderCharacters(FloorRenderData floorRenderData, Floor floor, LightMap2DUnity lightMap)
	{
		// The purge runs first so the loops below never touch objects belonging to characters or
		// procedures that have left.
		ClearAbandonedCharacters(floor);
		m_renderedCharacters = 0;
		// Highlighting depends only on whether this tweakable entry exists in the database; its
		// value is never read.
		bool enableHighlighting = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
		if (enableHighlighting)
		{
			// Filters are read once here rather than per character, so every character in this
			// pass uses the same toggles.
			CacheCharacterFilters();
		}
		foreach (Entity character in floor.GetCharacters())
		{
			// Each character is wrapped separately, so one failing character is logged and the
			// rest still render. The reservation bubble step below still runs for the failed
			// character.
			try
			{
				RenderCharacter(character, floorRenderData, floor, lightMap, enableHighlighting);
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
			}
			// Reservation bubbles appear only on the normally rendered floor and only with the
			// view setting on. Otherwise they are deactivated, not destroyed.
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && SettingsManager.Instance.m_viewSettings.m_showObjectReservation.m_value)
			{
				UpdateReservationBubble(character);
			}
			else
			{
				HideReservationBubble(character);
			}
		}
		// The character being hired follows the mouse tile, and only while the current floor is
		// the one being rendered.
		if (HiringManager.Instance.HiredCharacter != null && floor == Hospital.Instance.GetCurrentFloor())
		{
			HiringManager.Instance.HiredCharacter.GetComponent<WalkComponent>().ForceWorldPosition(MapEditorUIController.Instance.m_mouseTilePosition.m_x, MapEditorUIController.Instance.m_mouseTilePosition.m_y);
			HiringManager.Instance.HiredCharacter.GetComponent<AnimModelComponent>().SetDirection(Direction.SW);
			HiringManager.Instance.HiredCharacter.GetComponent<AnimModelComponent>().Update(Time.deltaTime);
			// Forced render with highlighting off. yOffset lifts the model by the floor's height,
			// e.g. floor index 2 gives 2 × FLOOR_HEIGHT.
			RenderCharacter(HiringManager.Instance.HiredCharacter, floorRenderData, floor, lightMap, enableHighlighting: false, force: true, floor.m_floorIndex * IsometricUtils.FLOOR_HEIGHT);
		}
		// In NORMAL mode, procedures that should show a bubble on this floor get one created or
		// refreshed; any other procedure that has a bubble loses it. The return skips the loop for
		// the other modes.
		if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL)
		{
			foreach (LabProcedure labProcedure in LabProcedureManager.Instance.m_labProcedures)
			{
				if (labProcedure.ShouldShowBubble(floorRenderData.m_floorIndex))
				{
					CreateLabProcedurePortraitBubble(labProcedure);
				}
				else if (m_labProcedureBubbles.ContainsKey(labProcedure))
				{
					if (m_labProcedureBubbles[labProcedure].m_bubble != null)
					{
						m_labProcedureBubbles[labProcedure].m_bubble.Destroy();
					}
					if (m_labProcedureBubbles[labProcedure].m_portrait != null)
					{
						m_labProcedureBubbles[labProcedure].m_portrait.Destroy();
					}
					m_labProcedureBubbles.Remove(labProcedure);
				}
			}
			return;
		}
		// In the other floor modes, bubbles are destroyed only for procedures whose
		// ShouldShowBubble is true for this floor index. Bubbles for which it is false are left as
		// they are.
		foreach (LabProcedure labProcedure in LabProcedureManager.Instance.m_labProcedures)
		{
			if (labProcedure.ShouldShowBubble(floorRenderData.m_floorIndex) && m_labProcedureBubbles.ContainsKey(labProcedure))
			{
				if (m_labProcedureBubbles[labProcedure].m_bubble != null)
				{
					m_labProcedureBubbles[labProcedure].m_bubble.Destroy();
				}
				if (m_labProcedureBubbles[labProcedure].m_portrait != null)
				{
					m_labProcedureBubbles[labProcedure].m_portrait.Destroy();
				}
				m_labProcedureBubbles.Remove(labProcedure);
			}
		}
	}

	/// <summary>
	/// Copies the eight toggles from CharacterFilterManager, indexed by their filter database
	/// entries, into the shared snapshot.
	/// </summary>
	private void CacheCharacterFilters()
	{
		m_cachedCharacterFilters.m_hazard = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_HAZARD")];
		m_cachedCharacterFilters.m_profit = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_PROFIT")];
		m_cachedCharacterFilters.m_satisfaction = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_SATISFACTION")];
		m_cachedCharacterFilters.m_critical = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL")];
		m_cachedCharacterFilters.m_trt = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_TRT")];
		m_cachedCharacterFilters.m_exm = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_EXM")];
		m_cachedCharacterFilters.m_noDiagnosis = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_NO_DIAGNOSIS")];
		m_cachedCharacterFilters.m_controlled = CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CONTROLLED")];
	}

	/// <summary>
	/// Doctor-mode character filters (cached by CacheCharacterFilters): a patient matching an
	/// active filter is tinted with that filter's colour; the spectrum filters tint from red (bad)
	/// to green (good) by hazard or satisfaction. While any filter is on, every other character is
	/// drawn with desaturated clothes.
	/// </summary>
	private void UpdateHighlighting(Entity character, out Vector3 color, out bool desaturated)
	{
		// White and not desaturated is the result when no filter is on.
		color = new Vector3(1f, 1f, 1f);
		desaturated = false;
		CachedCharacterFilters filters = m_cachedCharacterFilters;
		// With every filter off, characters keep their normal colours.
		if (!filters.m_hazard && !filters.m_profit && !filters.m_satisfaction && !filters.m_critical && !filters.m_trt && !filters.m_exm && !filters.m_noDiagnosis && !filters.m_controlled)
		{
			return;
		}
		// Only characters that have both a patient and a procedure component can match a filter.
		// Anyone else falls through to the desaturated result below.
		BehaviorPatient patient = character.GetComponent<BehaviorPatient>();
		ProcedureComponent procedureComponent = character.GetComponent<ProcedureComponent>();
		string filterID = null;
		float spectrum = -1f;
		if (patient != null && procedureComponent != null)
		{
			ProcedureQueue queue = procedureComponent.m_state.m_procedureQueue;
			// The chain is ordered by priority and the first matching filter wins. For example, a
			// critical patient with planned treatments takes the critical colour even when the
			// treatment filter is also on. The hazard branch has no condition beyond its toggle,
			// so satisfaction applies only while hazard is off.
			if (filters.m_critical && ControlledPatientPortraitSegmentController.ShowAsCritical(character))
				filterID = "CHAR_FILTER_CRITICAL";
			else if (filters.m_trt && queue.m_plannedTreatmentStates.Count > 0)
				filterID = "CHAR_FILTER_WAITING_FOR_TRT";
			else if (filters.m_exm && (queue.m_plannedExaminationStates.Count > 0 || queue.m_labProcedures.Count > 0))
				filterID = "CHAR_FILTER_WAITING_FOR_EXM";
			else if (filters.m_noDiagnosis && patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
				filterID = "CHAR_FILTER_NO_DIAGNOSIS";
			else if (filters.m_controlled && patient.GetControlMode() == PatientControlMode.PlayerControl)
				filterID = "CHAR_FILTER_CONTROLLED";
			else if (filters.m_profit && patient.m_state.m_moneySpent > 0)
				filterID = "CHAR_FILTER_PROFIT";
			else if (filters.m_hazard)
				spectrum = 1f - Mathf.Clamp(((int)patient.GetWorstKnownHazard() - (int)SymptomHazard.None) / (float)(SymptomHazard.High - SymptomHazard.None), 0f, 1f);
			else if (filters.m_satisfaction && character.GetComponent<MoodComponent>() != null)
				spectrum = Mathf.Clamp(character.GetComponent<MoodComponent>().GetTotalSatisfaction() / 100f, 0f, 1f);
		}
		// spectrum starts at -1, so any value of 0 or more marks a spectrum match. Hazard None
		// gives 1 and green; High gives 0 and red. A satisfaction of 75 gives 0.75 and colour
		// (0.25, 0.75, 0).
		if (spectrum >= 0f)
		{
			color = new Vector3(1f - spectrum, spectrum, 0f);
			return;
		}
		// When no filter matched, or the filter has no colour, the character stays white but is
		// desaturated. A patient without a MoodComponent under the satisfaction filter ends up
		// here too.
		GameDBCharacterFilter filter = filterID != null ? Database.Instance.GetEntry<GameDBCharacterFilter>(filterID) : null;
		if (filter == null || filter.Color == null)
		{
			desaturated = true;
			return;
		}
		// The database colour is converted to a Unity Color and only its RGB is kept.
		Color filterColor = MapEditorController.GetUnityColor(filter.Color);
		color = new Vector3(filterColor.r, filterColor.g, filterColor.b);
	}

	/// <summary>
	/// Rebuilds and places a character's meshes when it is dirty or forced, then refreshes the
	/// debug reservation line on every call. force bypasses the hidden check and the view culling
	/// and turns on the placement check. yOffset is added to y only in the walking branch.
	/// </summary>
	private void RenderCharacter(Entity character, FloorRenderData floorRenderData, Floor floor, LightMap2DUnity lightMap, bool enableHighlighting, bool force = false, float yOffset = 0f)
	{
		// Hidden characters still get their objects in the editor. There they are drawn at the
		// minimum opacity (minOpacity) instead of their fade opacity.
		bool isHidden = !force && character.GetComponent<Behavior>().IsHidden();
		// Visibility by floor render mode is worked out before any objects are touched.
		bool isOnVisibleFloor = IsInViewForFloor(character, floorRenderData, floor);
		// The early return below happens before SetDirty(false), so a character that is skipped
		// stays dirty and is tried again next pass.
		if (character.IsDirty() || force)
		{
			Vector3 highlightColor = new Vector3(1f, 1f, 1f);
			bool desaturated = false;
			WalkComponent walkComponent = character.GetComponent<WalkComponent>();
			// The objects are fetched or created even for characters about to be hidden, so that
			// SetActive can switch off any object made earlier.
			RendererObject objectForCharacter = GetObjectForCharacter(character, lightMap);
			objectForCharacter.m_gameObject.SetActive((!isHidden || Application.isEditor) && isOnVisibleFloor);
			RendererObject legsObjectForCharacter = GetLegsObjectForCharacter(character, lightMap);
			// The legs object is active only while lying. In every other state the body mesh
			// carries the whole model.
			legsObjectForCharacter.m_gameObject.SetActive((!isHidden || Application.isEditor) && isOnVisibleFloor && walkComponent.m_state.m_lying);
			if ((isHidden && !Application.isEditor) || !isOnVisibleFloor)
			{
				return;
			}
			// In the editor a hidden character keeps 0.1 opacity so it stays visible; at runtime
			// the minimum is 0.
			float minOpacity = ((!Application.isEditor) ? 0f : 0.1f);
			// The hired character is placed at the scene root instead of under the characters
			// folder.
			if (character == HiringManager.Instance.HiredCharacter)
			{
				objectForCharacter.m_gameObject.transform.SetParent(null);
			}
			else
			{
				objectForCharacter.m_gameObject.transform.SetParent(m_sceneCharactersFolder.transform);
			}
			// The speech bubble is refreshed before the view test, so it is updated even when the
			// body geometry is culled.
			UpdateSpeechBubble(character, lightMap);
			AnimModelComponent animModelComponent = character.GetComponent<AnimModelComponent>();
			UseComponent useComponent = character.GetComponent<UseComponent>();
			// Culling affects only geometry building. The positioning code below runs for every
			// visible dirty character.
			if (IsInView(objectForCharacter.m_gameObject, character) || force)
			{
				m_renderedCharacters++;
				if (!isHidden)
				{
					// The animation advances only for characters that are not hidden.
					animModelComponent.UpdateAnim();
				}
				bool isUnderProcedure = false;
				bool isInvalidPlacement = false;
				// With this debug setting on, nurses driven by a procedure script and patients
				// whose procedure component is busy get the cyan tint.
				if (SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value)
				{
					BehaviorNurse nurse = character.GetComponent<BehaviorNurse>();
					BehaviorPatient patient = character.GetComponent<BehaviorPatient>();
					if (nurse != null && nurse.m_state.m_nurseState == NurseState.OverridenByProcedureScript)
					{
						isUnderProcedure = true;
					}
					else if (patient != null && character.GetComponent<ProcedureComponent>().IsBusy())
					{
						isUnderProcedure = true;
					}
				}
				// The placement check runs only for forced renders. Tiles with a negative
				// coordinate are skipped. The placement is invalid on a blocking object, on an
				// outdoor tile, or in a room whose equipment check fails.
				if (force)
				{
					Vector2i currentTile = character.GetComponent<WalkComponent>().GetCurrentTile();
					if (currentTile.m_x >= 0 && currentTile.m_y >= 0)
					{
						if (floor.IsAnyBlockingObjectAt(currentTile) || floor.IsOutdoors(currentTile) || (floor.m_roomTiles[currentTile.m_x, currentTile.m_y] != null && !floor.m_roomTiles[currentTile.m_x, currentTile.m_y].GetEquipmentOk()))
						{
							isInvalidPlacement = true;
						}
					}
				}
				// The lightmap coordinate is the position divided by the floor size. Position (16,
				// 8) on a 64 × 32 floor gives (0.25, 0.25).
				Vector2 lightmapTexCoord = new Vector2(walkComponent.m_state.m_currentPosition.m_x / floor.Size.m_x, walkComponent.m_state.m_currentPosition.m_y / floor.Size.m_y);
				// Lying towards SE or SW on screen selects the head-to-camera variants of the mesh
				// filters.
				bool doubleSided = animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW;
				if (enableHighlighting)
				{
					UpdateHighlighting(character, out highlightColor, out desaturated);
				}
				// Hovering brightens whatever colour was chosen by 25%, so white becomes (1.25,
				// 1.25, 1.25).
				if (MapEditorUIController.Instance != null && MapEditorUIController.Instance.m_hoverOverObject == character)
				{
					highlightColor = new Vector3(highlightColor.x * 1.25f, highlightColor.y * 1.25f, highlightColor.z * 1.25f);
				}
				// Wound-leg animations are detected by this substring in the animation ID; a null
				// or empty ID counts as not wounded.
				bool isWoundLeg = !string.IsNullOrEmpty(animModelComponent.m_state.m_currentAnimationID) && animModelComponent.m_state.m_currentAnimationID.Contains("_wound_leg");
				// The procedure tint overrides the placement tint, which overrides the filter
				// colour. Lying bodies are drawn without legs. Opacity is minOpacity when hidden
				// and otherwise the larger of minOpacity and the fade opacity.
				if (isUnderProcedure)
				{
					AnimatedModelRenderer.Instance.CreateGeometry(portrait: false, animModelComponent, objectForCharacter, 2f, sm_procedureHighlightColor, isHidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity), animModelComponent.IsMirrored(), lightMap.m_texture, lightmapTexCoord, walkComponent.m_state.m_lying ? (doubleSided ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL, desaturated, isWoundLeg);
				}
				else if (isInvalidPlacement)
				{
					AnimatedModelRenderer.Instance.CreateGeometry(portrait: false, animModelComponent, objectForCharacter, 2f, sm_validationHighlightColor, isHidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity), animModelComponent.IsMirrored(), lightMap.m_texture, lightmapTexCoord, walkComponent.m_state.m_lying ? (doubleSided ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL, desaturated, isWoundLeg);
				}
				else
				{
					AnimatedModelRenderer.Instance.CreateGeometry(portrait: false, animModelComponent, objectForCharacter, 2f, highlightColor, isHidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity), animModelComponent.IsMirrored(), lightMap.m_texture, lightmapTexCoord, walkComponent.m_state.m_lying ? (doubleSided ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL, desaturated, isWoundLeg);
				}
			}
			// Placement by state: sitting, sitting down or lying snaps to the seat or bed, using
			// an object sorts against it, and anything else follows the world position.
			if (walkComponent.m_state.m_objectSittingOn != null || (walkComponent.m_state.m_objectToSitOn != null && walkComponent.m_state.m_walkState == WalkState.SittingDown) || walkComponent.m_state.m_lying)
			{
				// A sitting character is placed entirely by GetAttachedPositionFixedZ.
				if (!walkComponent.m_state.m_lying)
				{
					objectForCharacter.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent, floor);
				}
				else
				{
					// The legs mesh is built here, outside the view test, so it is rebuilt even
					// when the body was culled.
					Vector2 lightmapTexCoord = new Vector2(walkComponent.m_state.m_currentPosition.m_x / floor.Size.m_x, walkComponent.m_state.m_currentPosition.m_y / floor.Size.m_y);
					bool doubleSided = animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW;
					bool isWoundLeg = animModelComponent.m_state.m_currentAnimationID.Contains("_wound_leg");
					// The legs always use highlightColor; the procedure and placement tints are
					// never applied to them.
					AnimatedModelRenderer.Instance.CreateGeometry(portrait: false, animModelComponent, legsObjectForCharacter, 2f, highlightColor, isHidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity), animModelComponent.IsMirrored(), lightMap.m_texture, lightmapTexCoord, doubleSided ? AnimatedModelRendererFilter.LEGS_ONLY_HEAD_TO_CAMERA : AnimatedModelRendererFilter.LEGS_ONLY, desaturated, isWoundLeg);
					if (walkComponent.m_state.m_objectSittingOn != null)
					{
						// On an object the legs snap to it; lying on the ground they use the
						// character's own position at depth 0.
						legsObjectForCharacter.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent, floor);
					}
					else
					{
						GLib.Vector2f rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(walkComponent.m_state.m_worldPosition.x, walkComponent.m_state.m_worldPosition.y);
						legsObjectForCharacter.m_gameObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, 0f));
					}
					// Legs depth: on an object attached to a character or a sliding one it is
					// +0.25 for SE/SW and -0.25 otherwise. Any other case, including no object,
					// gives +0.5 for SE/SW and -0.01 otherwise.
					float legsDepthOffset = ((walkComponent.m_state.m_objectSittingOn != null && (walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_attachedToCharacter || walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)) ? ((animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW) ? 0.25f : (-0.25f)) : ((animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW) ? 0.5f : (-0.01f)));
					if (walkComponent.m_state.m_objectSittingOn != null)
					{
						// A sliding object pushes the legs 0.3 further forward, plus 0.135 when
						// head-to-camera. For example, LyingSE on a sliding object gives 0.25 -
						// 0.135 - 0.3 = -0.185.
						if (walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)
						{
							if (doubleSided)
							{
								legsDepthOffset -= 0.135f;
							}
							legsDepthOffset -= 0.3f;
						}
					}
					// While waiting to be covered on a stretcher, or moving to a bed, the legs
					// move 0.1 further forward.
					StretcherComponent stretcherComponent = character.GetComponent<StretcherComponent>();
					if (stretcherComponent != null && (stretcherComponent.m_state.m_stretcherState == StretcherComponentState.WaitingOnStretcherToBeCovered || stretcherComponent.m_state.m_stretcherState == StretcherComponentState.MovingToBed))
					{
						legsDepthOffset -= 0.1f;
					}
					// The offset is added after the position has been assigned, so the assignment
					// above must come first.
					legsObjectForCharacter.m_gameObject.transform.localPosition = legsObjectForCharacter.m_gameObject.transform.localPosition + new Vector3(0f, 0f, legsDepthOffset);
					// The body is placed the same way as the legs before its own depth offset is
					// added.
					if (walkComponent.m_state.m_objectSittingOn != null)
					{
						objectForCharacter.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent, floor);
					}
					else
					{
						objectForCharacter.m_gameObject.transform.localPosition = IsometricUtils.WorldToIsometric(IsometricCameraUtils.GetRotatedPositionInverse(walkComponent.m_state.m_worldPosition.x, walkComponent.m_state.m_worldPosition.y));
					}
					// Body depth: with no object it is 0. On an attached or sliding object it is
					// -0.25 for SE/SW and +0.25 otherwise; on any other object it is 0 for SE/SW
					// and +0.5 otherwise. The signs run opposite to the legs, so the two halves
					// sort on either side of each other.
					float bodyDepthOffset = ((walkComponent.m_state.m_objectSittingOn == null) ? 0f : ((walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_attachedToCharacter || walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding) ? ((animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW) ? (-0.25f) : 0.25f) : ((animModelComponent.GetRotatedDirection() == Direction.LyingSE || animModelComponent.GetRotatedDirection() == Direction.LyingSW) ? 0f : 0.5f)));
					if (walkComponent.m_state.m_objectSittingOn != null)
					{
						// A sliding object shifts the body 0.3 forward, plus 0.135 when not
						// head-to-camera, the opposite case from the legs. For example, not SE/SW
						// gives 0.25 - 0.135 - 0.3 = -0.185.
						if (walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)
						{
							if (!doubleSided)
							{
								bodyDepthOffset -= 0.135f;
							}
							bodyDepthOffset -= 0.3f;
						}
					}
					if (stretcherComponent != null && (stretcherComponent.m_state.m_stretcherState == StretcherComponentState.WaitingOnStretcherToBeCovered || stretcherComponent.m_state.m_stretcherState == StretcherComponentState.MovingToBed))
					{
						bodyDepthOffset -= 0.1f;
					}
					// Objects tagged angio_bed shift the body another 0.34 forward when the
					// hospital is rotated to SE or NE.
					if (walkComponent.m_state.m_objectSittingOn != null && walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.HasTag("angio_bed") && (Hospital.Instance.m_state.m_rotation == Direction.SE || Hospital.Instance.m_state.m_rotation == Direction.NE))
					{
						bodyDepthOffset -= 0.34f;
					}
					objectForCharacter.m_gameObject.transform.localPosition = objectForCharacter.m_gameObject.transform.localPosition + new Vector3(0f, 0f, bodyDepthOffset);
				}
			}
			else if (useComponent != null && (useComponent.m_state.m_useComponentState == UseComponentState.USING || useComponent.m_state.m_useComponentState == UseComponentState.STARTING || useComponent.m_state.m_useComponentState == UseComponentState.FINISHING))
			{
				Vector2i position = useComponent.m_state.m_object.GetEntity().m_state.m_position;
				GLib.Vector2f rotatedObjectPosition = IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y);
				Vector3 objectIsometricPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedObjectPosition.m_x, rotatedObjectPosition.m_y, 0f));
				GLib.Vector2f rotatedCharacterPosition = IsometricCameraUtils.GetRotatedPositionInverse(walkComponent.m_state.m_worldPosition.x, walkComponent.m_state.m_worldPosition.y);
				Vector3 characterPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedCharacterPosition.m_x, rotatedCharacterPosition.m_y, -0.15f));
				GLib.Direction rotatedDirection = IsometricCameraUtils.GetRotatedDirection(useComponent.m_state.m_object.GetEntity().GetUseOrientation());
				// This replaces the -0.15 z computed above, so only the object's depth decides
				// sorting here.
				characterPosition.z = ((rotatedDirection == GLib.Direction.NW || rotatedDirection == GLib.Direction.NE) ? (objectIsometricPosition.z - 0.26f) : (objectIsometricPosition.z - 0.24f));
				objectForCharacter.m_gameObject.transform.localPosition = characterPosition;
			}
			else
			{
				// Walking or standing: the world z is kept, and yOffset raises the model, which is
				// used for the hired character's floor height.
				GLib.Vector2f rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(walkComponent.m_state.m_worldPosition.x, walkComponent.m_state.m_worldPosition.y);
				objectForCharacter.m_gameObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, walkComponent.m_state.m_worldPosition.z)) + new Vector3(0f, yOffset, 0f);
			}
			// The dirty flag is cleared only after a full rebuild and placement.
			character.SetDirty(false);
		}
		// This debug line is updated on every call, whether or not the character is dirty. It
		// appears for any nurse, doctor or lab specialist who has a current patient.
		if (SettingsManager.Instance.m_debugSettings.m_debugCharactersReserved.m_value && ((character.GetComponent<BehaviorNurse>() != null && character.GetComponent<BehaviorNurse>().CurrentPatient != null) || (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().CurrentPatient != null) || (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().CurrentPatient != null)))
		{
			DEBUG_HighlightUser(character);
		}
		else
		{
			DEBUG_UnhighlightUser(character);
		}
	}

	/// <summary>
	/// Returns the character's position snapped to its seat or bed. x and y come from the
	/// character; z is derived so the character sorts against the object.
	/// </summary>
	private Vector3 GetAttachedPositionFixedZ(WalkComponent walkComponent, Floor floor)
	{
		// While sitting down, the target is the object being approached; otherwise it is the
		// object already occupied.
		TileObject tileObject = ((walkComponent.m_state.m_walkState == WalkState.SittingDown) ? walkComponent.m_state.m_objectToSitOn : walkComponent.m_state.m_objectSittingOn).GetEntity();
		// A non-zero movePosition means the object is moving, so that position is used instead of
		// its tile position.
		GLib.Vector2f objectPosition = ((tileObject.m_state.m_movePosition.lengthSquared() > 0f) ? tileObject.m_state.m_movePosition : new GLib.Vector2f(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y));
		GLib.Vector2f rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(objectPosition.m_x, objectPosition.m_y);
		Vector3 objectIsometricPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, walkComponent.m_state.m_lying ? (-0.15f) : 0f));
		Vector3 attachedPosition = IsometricUtils.WorldToIsometric(IsometricCameraUtils.GetRotatedPositionInverse(walkComponent.m_state.m_worldPosition.x, walkComponent.m_state.m_worldPosition.y));
		// The character sits 0.15 in front of its own isometric depth before the lying
		// adjustments.
		attachedPosition.z += -0.15f;
		if (walkComponent.m_state.m_lying)
		{
			// Lying moves a further 0.47 forward on objects flagged AttachedToObject and 0.37 on
			// others, e.g. a total of -0.62 from the base depth.
			if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
			{
				attachedPosition.z -= 0.47f;
			}
			else
			{
				attachedPosition.z -= 0.37f;
			}
		}
		else
		{
			// Sitting ignores the character's own depth: z is the object's depth minus 0.24. An
			// object at z 5 gives 4.76.
			attachedPosition.z = objectIsometricPosition.z - 0.25f + 0.01f;
		}
		return attachedPosition;
	}

	/// <summary>
	/// Returns the cached body object or builds it. The 0.8 × 1.9 box collider, offset by 0.95,
	/// spans from the feet up to 1.9 units. Registration lets GameObjectManager map the object back
	/// to the entity.
	/// </summary>
	private RendererObject GetObjectForCharacter(Entity character, LightMap2DUnity lightMap)
	{
		if (!m_characterRendererObjects.ContainsKey(character))
		{
			RendererObject rendererObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.CHARACTER, character.Name, null, m_sceneCharactersFolder, lightMap.m_texture);
			BoxCollider2D boxCollider2D = (BoxCollider2D)rendererObject.m_gameObject.AddComponent(typeof(BoxCollider2D));
			boxCollider2D.offset = new Vector2(0f, 0.95f);
			boxCollider2D.size = new Vector2(0.8f, 1.9f);
			m_characterRendererObjects[character] = rendererObject;
			GameObjectManager.Instance.RegisterObject(rendererObject.m_gameObject, character);
			return rendererObject;
		}
		return m_characterRendererObjects[character];
	}

	/// <summary>
	/// Builds or returns the legs object. Unlike the body it has no collider and is not registered.
	/// </summary>
	private RendererObject GetLegsObjectForCharacter(Entity character, LightMap2DUnity lightMap)
	{
		if (!m_characterBackRendererObjects.ContainsKey(character))
		{
			return m_characterBackRendererObjects[character] = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.CHARACTER, character.Name, null, m_sceneCharactersFolder, lightMap.m_texture);
		}
		return m_characterBackRendererObjects[character];
	}

	/// <summary>
	/// Pads the object position by one unit to each side, two up and one down, projects the corners
	/// to viewport space, and reports whether that box overlaps the 0–1 viewport on both axes.
	/// </summary>
	private static bool IsInView(GameObject characterObject, Entity character)
	{
		Vector2 topLeft = Camera.main.WorldToViewportPoint(characterObject.transform.position + Vector3.left + 2f * Vector3.up);
		Vector2 bottomRight = Camera.main.WorldToViewportPoint(characterObject.transform.position + Vector3.right + 1f * Vector3.down);
		if (bottomRight.x > 0f && topLeft.y > 0f && topLeft.x < 1f && bottomRight.y < 1f)
		{
			return true;
		}
		return false;
	}

	private static bool IsInViewForFloor(Entity character, FloorRenderData floorRenderData, Floor floor)
	{
		switch (floorRenderData.m_floorRenderMode)
		{
		// For the floor below, only characters standing on outdoor tiles are shown.
		case FloorRenderMode.BELOW:
			return floor.IsOutdoors(character.GetComponent<WalkComponent>().GetCurrentTile());
		// With the floor above hidden, none of its characters are shown. The current floor
		// (NORMAL) shows all of them.
		case FloorRenderMode.ABOVE_HIDDEN:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Destroys every cached object of characters no longer in floor.m_characters, and every bubble
	/// of lab procedures no longer in the manager's list. Reservation bubbles and debug highlights
	/// are not touched here.
	/// </summary>
	private void ClearAbandonedCharacters(Floor floor)
	{
		floor.GetCharacters();
		m_abandonedCharacters.Clear();
		foreach (Entity key in m_characterRendererObjects.Keys)
		{
			// The check uses the floor's own character list, so a character moved to another floor
			// counts as abandoned on this one.
			if (!floor.m_characters.Contains(key))
			{
				m_abandonedCharacters.Add(key);
			}
		}
		foreach (Entity abandonedCharacter in m_abandonedCharacters)
		{
			// Every key comes from the body dictionary, so this lookup cannot miss. The other
			// three caches are checked before they are removed.
			m_characterRendererObjects[abandonedCharacter].Destroy();
			m_characterRendererObjects.Remove(abandonedCharacter);
			if (m_characterBackRendererObjects.ContainsKey(abandonedCharacter))
			{
				m_characterBackRendererObjects[abandonedCharacter].Destroy();
				m_characterBackRendererObjects.Remove(abandonedCharacter);
			}
			if (m_characterSpeechBubbles.ContainsKey(abandonedCharacter))
			{
				m_characterSpeechBubbles[abandonedCharacter].Destroy();
				m_characterSpeechBubbles.Remove(abandonedCharacter);
			}
			if (m_characterSpeechBubbleIcons.ContainsKey(abandonedCharacter))
			{
				m_characterSpeechBubbleIcons[abandonedCharacter].Destroy();
				m_characterSpeechBubbleIcons.Remove(abandonedCharacter);
			}
		}
		m_abandonedLabProcedures.Clear();
		foreach (LabProcedure labProcedure in m_labProcedureBubbles.Keys)
		{
			if (!LabProcedureManager.Instance.m_labProcedures.Contains(labProcedure))
			{
				m_abandonedLabProcedures.Add(labProcedure);
			}
		}
		foreach (LabProcedure abandonedLabProcedure in m_abandonedLabProcedures)
		{
			if (m_labProcedureBubbles[abandonedLabProcedure].m_bubble != null)
			{
				m_labProcedureBubbles[abandonedLabProcedure].m_bubble.Destroy();
			}
			if (m_labProcedureBubbles[abandonedLabProcedure].m_portrait != null)
			{
				m_labProcedureBubbles[abandonedLabProcedure].m_portrait.Destroy();
			}
			m_labProcedureBubbles.Remove(abandonedLabProcedure);
		}
	}

	/// <summary>
	/// Reads the bubble state from the SpeechComponent and places the bubble above the head bone.
	/// The -1 defaults leave the bubble hidden for characters that have no SpeechComponent.
	/// </summary>
	private void UpdateSpeechBubble(Entity character, LightMap2DUnity lightMap)
	{
		int bubbleTextureIndex = -1;
		int bubbleIconIndex = -1;
		string iconID = null;
		AnimModelComponent animModelComponent = character.GetComponent<AnimModelComponent>();
		GLib.Vector2f bonePosition = animModelComponent.GetBonePosition("head");
		// The head position is lifted 0.45, and x is negated when the model is mirrored so the
		// bubble follows the flipped head.
		bonePosition = ((!animModelComponent.IsMirrored()) ? new GLib.Vector2f(bonePosition.m_x, bonePosition.m_y + 0.45f) : new GLib.Vector2f(0f - bonePosition.m_x, bonePosition.m_y + 0.45f));
		if (character.GetComponent<SpeechComponent>() != null)
		{
			bubbleTextureIndex = character.GetComponent<SpeechComponent>().GetBubbleTextureIndex();
			bubbleIconIndex = character.GetComponent<SpeechComponent>().GetBubbleIconIndex();
			iconID = character.GetComponent<SpeechComponent>().GetBubbleIconAssetID();
		}
		RendererObject bubble;
		if (!m_characterSpeechBubbles.ContainsKey(character))
		{
			// Both quads are children of the body object, so the positions set later are relative
			// to the character.
			bubble = new RendererObject(character.Name + "bubble", "Materials/walls", "ASSET_TEX_SPEECHBUBBLES", 1, GetObjectForCharacter(character, lightMap).m_gameObject);
			m_characterSpeechBubbles[character] = bubble;
		}
		else
		{
			bubble = m_characterSpeechBubbles[character];
		}
		RendererObject bubbleIcon;
		if (!m_characterSpeechBubbleIcons.ContainsKey(character))
		{
			bubbleIcon = new RendererObject(character.Name + "bubble", "Materials/walls", "ASSET_TEX_UI_ICONS", 1, GetObjectForCharacter(character, lightMap).m_gameObject);
			m_characterSpeechBubbleIcons[character] = bubbleIcon;
		}
		else
		{
			bubbleIcon = m_characterSpeechBubbleIcons[character];
		}
		if (bubbleTextureIndex >= 0)
		{
			// When the head bone has no valid position, a point 2 units above the origin is used
			// instead.
			if (!bonePosition.isValid())
			{
				bonePosition = new GLib.Vector2f(0f, 2f);
			}
			// A non-empty asset ID takes precedence over the icon index.
			if (!string.IsNullOrEmpty(iconID))
			{
				UpdateSpeechBubble(GLib.Vector2f.ZERO_VECTOR, bubbleTextureIndex, iconID, bonePosition, -5f, bubble, bubbleIcon);
			}
			else
			{
				UpdateSpeechBubble(GLib.Vector2f.ZERO_VECTOR, bubbleTextureIndex, bubbleIconIndex, bonePosition, -5f, bubble, bubbleIcon);
			}
			bubble.m_gameObject.SetActive(true);
			// The icon is shown when either an icon index or an asset ID is present.
			bubbleIcon.m_gameObject.SetActive(bubbleIconIndex > -1 || !string.IsNullOrEmpty(iconID));
		}
		else
		{
			bubble.m_gameObject.SetActive(false);
			bubbleIcon.m_gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds a screen-facing quad: the corners are TL, TR, BL, BR at ±scale, joined by the
	/// triangles (0, 1, 2) and (2, 1, 3). The offset is doubled before it is added, so an offset y
	/// of 1.05 lifts the bubble by 2.1.
	/// </summary>
	private void UpdateSpeechBubble(GLib.Vector2f worldPosition, int textureID, int iconID, GLib.Vector2f offset, float zOffset, RendererObject rendererObject, RendererObject rendererIconObject, float scale = 0.333f)
	{
		// Texture coordinates come from the 16 × 16 cell of the atlas selected by textureID.
		Vector2[] objectTextureCooridnates16x = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);
		Vector3 bubblePosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
		bubblePosition.x += offset.m_x * 2f;
		bubblePosition.y += offset.m_y * 2f;
		rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale;
		rendererObject.m_meshData.m_texCoords[0] = objectTextureCooridnates16x[0];
		rendererObject.m_meshData.m_texCoords[1] = objectTextureCooridnates16x[1];
		rendererObject.m_meshData.m_texCoords[2] = objectTextureCooridnates16x[2];
		rendererObject.m_meshData.m_texCoords[3] = objectTextureCooridnates16x[3];
		rendererObject.m_meshData.m_indices[0] = 0;
		rendererObject.m_meshData.m_indices[1] = 1;
		rendererObject.m_meshData.m_indices[2] = 2;
		rendererObject.m_meshData.m_indices[3] = 2;
		rendererObject.m_meshData.m_indices[4] = 1;
		rendererObject.m_meshData.m_indices[5] = 3;
		rendererObject.m_gameObject.transform.localPosition = bubblePosition;
		rendererObject.UpdateMesh();
		// The icon is skipped when there is no icon object or the index is -1.
		// CreatePortraitBubble uses this by passing null and -1.
		if (rendererIconObject != null && iconID > -1)
		{
			Vector2[] iconTextureCooridnates32x = TileTextureHelper.GetIconTextureCooridnates32x96(iconID);
			// The icon sits 0.05 nearer than the bubble, 0.07 higher, at 66% of its size, and is
			// tinted dark gray.
			Vector3 iconPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset - 0.05f));
			iconPosition.x += offset.m_x * 2f;
			iconPosition.y += offset.m_y * 2f + 0.07f;
			rendererIconObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale * 0.66f;
			rendererIconObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale * 0.66f;
			rendererIconObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale * 0.66f;
			rendererIconObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale * 0.66f;
			rendererIconObject.m_meshData.m_texCoords[0] = iconTextureCooridnates32x[0];
			rendererIconObject.m_meshData.m_texCoords[1] = iconTextureCooridnates32x[1];
			rendererIconObject.m_meshData.m_texCoords[2] = iconTextureCooridnates32x[2];
			rendererIconObject.m_meshData.m_texCoords[3] = iconTextureCooridnates32x[3];
			rendererIconObject.m_meshData.m_indices[0] = 0;
			rendererIconObject.m_meshData.m_indices[1] = 1;
			rendererIconObject.m_meshData.m_indices[2] = 2;
			rendererIconObject.m_meshData.m_indices[3] = 2;
			rendererIconObject.m_meshData.m_indices[4] = 1;
			rendererIconObject.m_meshData.m_indices[5] = 3;
			rendererIconObject.m_gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
			rendererIconObject.m_gameObject.transform.localPosition = iconPosition;
			rendererIconObject.UpdateMesh();
		}
	}

	/// <summary>
	/// Same quad as the index overload, but the icon uses the whole texture of a sprite from
	/// IconManager, swapped into the material on every call, at 55% of the bubble size.
	/// </summary>
	private void UpdateSpeechBubble(GLib.Vector2f worldPosition, int textureID, string iconAssetID, GLib.Vector2f offset, float zOffset, RendererObject rendererObject, RendererObject rendererIconObject, float scale = 0.333f)
	{
		Vector2[] objectTextureCooridnates16x = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);
		Vector3 bubblePosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
		bubblePosition.x += offset.m_x * 2f;
		bubblePosition.y += offset.m_y * 2f;
		rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale;
		rendererObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale;
		rendererObject.m_meshData.m_texCoords[0] = objectTextureCooridnates16x[0];
		rendererObject.m_meshData.m_texCoords[1] = objectTextureCooridnates16x[1];
		rendererObject.m_meshData.m_texCoords[2] = objectTextureCooridnates16x[2];
		rendererObject.m_meshData.m_texCoords[3] = objectTextureCooridnates16x[3];
		rendererObject.m_meshData.m_indices[0] = 0;
		rendererObject.m_meshData.m_indices[1] = 1;
		rendererObject.m_meshData.m_indices[2] = 2;
		rendererObject.m_meshData.m_indices[3] = 2;
		rendererObject.m_meshData.m_indices[4] = 1;
		rendererObject.m_meshData.m_indices[5] = 3;
		rendererObject.m_gameObject.transform.localPosition = bubblePosition;
		rendererObject.UpdateMesh();
		if (rendererIconObject != null && iconAssetID != null)
		{
			Vector3 iconPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset - 0.05f));
			iconPosition.x += offset.m_x * 2f;
			iconPosition.y += offset.m_y * 2f + 0.07f;
			rendererIconObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale * 0.55f;
			rendererIconObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale * 0.55f;
			rendererIconObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale * 0.55f;
			rendererIconObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale * 0.55f;
			// The full 0–1 UV range is used because the icon is a separate texture rather than an
			// atlas cell.
			rendererIconObject.m_meshData.m_texCoords[0] = new Vector2(0f, 1f);
			rendererIconObject.m_meshData.m_texCoords[1] = new Vector2(1f, 1f);
			rendererIconObject.m_meshData.m_texCoords[2] = new Vector2(0f, 0f);
			rendererIconObject.m_meshData.m_texCoords[3] = new Vector2(1f, 0f);
			rendererIconObject.m_meshData.m_indices[0] = 0;
			rendererIconObject.m_meshData.m_indices[1] = 1;
			rendererIconObject.m_meshData.m_indices[2] = 2;
			rendererIconObject.m_meshData.m_indices[3] = 2;
			rendererIconObject.m_meshData.m_indices[4] = 1;
			rendererIconObject.m_meshData.m_indices[5] = 3;
			rendererIconObject.m_gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
			Sprite icon = IconManager.Instance.GetIcon(iconAssetID);
			rendererIconObject.m_gameObject.GetComponent<Renderer>().material.mainTexture = icon.texture;
			rendererIconObject.m_gameObject.transform.localPosition = iconPosition;
			rendererIconObject.UpdateMesh();
		}
	}

	/// <summary>
	/// Creates the line renderer the first time it is needed, coloured cyan for doctors, magenta
	/// for nurses and yellow otherwise. It then draws the line from the character to the patient.
	/// The target starts at the origin.
	/// </summary>
	private void DEBUG_HighlightUser(Entity character)
	{
		if (!m_DEBUG_connectionHighlights.ContainsKey(character))
		{
			GameObject newHighlight = new GameObject("DEBUG_TileObjectUserHighlight");
			newHighlight.AddComponent<LineRenderer>();
			LineRenderer newLineRenderer = newHighlight.GetComponent<LineRenderer>();
			newLineRenderer.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
			Color color = ((character.GetComponent<BehaviorDoctor>() != null) ? Color.cyan : ((character.GetComponent<BehaviorNurse>() != null) ? Color.magenta : Color.yellow));
			newLineRenderer.startColor = color;
			newLineRenderer.endColor = color;
			newLineRenderer.startWidth = 0.05f;
			newLineRenderer.endWidth = 0.05f;
			m_DEBUG_connectionHighlights[character] = newHighlight;
		}
		GameObject highlight = m_DEBUG_connectionHighlights[character];
		highlight.transform.position = IsometricUtils.WorldToIsometric(character.GetComponent<WalkComponent>().m_state.m_currentPosition);
		GLib.Vector2f targetPosition = GLib.Vector2f.ZERO_VECTOR;
		// The three roles are checked in turn, so if more than one matches, the last one decides
		// the target. Each matching branch reactivates the line.
		if (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().CurrentPatient != null)
		{
			highlight.SetActive(!(character.GetComponent<BehaviorDoctor>().CurrentPatient == null));
			targetPosition = character.GetComponent<BehaviorDoctor>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
		}
		if (character.GetComponent<BehaviorNurse>() != null && character.GetComponent<BehaviorNurse>().CurrentPatient != null)
		{
			highlight.SetActive(!(character.GetComponent<BehaviorNurse>().CurrentPatient == null));
			targetPosition = character.GetComponent<BehaviorNurse>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
		}
		if (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().CurrentPatient != null)
		{
			highlight.SetActive(!(character.GetComponent<BehaviorLabSpecialist>().CurrentPatient == null));
			targetPosition = character.GetComponent<BehaviorLabSpecialist>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
		}
		LineRenderer lineRenderer = highlight.GetComponent<LineRenderer>();
		lineRenderer.SetPosition(0, IsometricUtils.WorldToIsometric(character.GetComponent<WalkComponent>().m_state.m_currentPosition));
		lineRenderer.SetPosition(1, IsometricUtils.WorldToIsometric(targetPosition));
	}

	/// <summary>
	/// Only deactivates the line, so the object can be reused without being rebuilt.
	/// </summary>
	private void DEBUG_UnhighlightUser(Entity character)
	{
		if (m_DEBUG_connectionHighlights.ContainsKey(character))
		{
			m_DEBUG_connectionHighlights[character].SetActive(false);
		}
	}

	/// <summary>
	/// Shows a portrait bubble over the object the character will sit on or has reserved. A
	/// reservation overrides the seat when both are set.
	/// </summary>
	private void UpdateReservationBubble(Entity character)
	{
		TileObject tileObject = null;
		if (character.GetComponent<WalkComponent>().m_state.m_objectToSitOn != null)
		{
			tileObject = character.GetComponent<WalkComponent>().m_state.m_objectToSitOn.GetEntity();
		}
		if (character.GetComponent<UseComponent>().m_state.m_reservedObject != null)
		{
			tileObject = character.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity();
		}
		// The object must be on the character's floor and carry one of the four listed tags;
		// otherwise any existing bubble is hidden.
		if (tileObject != null && tileObject.GetFloorIndex() == character.GetComponent<WalkComponent>().GetFloorIndex() && (tileObject.m_state.m_gameDBObject.Entry.HasAnyTag("wc", "fridge", "food", "ui_visitor_seat")))
		{
			PortraitBubble portraitBubble;
			if (!m_reservationBubbles.ContainsKey(character))
			{
				portraitBubble = new PortraitBubble();
				m_reservationBubbles[character] = portraitBubble;
			}
			else
			{
				portraitBubble = m_reservationBubbles[character];
			}
			if (portraitBubble.m_bubble == null)
			{
				// The bubble object is created once and parented to the characters folder, not to
				// the character.
				portraitBubble.m_bubble = new RendererObject(character.Name + "_reservation_bubble", "Materials/bubbles", "ASSET_TEX_SPEECHBUBBLES", 1, m_sceneCharactersFolder);
			}
			portraitBubble.m_bubble.m_gameObject.SetActive(true);
			// Atlas cell 253, lifted 1.05 and drawn at a depth offset of -0.24.
			CreatePortraitBubble(character, tileObject, portraitBubble, 1.05f, -0.24f, 253);
		}
		else if (m_reservationBubbles.ContainsKey(character))
		{
			m_reservationBubbles[character].m_bubble.m_gameObject.SetActive(false);
		}
	}

	private void HideReservationBubble(Entity character)
	{
		if (m_reservationBubbles.ContainsKey(character))
		{
			m_reservationBubbles[character].m_bubble.m_gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Places the bubble over the object's tile and builds the portrait quad inside it the first
	/// time. Nothing is updated when the character has no portrait slot or texture yet.
	/// </summary>
	public void CreatePortraitBubble(Entity character, TileObject tileObject, PortraitBubble portraitBubble, float yOffset, float zOffset, int bubbleIndex)
	{
		if (PortraitManager.Instance.GetSlot(character) == null)
		{
			return;
		}
		Texture portraitTexture = PortraitManager.Instance.GetSlot(character).m_portraitTexture;
		if (portraitTexture == null)
		{
			return;
		}
		// The bubble quad uses 3.25 times this tweakable scale. The portrait is scale wide and
		// 1.25 × scale tall per half, so a scale of 0.2 gives a 0.65 bubble and a 0.2 × 0.25
		// portrait.
		float bubbleScale = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_RESERVATION_BUBBLE_SCALE").Value;
		GLib.Vector2f rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);
		GLib.Vector2f objectPosition = new GLib.Vector2f(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y);
		// The per-object BubbleHeightOffset is added to the caller's lift, so taller objects raise
		// the bubble.
		UpdateSpeechBubble(objectPosition, bubbleIndex, -1, new GLib.Vector2f(0f, yOffset + tileObject.m_state.m_gameDBObject.Entry.BubbleHeightOffset), zOffset, portraitBubble.m_bubble, null, bubbleScale * 3.25f);
		if (portraitBubble.m_portrait == null)
		{
			// The portrait is a child of the bubble, so it moves with every later bubble update.
			// Its mesh and texture are set only here, when it is built.
			portraitBubble.m_portrait = new RendererObject(character.Name + "portrait", "Materials/bubbles", "ASSET_TEX_SPEECHBUBBLES", 1, portraitBubble.m_bubble.m_gameObject);
			Vector3[] vertices = portraitBubble.m_portrait.m_meshData.m_vertices;
			Vector2[] texCoords = portraitBubble.m_portrait.m_meshData.m_texCoords;
			Vector2[] texCoordsLightmap = portraitBubble.m_portrait.m_meshData.m_texCoordsLightmap;
			int[] indices = portraitBubble.m_portrait.m_meshData.m_indices;
			texCoords[0] = Vector2.up;
			texCoords[1] = Vector2.one;
			texCoords[2] = Vector2.zero;
			texCoords[3] = Vector2.right;
			vertices[0] = (-Vector3.right + Vector3.up * 1.25f) * bubbleScale;
			vertices[1] = (Vector3.right + Vector3.up * 1.25f) * bubbleScale;
			vertices[2] = (-Vector3.right - Vector3.up * 1.25f) * bubbleScale;
			vertices[3] = (Vector3.right - Vector3.up * 1.25f) * bubbleScale;
			for (int i = 0; i < 4; i++)
			{
				// All four corners share one lightmap coordinate: the object position divided by
				// 64, e.g. (32, 16) gives (0.5, 0.25).
				texCoordsLightmap[i] = new Vector2(objectPosition.m_x / 64f, objectPosition.m_y / 64f);
			}
			indices[0] = 0;
			indices[1] = 1;
			indices[2] = 2;
			indices[3] = 2;
			indices[4] = 1;
			indices[5] = 3;
			portraitBubble.m_portrait.UpdateMesh();
			portraitBubble.m_portrait.m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", portraitTexture);
			// The portrait sits 0.15 above the bubble centre and 0.01 in front of it.
			portraitBubble.m_portrait.m_gameObject.transform.localPosition = new Vector3(0f, 0.15f, -0.01f);
		}
	}

	/// <summary>
	/// Gets or creates the bubble for a lab procedure and shows the patient's portrait over the
	/// equipment in use. It uses atlas cell 254, a lift of 0.9 and a depth offset of -0.5.
	/// </summary>
	public void CreateLabProcedurePortraitBubble(LabProcedure labProcedure)
	{
		Entity patient = labProcedure.m_state.m_patient.GetEntity();
		TileObject usedEquipment = labProcedure.m_state.m_usedEquipment.GetEntity();
		PortraitBubble portraitBubble;
		if (!m_labProcedureBubbles.ContainsKey(labProcedure))
		{
			portraitBubble = new PortraitBubble();
			m_labProcedureBubbles[labProcedure] = portraitBubble;
		}
		else
		{
			portraitBubble = m_labProcedureBubbles[labProcedure];
		}
		if (portraitBubble.m_bubble == null)
		{
			portraitBubble.m_bubble = new RendererObject(patient.Name + "bubble", "Materials/bubbles", "ASSET_TEX_SPEECHBUBBLES", 1, m_sceneCharactersFolder);
		}
		CreatePortraitBubble(patient, usedEquipment, portraitBubble, 0.9f, -0.5f, 254);
	}
}
