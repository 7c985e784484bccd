/*
 * Holds the player's bookmarked characters and a short list of recently viewed characters in one
 * persistent data object behind a single shared instance. Bookmarks are kept ordered through each
 * character's Behavior.m_indexInBookmarked: patients come first, then employees, with the newest
 * addition at the front of its group. Add and remove operations first purge pointers to deleted
 * entities, then renumber the indices, then sort. GetPersistentData and SetPersistentData expose
 * and replace that whole object.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

using GLib;


namespace Solrelix
{
	public class BookmarkedCharacterManager : GLib.Entity
	{
		/// <summary>
		/// Capacity of the history list. AddCharacterToHistory drops the oldest entry once this
		/// count is reached.
		/// </summary>
		public const int MAX_HISTORY_CHARACTERS = 8;

		/// <summary>
		/// Built when the type is first used; the private constructor calls Reset, so the instance
		/// never has null persistent data.
		/// </summary>
		private static readonly BookmarkedCharacterManager sm_instance = new BookmarkedCharacterManager();
		/// <summary>
		/// Shared result buffer for GetBookmarkedCharactersWithoutHidden, cleared and refilled on
		/// each call.
		/// </summary>
		private static readonly System.Collections.Generic.List<GLib.EntityIDPointer<GLib.Entity>> ms_bookmarkedQuery = new System.Collections.Generic.List<GLib.EntityIDPointer<GLib.Entity>>();
		
		private BookmarkedCharacterManagerPersistentData m_persistentData;

		private BookmarkedCharacterManager()
		{
			Reset();
		}

		public static BookmarkedCharacterManager Instance
		{
			get { return sm_instance; }
		}

		public override object GetPersistentData()
		{
			return m_persistentData;
		}

		public void SetPersistentData( BookmarkedCharacterManagerPersistentData persistentData )
		{
			m_persistentData = persistentData;
		}
		
		/// <summary>
		/// Walks both lists and drops any pointer whose entity no longer resolves, logging an error
		/// for each one. The index advances only when nothing was removed; otherwise the element
		/// shifted into slot i would be skipped.
		/// </summary>
		public void ValidateBookmarkedCharacters()
		{
			for (int i = 0; i < m_persistentData.m_bookmarkedCharacters.Count;)
			{
				if (m_persistentData.m_bookmarkedCharacters[i].GetEntity() == null)
				{
					Debug.LogError("Bookmarked character manager was referencing a deleted character!");
					m_persistentData.m_bookmarkedCharacters.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}

			for (int i = 0; i < m_persistentData.m_characterHistory.Count;)
			{
				if (m_persistentData.m_characterHistory[i].GetEntity() == null)
				{
					Debug.LogError("History in BookmarkedCharacterManager was referencing a deleted character!");
					m_persistentData.m_characterHistory.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}

		/// <summary>
		/// Returns the shared static buffer, not a copy. The next call overwrites it, so callers
		/// should read it at once and not keep or modify it. Employees are always included.
		/// Patients are left out while they are in the Spawned or SpawnedFromDisabledInsurance
		/// state.
		/// </summary>
		public System.Collections.Generic.List<EntityIDPointer<GLib.Entity>> GetBookmarkedCharactersWithoutHidden()
		{
			ms_bookmarkedQuery.Clear();
			ValidateBookmarkedCharacters();

			foreach (EntityIDPointer<GLib.Entity> character in m_persistentData.m_bookmarkedCharacters )
			{
				BehaviorPatient patient = character.GetEntity().GetComponent<BehaviorPatient>();
				if ( patient == null )
				{
					ms_bookmarkedQuery.Add( character );
				}
				else
				{
					if ( patient.m_state.m_patientState != PatientState.Spawned && patient.m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance)
					{
						ms_bookmarkedQuery.Add( character );
					}
				}
			}

			return ms_bookmarkedQuery;
		}

		/// <summary>
		/// Returns the live persistent list, so any change to it changes the saved history.
		/// </summary>
		public System.Collections.Generic.List<GLib.EntityIDPointer<GLib.Entity>> GetCharacterHistory()
		{
			return m_persistentData.m_characterHistory;
		}

		/// <summary>
		/// Returns false when the character is already bookmarked, or when it is an employee and
		/// the employee cap is reached. For example, with a cap of 5 and 5 employees bookmarked, a
		/// sixth employee is refused. Patients are never limited by the cap.
		/// </summary>
		public bool AddBookmarkedCharacter(GLib.Entity character)
		{
			if (character.GetComponent<BehaviorPatient>() == null)
			{
				ValidateBookmarkedCharacters();
				// Validation runs first, because CountBookmarkedEmployees calls GetEntity() on
				// every entry and would fail on a deleted one.
				int employeeCount = CountBookmarkedEmployees();

				if (employeeCount >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_BOOKMARKED_EMPLOYEES").Value)
				{
					return false;
				}
			}

			if (!m_persistentData.m_bookmarkedCharacters.Contains(character))
			{
				ValidateBookmarkedCharacters();
				// Renumbers the existing entries by position (patients 5000+i, employees 10000+i)
				// before the new entry gets its index.
				UpdateBookmarkedIndices();
				
				m_persistentData.m_bookmarkedCharacters.Add(character);

				// 4000 sorts a new patient before every existing patient. 9000 sorts a new
				// employee after all patients but before existing employees. For example, [P 5000,
				// E 10001] plus a new employee becomes [P, new E, E].
				if (character.GetComponent<BehaviorPatient>() != null) 
				{
					character.GetComponent<Behavior>().m_indexInBookmarked = 4000;
				}
				else
				{
					character.GetComponent<Behavior>().m_indexInBookmarked = 9000;
				}

				SortBookmarkedCharacters();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Counts the entries that have no BehaviorPatient. It assumes every entry resolves, so
		/// callers validate first.
		/// </summary>
		private int CountBookmarkedEmployees()
		{
			int numberOfEmployees = 0;

			for ( int i = 0; i < m_persistentData.m_bookmarkedCharacters.Count; ++i)
			{
				if ( m_persistentData.m_bookmarkedCharacters[i].GetEntity().GetComponent<BehaviorPatient>() == null )
				{ 
					numberOfEmployees++;
				}
			}

			return numberOfEmployees;
		}

		/// <summary>
		/// Renumbering keeps the current order and closes the gap left by the removed entry; the
		/// sort then only confirms that order.
		/// </summary>
		public void RemoveCharacter(GLib.Entity character)
		{
			m_persistentData.m_bookmarkedCharacters.Remove(character);
			m_persistentData.m_characterHistory.Remove(character);

			ValidateBookmarkedCharacters();
			UpdateBookmarkedIndices();
			SortBookmarkedCharacters();
		}

		private void UpdateBookmarkedIndices()
		{
			for (int i = 0; i < m_persistentData.m_bookmarkedCharacters.Count; ++i)
			{
				if (m_persistentData.m_bookmarkedCharacters[i].GetEntity().GetComponent<BehaviorPatient>() != null)
				{
					m_persistentData.m_bookmarkedCharacters[i].GetEntity().GetComponent<Behavior>().m_indexInBookmarked = i + 5000;
				}
				else 
				{
					m_persistentData.m_bookmarkedCharacters[i].GetEntity().GetComponent<Behavior>().m_indexInBookmarked = i + 10000;
				}
			}
		}

		/// <summary>
		/// Ascending by m_indexInBookmarked. List.Sort is not stable, so entries with equal indices
		/// may change places.
		/// </summary>
		public void SortBookmarkedCharacters()
		{
			m_persistentData.m_bookmarkedCharacters.Sort((EntityIDPointer<GLib.Entity> character1, EntityIDPointer<GLib.Entity> character2) =>
			{
				int retValue = character1.GetEntity().GetComponent<Behavior>().m_indexInBookmarked == character2.GetEntity().GetComponent<Behavior>().m_indexInBookmarked ? 0 :
							   character1.GetEntity().GetComponent<Behavior>().m_indexInBookmarked >  character2.GetEntity().GetComponent<Behavior>().m_indexInBookmarked ? 1 : -1;
				
				return retValue;
			});
		}

		/// <summary>
		/// The history list starts with capacity MAX_HISTORY_CHARACTERS, which matches the most
		/// entries it ever holds.
		/// </summary>
		public void Reset()
		{
			m_persistentData = new BookmarkedCharacterManagerPersistentData()
			{
				m_bookmarkedCharacters = new System.Collections.Generic.List<EntityIDPointer<GLib.Entity>>(),
				m_characterHistory = new System.Collections.Generic.List<EntityIDPointer<GLib.Entity>>(MAX_HISTORY_CHARACTERS)
			};
		}

		/// <summary>
		/// Skips characters already in the history. At 8 entries it removes index 0, the oldest,
		/// before appending, so a ninth distinct character keeps the count at 8.
		/// </summary>
		public void AddCharacterToHistory(GLib.Entity character)
		{
			if (m_persistentData.m_characterHistory.Contains(character))
			{
				return;
			}

			if (m_persistentData.m_characterHistory.Count >= MAX_HISTORY_CHARACTERS)
			{
				m_persistentData.m_characterHistory.RemoveAt(0);
			}

			m_persistentData.m_characterHistory.Add(character);
		}
	}
}
