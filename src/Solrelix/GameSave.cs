/*
 * Captures the running game into XML save data and reads it back. GameSave gathers per-floor map
 * data with each floor's entity list, the per-type entity creation counters, entity lists from
 * several managers, the persistent state of global singletons wrapped as EntitySave, and camera
 * and speed settings. XmlSerializer then writes all of this to a file. Load reads it back and
 * restores the entity counters in EntityManager before returning the data. Prefabs and single
 * entities are serialized separately with the same serializer setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
  [XmlRoot]
  public class EntityListSave
  {
    /// <summary>
    /// New objects default to the current version. Deserializing overwrites it with the file's
    /// value and logs an error if it is below the minimum, which, with a minimum of 0, only a
    /// negative value triggers; loading continues either way.
    /// </summary>
    [XmlElement]
    public long EntityVersion
    {
      get
      {
        return m_entityVersion;
      }

      set
      {
        m_entityVersion = value;
        if (m_entityVersion < SAVE_MIN_SUPPORTED_ENTITY_VERSION)
        {
          Debug.LogError("Save data have old entity version " + m_entityVersion + ", oldest supported is " + SAVE_MIN_SUPPORTED_ENTITY_VERSION);
        }
      }
    }

    public List<EntitySave> m_entities;

    public const long SAVE_ENTITY_VERSION = 201701230001;
    public const long SAVE_MIN_SUPPORTED_ENTITY_VERSION = 0;
    private long m_entityVersion = SAVE_ENTITY_VERSION;


    /// <summary>
    /// XmlSerializer requires a parameterless constructor and fills the list from the file.
    /// </summary>
    public EntityListSave()
    {
      m_entities = new List<EntitySave>();
    }
  }

  // Each XmlInclude names a concrete type that may appear in the object-typed fields below.
  // XmlSerializer writes such values with an xsi:type attribute, and an object of a type not
  // listed here makes serialization throw.
  [XmlRoot]
  [XmlInclude(typeof(WalkComponentPersistentData))]
  [XmlInclude(typeof(GridComponentPersistentData))]
  [XmlInclude(typeof(AnimModelComponentPersistentData))]
  [XmlInclude(typeof(UseComponentPersistentData))]
  [XmlInclude(typeof(ProcedureComponentPersistentData))]
  [XmlInclude(typeof(SpeechComponentPersistentData))]
  [XmlInclude(typeof(BehaviorPatientStateData))]
  [XmlInclude(typeof(BehaviorDoctorPrototypeData))]
  [XmlInclude(typeof(BehaviorNursePrototypeData))]
  [XmlInclude(typeof(BehaviorJanitorStateData))]
  [XmlInclude(typeof(BehaviorPedestrianPersistentData))]
  [XmlInclude(typeof(BehaviorLabSpecialistData))]
  [XmlInclude(typeof(BehaviorParamedicPersistentData))]
  [XmlInclude(typeof(BehaviorVisitorPersistentData))]
  [XmlInclude(typeof(BehaviorTestPersistentData))]
  [XmlInclude(typeof(CharacterPersonalInfo))]
  [XmlInclude(typeof(Mood))]
  [XmlInclude(typeof(EmployeeComponentPersistentData))]
  [XmlInclude(typeof(AnimatedObjectComponentPersistentData))]
  [XmlInclude(typeof(PerkSet))]
  [XmlInclude(typeof(PropComponentPersistentData))]
  [XmlInclude(typeof(ArchivedPatientComponentPersistentData))]
  [XmlInclude(typeof(HospitalizationComponentPersistentData))]
  [XmlInclude(typeof(StretcherComponentPersistentData))]
  [XmlInclude(typeof(SlideComponentPersistentData))]
  [XmlInclude(typeof(TileObjectPersistentData))]
  [XmlInclude(typeof(CompositeObjectPersistentData))]
  [XmlInclude(typeof(PrefabInstancePersistentData))]
  [XmlInclude(typeof(RoomPersistentData))]
  [XmlInclude(typeof(DepartmentPersistentData))]
  [XmlInclude(typeof(ProcedureScriptPersistentData))]
  [XmlInclude(typeof(LabProcedurePersistentData))]
  [XmlInclude(typeof(DayTimePersistentData))]
  [XmlInclude(typeof(HospitalPersistentData))]
  [XmlInclude(typeof(PrefabPersistentData))]
  [XmlInclude(typeof(InsuranceManagerPersistentData))]
  [XmlInclude(typeof(NotificationManagerPersistentData))]
  [XmlInclude(typeof(BookmarkedCharacterManagerPersistentData))]
  [XmlInclude(typeof(DoorPersistentData))]
  [XmlInclude(typeof(AmbulancePersistentData))]
  [XmlInclude(typeof(AmbulanceManagerPersistentData))]
  // Events
  [XmlInclude(typeof(GlobalScriptPersistentData))]
  // Objectives
  [XmlInclude(typeof(ObjectiveCurePatient))]
  [XmlInclude(typeof(ObjectiveCurePatients))]
  [XmlInclude(typeof(ObjectiveStabilizePatient))]
  [XmlInclude(typeof(ObjectivePlaceRoom))]
  [XmlInclude(typeof(ObjectiveEquipRoom))]
  [XmlInclude(typeof(ObjectiveHireEmployee))]
  [XmlInclude(typeof(ObjectiveMantainPrestige))]
  [XmlInclude(typeof(ObjectiveMantainHighIncome))]
  [XmlInclude(typeof(ObjectiveCompleteHospitalization))]
  [XmlInclude(typeof(ObjectiveTreatPatientsPercentage))]
  //Tutorial
  [XmlInclude(typeof(TutorialControllerPersistentData))]
  // World Events
  [XmlInclude(typeof(WorldEventManagerPersistentData))]
  public class EntitySave
  {
    public string m_name;
    public uint m_entityID;
    // Holds either an entity's own data or, for singletons, their whole state object; it must be
    // null or one of the types listed above.
    public object m_persistentData;
    // Component data is serialized as Component elements inside Components, each tagged with its
    // concrete type.
    [XmlArray("Components")]
    [XmlArrayItem("Component")]
    public List<object> m_entityComponentData;

    public EntitySave()
    {
      m_entityComponentData = new List<object>();
    }

    public EntitySave(Entity entity)
    {
      m_entityComponentData = new List<object>();
      m_entityID = entity.GetEntityID();
      m_name = entity.Name;

      m_persistentData = entity.GetPersistentData();

      IList<GLib.Component> components = entity.GetComponents();
      // Components whose persistent data is null are skipped, so this list may be shorter than the
      // entity's component count.
      foreach (GLib.Component component in components)
      {
        if (component.GetPersistentData() != null)
        {
          m_entityComponentData.Add(component.GetPersistentData());
        }
      }
    }

    // For singleton state with no entity, the ID stays 0 and the name stays null.
    public EntitySave(object persistentData)
    {
      m_entityComponentData = new List<object>();
      m_persistentData = persistentData;
    }

    // Saves only the given component's data alongside the entity's own data.
    public EntitySave(Entity entity, GLib.Component component)
    {
      m_entityComponentData = new List<object>();
      m_entityID = entity.GetEntityID();
      m_name = entity.Name;

      m_persistentData = entity.GetPersistentData();

      if (component.GetPersistentData() != null)
      {
        m_entityComponentData.Add(component.GetPersistentData());
      }
    }
  }

  public class FloorPersistentData
  {
    public MapPersistentData m_mapPersistentData;
    public EntityListSave m_entityList;
  }

  public class GameSavePlayerData
  {
    public Vector2f m_cameraPosition;
    public float m_cameraZoom;
    public int m_currentFloorIndex;
    public int m_gameSpeed;

    public WallVisibility m_wallVisibility;
  }

  public class GameSave
  {
    public List<FloorPersistentData> m_floorPersistentData;
    /// <summary>
    /// One counter per entity type, indexed by EntityManager type slot, and restored on Load.
    /// </summary>
    public List<uint> m_entityManagerEntityCounts;
    public EntityListSave m_entityListProcedures;
    public EntityListSave m_entityListLabProcedures;
    public EntityListSave m_entityListEvents;
    public EntityListSave m_entityListArchivedPatients;
    public EntityListSave m_entityListHiringManager;
    public EntityListSave m_entityListAmbulances;

    public EntityListSave m_entityListGlobal;

    public GameSavePlayerData m_playerData;
    public string m_gameVersion;

    public const long SAVE_GLOBAL_VERSION = 201705290001;
    public const long SAVE_MIN_SUPPORTED_VERSION = 0;
    public long m_globalSaveVersion = SAVE_GLOBAL_VERSION;

    [XmlElement]
    public long GlobalSaveVersion
    {
      get
      {
        return m_globalSaveVersion;
      }

      set
      {
        m_globalSaveVersion = value;
        if (m_globalSaveVersion < SAVE_MIN_SUPPORTED_VERSION)
        {
          Debug.LogError("Save data have old entity version " + m_globalSaveVersion + ", oldest supported is " + SAVE_MIN_SUPPORTED_VERSION);
        }
      }
    }


    /// <summary>
    /// Used by XmlSerializer; the floor list and entity lists stay null until the file fills them.
    /// </summary>
    public GameSave()
    {
      m_playerData = new GameSavePlayerData();
    }

    public GameSave(Hospital hospital)
    {
      // Floors come from the hospital argument, while the global parts below read from singleton
      // instances.
      m_floorPersistentData = new List<FloorPersistentData>();
      foreach (Floor floor in hospital.m_floors)
      {
        m_floorPersistentData.Add(new FloorPersistentData { m_mapPersistentData = floor.m_mapPersistentData, m_entityList = floor.CreateEntityListSave() });
      }

      m_entityManagerEntityCounts = new List<uint>();
      // Copies exactly MAX_TYPES counters so that Load can index them back one to one.
      for (uint i = 0; i < EntityManager.MAX_TYPES; ++i)
      {
        m_entityManagerEntityCounts.Add(EntityManager.GetInstance().m_createdEntityCounts[i]);
      }

      m_entityListProcedures = ProcedureManager.GetInstance().CreateEntityListSave();
      m_entityListLabProcedures = LabProcedureManager.Instance.CreateEntityListSave();
      m_entityListEvents = GlobalScriptManager.GetInstance().CreateEntityListSave();
      m_entityListArchivedPatients = ArchivedPatientManager.Instance.CreateEntityListSave();
      m_entityListHiringManager = HiringManager.Instance.CreateEntityListSave();
      m_entityListAmbulances = AmbulanceManager.Instance.CreateEntityListSave();

      m_entityListGlobal = Hospital.Instance.CreateEntityListSave();
      // Global singletons are wrapped as data-only entries appended after the hospital's own
      // entities, in this order.
      m_entityListGlobal.m_entities.Add(new EntitySave(DayTime.Instance));
      m_entityListGlobal.m_entities.Add(new EntitySave(Hospital.Instance));
      m_entityListGlobal.m_entities.Add(new EntitySave(InsuranceManager.Instance));
      m_entityListGlobal.m_entities.Add(new EntitySave(NotificationManager.GetInstance()));
      m_entityListGlobal.m_entities.Add(new EntitySave(BookmarkedCharacterManager.Instance));
      m_entityListGlobal.m_entities.Add(new EntitySave(TutorialController.Instance.m_state));
      m_entityListGlobal.m_entities.Add(new EntitySave(WorldEventManager.Instance.m_state));
      m_entityListGlobal.m_entities.Add(new EntitySave(AmbulanceManager.Instance));

      m_playerData = new GameSavePlayerData();
      m_playerData.m_cameraPosition = CameraController.sm_instance.GetWorldPosition(true);
      m_playerData.m_cameraZoom = CameraController.sm_instance.GetZoomLevel();
      m_playerData.m_wallVisibility = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value;
      m_playerData.m_currentFloorIndex = Hospital.Instance.m_currentFloorIndex;
      m_playerData.m_gameSpeed = GameTimeController.Instance.TimeMultiplier;

      m_gameVersion = DebugControllerEngine.VERSION_ID;
    }

    public List<FloorPersistentData> GetFloorPersistentData()
    {
      return m_floorPersistentData;
    }

    public void Save(string path)
    {
      // UTF-8 with append set to false, so an existing file at the path is overwritten.
      Encoding encoding = Encoding.GetEncoding("UTF-8");
      using (StreamWriter writer = new StreamWriter(path, false, encoding))
      {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.OmitXmlDeclaration = true;
        settings.ConformanceLevel = ConformanceLevel.Fragment;

        using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
        {
          // The empty namespace entry drops default xmlns declarations, and the system prefix is
          // bound to the XML schema-instance namespace used by xsi:type.
          XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
          ns.Add("system", "http://www.w3.org/2001/XMLSchema-instance");

          XmlSerializer serializer = new XmlSerializer(typeof(GameSave));
          
          serializer.Serialize(writer, this, ns);
        }
      }
    }

    public static GameSave Load(string filepath)
    {
      using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(GameSave));
        // Any read or parse error propagates to the caller; unlike LoadPrefab, nothing is caught
        // here.
        GameSave saveFile = serializer.Deserialize(fileStream) as GameSave;

        // A save with fewer than MAX_TYPES counters throws out of range here. Example: counts 5,
        // 0, 2 set the counter for type 0 to 5 and for type 2 to 2.
        for (uint i = 0; i < EntityManager.MAX_TYPES; ++i)
        {
          uint entityCount = saveFile.m_entityManagerEntityCounts[(int)i];
          EntityManager.GetInstance().m_createdEntityCounts[i] = entityCount;
        }

        return saveFile;
      }
    }

    public static void SavePrefab(Prefab prefab, string path)
    {
      Encoding encoding = Encoding.GetEncoding("UTF-8");
      using (StreamWriter writer = new StreamWriter(path, false, encoding))
      {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.OmitXmlDeclaration = true;
        settings.ConformanceLevel = ConformanceLevel.Fragment;

        using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
        {
          XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
          ns.Add("system", "http://www.w3.org/2001/XMLSchema-instance");

          XmlSerializer serializer = new XmlSerializer(typeof(PrefabPersistentData));
          // Only the prefab's persistent data is written, in the form LoadPrefab reads back.
          serializer.Serialize(writer, prefab.GetPersistentData(), ns);
        }

      }
    }

    public static Prefab LoadPrefab(string filepath)
    {
      try
      {
        using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(PrefabPersistentData));
          PrefabPersistentData prefabData = serializer.Deserialize(fileStream) as PrefabPersistentData;

          return new Prefab(prefabData);
        }
      }
      catch (Exception e)
      {
        // Any failure, such as a missing file or bad XML, is logged and yields null, so callers
        // must handle a null result.
        Debug.LogError("Failed to load prefab " + filepath + " " + e.Message);
      }

      return null;
    }

    public static string SerializeEntityToString(EntitySave entitySave)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(EntitySave));
      XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
      ns.Add("system", "http://www.w3.org/2001/XMLSchema-instance");
      // StringWriter reports UTF-16, so the XML declaration in the returned string names that
      // encoding.
      using (StringWriter textWriter = new StringWriter())
      {
        serializer.Serialize(textWriter, entitySave, ns);
        return textWriter.ToString();
      }
    }
  }
}
