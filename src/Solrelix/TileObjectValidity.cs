/*
 * Tile object validity as single values rather than flags, with Ok as zero.
 */
namespace Solrelix {
	public enum TileObjectValidity {
		Ok = 0,
		Blocked = 1,
		MisisngRequirement = 2,
	}
}
