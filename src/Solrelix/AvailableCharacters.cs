/*
 * Keeps a pool of hireable candidate entities for each staff role, one list per role. The pool is
 * shrunk in two ways: OnDayStart drops one random candidate from most of the lists, and
 * RemoveCharacter takes a given entity out of every list that holds it. Nothing here adds
 * candidates; callers fill the public lists directly. All lists are created empty in the
 * constructor, and both methods assume none of them has since been set to null.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
	/// <summary>
	/// Groups the candidate lists by role so that a single object can be pruned daily and after
	/// each hire.
	/// </summary>
	public class AvailableCharacters
	{
		/// <summary>
		/// Public and mutable: code outside this class adds candidates to these lists. An entity
		/// may sit in more than one list, and RemoveCharacter clears it from each of them.
		/// </summary>
		public List<GLib.Entity> m_availableNormalDoctors;
		public List<GLib.Entity> m_availableDoctorsWithInterns;
		public List<GLib.Entity> m_availableSurgeons;
		public List<GLib.Entity> m_availableAnesteziologists;
		public List<GLib.Entity> m_availableAdvancedDiagnoses;
		public List<GLib.Entity> m_availableNormalNurses;
		public List<GLib.Entity> m_availableReceptionists;
		public List<GLib.Entity> m_availableSurgeryNurses;
		public List<GLib.Entity> m_availableSpecialistNurses;
		public List<GLib.Entity> m_availableTechnologists;
		public List<GLib.Entity> m_availableUSGTechnologists;
		public List<GLib.Entity> m_availableAdvancedBiochemists;
		public List<GLib.Entity> m_availableNeurologists;
		public List<GLib.Entity> m_availableCardiologists;
		public List<GLib.Entity> m_availableRadiologists;
		public List<GLib.Entity> m_availablePharmacologists;
		public List<GLib.Entity> m_availableNormalJanitors;
		public List<GLib.Entity> m_availableVendorJanitors;
		public List<GLib.Entity> m_availableManagerJanitors;

		/// <summary>
		/// Creates all nineteen lists empty, so a fresh instance offers no candidates until callers
		/// fill it.
		/// </summary>
		public AvailableCharacters()
		{
			m_availableNormalDoctors = new List<GLib.Entity>();
			m_availableDoctorsWithInterns = new List<GLib.Entity>();
			m_availableSurgeons = new List<GLib.Entity>();
			m_availableAnesteziologists = new List<GLib.Entity>();
			m_availableAdvancedDiagnoses = new List<GLib.Entity>();
			m_availableNormalNurses = new List<GLib.Entity>();
			m_availableReceptionists = new List<GLib.Entity>();
			m_availableSurgeryNurses = new List<GLib.Entity>();
			m_availableSpecialistNurses = new List<GLib.Entity>();
			m_availableTechnologists = new List<GLib.Entity>();
			m_availableUSGTechnologists = new List<GLib.Entity>();
			m_availableAdvancedBiochemists = new List<GLib.Entity>();
			m_availableNeurologists = new List<GLib.Entity>();
			m_availableCardiologists = new List<GLib.Entity>();
			m_availableRadiologists = new List<GLib.Entity>();
			m_availablePharmacologists = new List<GLib.Entity>();
			m_availableNormalJanitors = new List<GLib.Entity>();
			m_availableVendorJanitors = new List<GLib.Entity>();
			m_availableManagerJanitors = new List<GLib.Entity>();
		}

		/// <summary>
		/// Each list that has any candidates loses exactly one, chosen at random. For example, a
		/// surgeon list of 3 loses one and keeps 2, while an empty list is left alone. The
		/// pharmacologist, vendor janitor and manager janitor lists are not touched here.
		/// </summary>
		public void OnDayStart()
		{
			// The guard is needed because Random.Range(0, 0) returns 0, and RemoveAt(0) on an
			// empty list throws ArgumentOutOfRangeException.
			if (m_availableNormalDoctors.Count > 0)
			{
				// The integer overload of UnityEngine.Random.Range excludes its maximum. With
				// Count 4 the index is 0 to 3, so it is always valid.
				m_availableNormalDoctors.RemoveAt(UnityEngine.Random.Range(0, m_availableNormalDoctors.Count));
			}
			if (m_availableDoctorsWithInterns.Count > 0)
			{
				m_availableDoctorsWithInterns.RemoveAt(UnityEngine.Random.Range(0, m_availableDoctorsWithInterns.Count));
			}
			if (m_availableSurgeons.Count > 0)
			{
				m_availableSurgeons.RemoveAt(UnityEngine.Random.Range(0, m_availableSurgeons.Count));
			}
			if (m_availableAnesteziologists.Count > 0)
			{
				m_availableAnesteziologists.RemoveAt(UnityEngine.Random.Range(0, m_availableAnesteziologists.Count));
			}
			if (m_availableAdvancedDiagnoses.Count > 0)
			{
				m_availableAdvancedDiagnoses.RemoveAt(UnityEngine.Random.Range(0, m_availableAdvancedDiagnoses.Count));
			}
			if (m_availableNormalNurses.Count > 0)
			{
				m_availableNormalNurses.RemoveAt(UnityEngine.Random.Range(0, m_availableNormalNurses.Count));
			}
			if (m_availableReceptionists.Count > 0)
			{
				m_availableReceptionists.RemoveAt(UnityEngine.Random.Range(0, m_availableReceptionists.Count));
			}
			if (m_availableSurgeryNurses.Count > 0)
			{
				m_availableSurgeryNurses.RemoveAt(UnityEngine.Random.Range(0, m_availableSurgeryNurses.Count));
			}
			if (m_availableSpecialistNurses.Count > 0)
			{
				m_availableSpecialistNurses.RemoveAt(UnityEngine.Random.Range(0, m_availableSpecialistNurses.Count));
			}
			if (m_availableTechnologists.Count > 0)
			{
				m_availableTechnologists.RemoveAt(UnityEngine.Random.Range(0, m_availableTechnologists.Count));
			}
			if (m_availableUSGTechnologists.Count > 0)
			{
				m_availableUSGTechnologists.RemoveAt(UnityEngine.Random.Range(0, m_availableUSGTechnologists.Count));
			}
			if (m_availableAdvancedBiochemists.Count > 0)
			{
				m_availableAdvancedBiochemists.RemoveAt(UnityEngine.Random.Range(0, m_availableAdvancedBiochemists.Count));
			}
			// Cardiologists are pruned before neurologists, unlike the field order. Each call to
			// Random.Range advances Unity's shared random state, so this order affects which
			// entries are picked for a given seed.
			if (m_availableCardiologists.Count > 0)
			{
				m_availableCardiologists.RemoveAt(UnityEngine.Random.Range(0, m_availableCardiologists.Count));
			}
			if (m_availableNeurologists.Count > 0)
			{
				m_availableNeurologists.RemoveAt(UnityEngine.Random.Range(0, m_availableNeurologists.Count));
			}
			if (m_availableRadiologists.Count > 0)
			{
				m_availableRadiologists.RemoveAt(UnityEngine.Random.Range(0, m_availableRadiologists.Count));
			}
			if (m_availableNormalJanitors.Count > 0)
			{
				m_availableNormalJanitors.RemoveAt(UnityEngine.Random.Range(0, m_availableNormalJanitors.Count));
			}
		}

		/// <summary>
		/// Checks every one of the nineteen lists, so a hired entity listed under several roles
		/// disappears from all of them. An entity found in no list leaves everything unchanged.
		/// </summary>
		public void RemoveCharacter(GLib.Entity m_hiredCharacter)
		{
			// Contains and Remove both use the list's default equality for GLib.Entity. Remove
			// deletes only the first match, so a duplicate in the same list survives one call.
			if (m_availableNormalDoctors.Contains(m_hiredCharacter))
			{
				m_availableNormalDoctors.Remove(m_hiredCharacter);
			}
			if (m_availableDoctorsWithInterns.Contains(m_hiredCharacter))
			{
				m_availableDoctorsWithInterns.Remove(m_hiredCharacter);
			}
			if (m_availableSurgeons.Contains(m_hiredCharacter))
			{
				m_availableSurgeons.Remove(m_hiredCharacter);
			}
			if (m_availableAnesteziologists.Contains(m_hiredCharacter))
			{
				m_availableAnesteziologists.Remove(m_hiredCharacter);
			}
			if (m_availableAdvancedDiagnoses.Contains(m_hiredCharacter))
			{
				m_availableAdvancedDiagnoses.Remove(m_hiredCharacter);
			}
			if (m_availableNormalNurses.Contains(m_hiredCharacter))
			{
				m_availableNormalNurses.Remove(m_hiredCharacter);
			}
			if (m_availableReceptionists.Contains(m_hiredCharacter))
			{
				m_availableReceptionists.Remove(m_hiredCharacter);
			}
			if (m_availableSurgeryNurses.Contains(m_hiredCharacter))
			{
				m_availableSurgeryNurses.Remove(m_hiredCharacter);
			}
			if (m_availableSpecialistNurses.Contains(m_hiredCharacter))
			{
				m_availableSpecialistNurses.Remove(m_hiredCharacter);
			}
			if (m_availableTechnologists.Contains(m_hiredCharacter))
			{
				m_availableTechnologists.Remove(m_hiredCharacter);
			}
			if (m_availableUSGTechnologists.Contains(m_hiredCharacter))
			{
				m_availableUSGTechnologists.Remove(m_hiredCharacter);
			}
			if (m_availableAdvancedBiochemists.Contains(m_hiredCharacter))
			{
				m_availableAdvancedBiochemists.Remove(m_hiredCharacter);
			}
			if (m_availableCardiologists.Contains(m_hiredCharacter))
			{
				m_availableCardiologists.Remove(m_hiredCharacter);
			}
			if (m_availableNeurologists.Contains(m_hiredCharacter))
			{
				m_availableNeurologists.Remove(m_hiredCharacter);
			}
			if (m_availableRadiologists.Contains(m_hiredCharacter))
			{
				m_availableRadiologists.Remove(m_hiredCharacter);
			}
			if (m_availableNormalJanitors.Contains(m_hiredCharacter))
			{
				m_availableNormalJanitors.Remove(m_hiredCharacter);
			}
			// Unlike OnDayStart, removal on hire also covers the pharmacologist and both extra
			// janitor lists.
			if (m_availablePharmacologists.Contains(m_hiredCharacter))
			{
				m_availablePharmacologists.Remove(m_hiredCharacter);
			}
			if (m_availableVendorJanitors.Contains(m_hiredCharacter))
			{
				m_availableVendorJanitors.Remove(m_hiredCharacter);
			}
			if (m_availableManagerJanitors.Contains(m_hiredCharacter))
			{
				m_availableManagerJanitors.Remove(m_hiredCharacter);
			}
		}
	}
}
