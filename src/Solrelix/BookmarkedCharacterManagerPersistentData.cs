/*
 * Save data holding bookmarked characters and character history as lists of entity ID pointers.
 */
using System.Collections.Generic;

namespace Solrelix
{
	public class BookmarkedCharacterManagerPersistentData
	{
		public List<GLib.EntityIDPointer<GLib.Entity>> m_bookmarkedCharacters;
		public List<GLib.EntityIDPointer<GLib.Entity>> m_characterHistory;
	}
}
