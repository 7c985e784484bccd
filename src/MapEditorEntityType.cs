/// <summary>
/// What the map editor is placing in PlacingCharacter mode when it is not one of the EntityType
/// ids: a hired character dropped from a hiring card.
/// </summary>
public enum MapEditorEntityType
{
	Character,
}
