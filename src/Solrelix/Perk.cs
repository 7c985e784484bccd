/*
 * Pairs a perk database entry with a hidden flag that starts from the entry's HiddenByDefault.
 */
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Perk
    {
        public GameDBPointer<GameDBPerk> m_perk;
        public bool m_hidden;

        public Perk()
        {
        }

        public Perk( GameDBPerk gameDBPerk )
        {
            m_perk = gameDBPerk;
            m_hidden = gameDBPerk.HiddenByDefault;
        }
    }
}
