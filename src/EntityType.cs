using Solrelix;

/// <summary>
/// Entity type ids the map editor places in PlacingCharacter mode (MapEditorController.m_currentEntityType),
/// in the numbering of SolrelixTypes, so they can be handed to SolrelixEntityFactory.CreateCharacterByEntityType.
/// </summary>
public static class EntityType
{
	/// <summary>
	/// A patient that is sent straight to a doctor once placed.
	/// </summary>
	public const uint ENTITY_TYPE_PATIENT = (uint)SolrelixTypes.CharacterPatient;
	/// <summary>
	/// A patient placed without being sent to a doctor. No button in the code selects it; its id is
	/// kept outside the SolrelixTypes range so it matches no other placed entity.
	/// </summary>
	public const uint ENTITY_TYPE_PATIENT_CHAUFFEUR = 256;
}
