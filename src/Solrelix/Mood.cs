/*
 * Stores a character's needs together with sets of database pointers: satisfaction modifiers, and
 * discomfort modifiers keyed by symptom, examination and treatment. ToString prints each need's ID
 * and its truncated value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Mood
    {
        public List<Need> m_needs;

        public HashSet<GameDBPointer<GameDBSatisfactionModifier>> m_satisfactionModifiers;
        public FakeMap<GameDBPointer<GameDBSymptom>, bool> m_discomfortModifiersSymptoms;
        public HashSet<GameDBPointer<GameDBExamination>> m_discomfortModifiersExaminations;
        public HashSet<GameDBPointer<GameDBTreatment>> m_discomfortModifiersTreatments;

        /// <summary>
        /// Creates the four modifier collections empty but leaves m_needs null, so m_needs must be
        /// assigned before ToString runs.
        /// </summary>
        public Mood()
        {
            m_satisfactionModifiers = new HashSet<GameDBPointer<GameDBSatisfactionModifier>>();
            m_discomfortModifiersSymptoms = new FakeMap<GameDBPointer<GameDBSymptom>, bool>();
            m_discomfortModifiersExaminations = new HashSet<GameDBPointer<GameDBExamination>>();
            m_discomfortModifiersTreatments = new HashSet<GameDBPointer<GameDBTreatment>>();
        }

        public override string ToString()
        {
            string text = "Mood \n";
            foreach ( var need in m_needs )
            {
                // The int cast truncates, so a value of 49.9 prints as 49.
                text += "" + need.m_gameDBNeed.Entry.DatabaseID + ": " + (int)need.m_currentValue + "\n";
            }
            return text;
        }
    }
}
