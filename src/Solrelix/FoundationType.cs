namespace Solrelix
{
	/// <summary>
	/// Values of FoundationsLayer.m_foundations (one byte per tile, saved as FoundationsType) and of
	/// PrefabTile.m_foundations. EMPTY is unbuilt ground, PATCH a single outdoor tile, FLOOR the
	/// foundation of a building (indoors), LOCKED ground the player may not build on.
	/// </summary>
	public enum FoundationType : byte
	{
		EMPTY = 0,
		PATCH = 1,
		FLOOR = 2,
		LOCKED = 3,
	}
}
