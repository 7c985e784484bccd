/*
 * Builds a node list from a search's end node by following Parent links, and can carry a grid of
 * debug values set by the caller.
 */
using System.Collections.Generic;

namespace GLib 
{
    public class PathfinderRoute 
    {
        List<PathfinderNode> m_nodes;
        float[,] m_debugProcessedNodes;

        public PathfinderRoute(PathfinderNode endNode) 
        {
            m_nodes = new List<PathfinderNode>();

            m_nodes.Add(endNode);
            // The list runs from end to start: for a chain A to B to C, passing C yields C, B, A.
            for (PathfinderNode node = endNode; node.Parent != null; node = node.Parent)
            {
                m_nodes.Add(node.Parent);
            }
        }

        public List<PathfinderNode> Nodes
        {
            get { return m_nodes; }
        }

        public float[,] DebugProcessedNodes
        {
            get { return m_debugProcessedNodes; }
            set { m_debugProcessedNodes = value; }
        }
    }
}
