/*
 * Keeps one shared registry from GameObjects to their Entity, along with static helpers that
 * create and destroy GameObjects and count both. Creation places the new object under a given
 * parent. Destruction first frees the mesh and material the object holds, then removes the object
 * itself.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

public class GameObjectManager
{
    public Dictionary<GameObject, Entity> m_entities;
    
    private GameObjectManager()
    {
        m_entities = new Dictionary<GameObject, Entity>();
    }

    private static GameObjectManager sm_instance = new GameObjectManager();
    public static GameObjectManager Instance { get { return sm_instance; } }

    public void RegisterObject(GameObject gameObject, Entity entity)
    {
        // Assigning through the indexer lets a second registration of the same GameObject replace
        // the earlier Entity instead of throwing.
        m_entities[gameObject] = entity;
    }

    public Entity GetEntity(GameObject gameObject)
    {
        // Throws KeyNotFoundException for a GameObject that was never registered.
        return m_entities[gameObject];
    }

    public static int debugCreatedObjectCount = 0;
    public static int debugDestroyedObjectCount = 0;

    public static GameObject CreateGameObject(string name, GameObject parent)
    {
        GameObject newChange = new GameObject(name);
        newChange.transform.SetParent(parent.transform);

        ++debugCreatedObjectCount;

        return newChange;
    }

    public static void DestroyGameObject(GameObject gameObject)
    {
        if (gameObject.GetComponent<MeshFilter>() != null)
        {
            Object.DestroyImmediate(gameObject.GetComponent<MeshFilter>().sharedMesh);
        }

        if (gameObject.GetComponent<Renderer>() != null)
        {
            Object.DestroyImmediate(gameObject.GetComponent<Renderer>().material);
        }

        Object.DestroyImmediate(gameObject);

        ++debugDestroyedObjectCount;
    }
}
