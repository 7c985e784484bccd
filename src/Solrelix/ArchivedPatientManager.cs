/*
 * Keeps an in-memory list of archived patient entities. Each entry is built by
 * SolrelixEntityFactory from a live patient, and the whole list converts to and from an
 * EntityListSave. A single shared instance exists, and both construction and Load start from
 * Reset, so loading replaces the list rather than appending to it.
 */
namespace Solrelix
{
	public class ArchivedPatientManager
	{
		private static readonly ArchivedPatientManager sm_instance = new ArchivedPatientManager();

		public System.Collections.Generic.List<GLib.Entity> m_archivedPatients;

		private ArchivedPatientManager()
		{
			Reset();
		}

		public static ArchivedPatientManager Instance
		{
			get
			{
				return sm_instance;
			}
		}

		public void Reset()
		{
			m_archivedPatients = new System.Collections.Generic.List<GLib.Entity>();
		}

		public void OnDayStart()
		{
			
		}

		public void ArchivePatient(GLib.Entity patient)
		{
			GLib.Entity archivedPatient = SolrelixEntityFactory.CreateArchivedPatient(patient);
			m_archivedPatients.Add(archivedPatient);
		}

		public EntityListSave CreateEntityListSave()
		{
			EntityListSave entityListSave = new EntityListSave();
			foreach (GLib.Entity entity in m_archivedPatients)
			{
				entityListSave.m_entities.Add(new EntitySave(entity));
			}
			return entityListSave;
		}

		/// <summary>
		/// A null save, or one with a null entity list, leaves the list empty after the Reset.
		/// </summary>
		public void Load(EntityListSave entityListSave, Floor floor)
		{
			Reset();
			if (entityListSave != null && entityListSave.m_entities != null)
			{
				foreach (EntitySave entitySave in entityListSave.m_entities)
				{
					GLib.Entity characterNew = SolrelixEntityFactory.LoadEntity(entitySave, floor);
					m_archivedPatients.Add(characterNew);
				}
			}
		}
	}
}
