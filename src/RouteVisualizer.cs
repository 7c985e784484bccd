/*
 * Debug overlay that shows a pathfinder route as sprites: one per route node, one at the
 * destination, and a smaller one for each grid cell the search processed. InitInstance creates the
 * single instance and GetInstance returns it, or null before InitInstance runs. Each
 * VisualizeRoute call destroys the previous sprites first, so only the latest route is shown, and
 * a null route just clears them.
 */
using UnityEngine;

using GLib;

public class RouteVisualizer
{
    private PathfinderRoute m_route;
    /// <summary>
    /// Every sprite object created by the last VisualizeRoute call; the next call destroys them.
    /// </summary>
    private System.Collections.Generic.List<GameObject> m_points;

    /// <summary>
    /// Scene object that all sprites are parented to, created once in the constructor.
    /// </summary>
    private readonly GameObject m_hierarchyParent;
    private readonly Sprite m_spriteNode;
    private readonly Sprite m_spriteVisitedPoint;

    private static RouteVisualizer sm_instance;

    /// <summary>
    /// Route node and destination sprites use the larger scale; processed cells use half of it.
    /// </summary>
    private const float NODE_SCALE_ROUTE = 0.25f;
    private const float NODE_SCALE_VISITED = 0.125f;

    private RouteVisualizer(Sprite spriteNode, Sprite spriteVisitedPoint)
    {
        m_spriteNode = spriteNode;
        m_spriteVisitedPoint = spriteVisitedPoint;

        m_points = new System.Collections.Generic.List<GameObject>();
        m_hierarchyParent = new GameObject("RouteVisualizer");
    }

    /// <summary>
    /// Calling this again replaces the stored instance.
    /// </summary>
    public static void InitInstance(Sprite spriteNode, Sprite spriteVisitedPoint)
    {
        sm_instance = new RouteVisualizer(spriteNode, spriteVisitedPoint);
    }

    public static RouteVisualizer GetInstance()
    {
        return sm_instance;
    }

    public void VisualizeRoute(PathfinderRoute route, Vector2f destination)
    {
        foreach(GameObject obj in m_points)
            GameObjectManager.DestroyGameObject(obj);
        m_points.Clear();

        if(route != null)
        {
            m_points = new System.Collections.Generic.List<GameObject>();
            m_route = route;

            foreach(PathfinderNode node in route.Nodes)
            {
                GameObject point = new GameObject();
                point.transform.SetParent(m_hierarchyParent.transform);
                point.name = "Point_" + node.Position.m_x + ", " + node.Position.m_y;
                SpriteRenderer spriteRenderer = point.AddComponent<SpriteRenderer>();

                // Grid positions are converted to isometric space with z set to -1.
                point.transform.position = IsometricUtils.WorldToIsometric(new Vector3(node.Position.m_x, node.Position.m_y, -1));
                point.transform.localScale = new Vector3(NODE_SCALE_ROUTE, NODE_SCALE_ROUTE, 1);

                spriteRenderer.sprite = m_spriteNode;

                m_points.Add(point);
            }

            GameObject destinationPoint = new GameObject();
            destinationPoint.transform.SetParent(m_hierarchyParent.transform);
            destinationPoint.name = "Point_Destination";
            SpriteRenderer destinationSpriteRenderer = destinationPoint.AddComponent<SpriteRenderer>();

            destinationPoint.transform.position = IsometricUtils.WorldToIsometric(new Vector3(destination.m_x, destination.m_y, -1));
            destinationPoint.transform.localScale = new Vector3(NODE_SCALE_ROUTE, NODE_SCALE_ROUTE, 1);

            destinationSpriteRenderer.sprite = m_spriteVisitedPoint;

            m_points.Add(destinationPoint);

            // DebugProcessedNodes is indexed by grid x and y. Cells holding float.MaxValue get no
            // sprite; every lower value gets a small visited sprite at that cell.
            for(int i = 0; i < m_route.DebugProcessedNodes.GetLength(0); i++)
            {
                for(int j = 0; j < m_route.DebugProcessedNodes.GetLength(1); j++)
                {
                    if(m_route.DebugProcessedNodes[i, j] < float.MaxValue)
                    {
                        GameObject point = new GameObject();
                        point.name = "Point_" + i + ", " + j;
                        point.transform.SetParent(m_hierarchyParent.transform);
                        SpriteRenderer spriteRenderer = point.AddComponent<SpriteRenderer>();

                        point.transform.position = IsometricUtils.WorldToIsometric(new Vector3(i, j, -1));
                        point.transform.localScale = new Vector3(NODE_SCALE_VISITED, NODE_SCALE_VISITED, 1);

                        spriteRenderer.sprite = m_spriteVisitedPoint;

                        m_points.Add(point);
                    }
                }
            }
        }
    }
}
