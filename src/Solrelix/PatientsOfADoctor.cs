/*
 * Holds a doctor's current and released patients in two lists, each created empty and never
 * replaced because the fields are readonly.
 */
using GLib;
using System.Collections.Generic;

namespace Solrelix
{
    public class PatientsOfADoctor
    {
        public readonly List<Entity> m_currentPatients;
        public readonly List<Entity> m_releasedPatients;

        public PatientsOfADoctor()
        {
            m_currentPatients = new List<Entity>();
            m_releasedPatients = new List<Entity>();
        }
    }
}
