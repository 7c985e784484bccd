// Small working replacement of the vendored helper FastPriorityQueue (a binary min-heap over the project's FastPriorityQueueNode).
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Binary min-heap of nodes. The node with the lowest Priority comes first; equal priorities come
/// out in insertion order (FastPriorityQueueNode.InsertionIndex). QueueIndex holds the node's slot
/// in the heap (1-based). The heap grows when it is full, so Count may pass maxNodes
/// (GridPathFinder checks for that and moves the nodes to a bigger queue).
/// </summary>
public class FastPriorityQueue<T> : IEnumerable<T> where T : FastPriorityQueueNode
{
    private int m_numNodes;
    private T[] m_nodes;
    private long m_numNodesEverEnqueued;

    public FastPriorityQueue(int maxNodes)
    {
        m_numNodes = 0;
        m_nodes = new T[(maxNodes > 0 ? maxNodes : 1) + 1];
        m_numNodesEverEnqueued = 0;
    }

    public int Count
    {
        get { return m_numNodes; }
    }

    /// <summary>The node with the lowest priority, without removing it; null when empty.</summary>
    public T First
    {
        get { return m_numNodes > 0 ? m_nodes[1] : null; }
    }

    /// <summary>Adds the node at the priority it already has.</summary>
    public void Enqueue(T node)
    {
        if (m_numNodes + 1 >= m_nodes.Length)
        {
            System.Array.Resize(ref m_nodes, m_nodes.Length * 2);
        }
        m_numNodes++;
        m_nodes[m_numNodes] = node;
        node.QueueIndex = m_numNodes;
        node.InsertionIndex = m_numNodesEverEnqueued++;
        CascadeUp(node);
    }

    public void Enqueue(T node, double priority)
    {
        node.Priority = priority;
        Enqueue(node);
    }

    /// <summary>Removes and returns the node with the lowest priority; null when empty.</summary>
    public T Dequeue()
    {
        if (m_numNodes == 0)
        {
            return null;
        }
        T returnMe = m_nodes[1];
        if (m_numNodes == 1)
        {
            m_nodes[1] = null;
            m_numNodes = 0;
            return returnMe;
        }
        T formerLastNode = m_nodes[m_numNodes];
        m_nodes[1] = formerLastNode;
        formerLastNode.QueueIndex = 1;
        m_nodes[m_numNodes] = null;
        m_numNodes--;
        CascadeDown(formerLastNode);
        return returnMe;
    }

    /// <summary>Empties the queue and returns the node that came out last (the highest priority); null when empty.</summary>
    public T DequeueAllAndReturnLast()
    {
        T last = null;
        while (m_numNodes > 0)
        {
            last = Dequeue();
        }
        return last;
    }

    /// <summary>True when every node has no higher priority than its children.</summary>
    public bool IsValidQueue()
    {
        for (int i = 1; i <= m_numNodes; i++)
        {
            int childLeftIndex = 2 * i;
            if (childLeftIndex <= m_numNodes && HasHigherPriority(m_nodes[childLeftIndex], m_nodes[i]))
            {
                return false;
            }
            int childRightIndex = childLeftIndex + 1;
            if (childRightIndex <= m_numNodes && HasHigherPriority(m_nodes[childRightIndex], m_nodes[i]))
            {
                return false;
            }
        }
        return true;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 1; i <= m_numNodes; i++)
        {
            yield return m_nodes[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void CascadeUp(T node)
    {
        int parent = node.QueueIndex / 2;
        while (parent >= 1)
        {
            T parentNode = m_nodes[parent];
            if (HasHigherPriority(parentNode, node))
            {
                break;
            }
            Swap(node, parentNode);
            parent = node.QueueIndex / 2;
        }
    }

    private void CascadeDown(T node)
    {
        while (true)
        {
            T newParent = node;
            int childLeftIndex = 2 * node.QueueIndex;
            if (childLeftIndex > m_numNodes)
            {
                break;
            }
            T childLeft = m_nodes[childLeftIndex];
            if (HasHigherPriority(childLeft, newParent))
            {
                newParent = childLeft;
            }
            int childRightIndex = childLeftIndex + 1;
            if (childRightIndex <= m_numNodes)
            {
                T childRight = m_nodes[childRightIndex];
                if (HasHigherPriority(childRight, newParent))
                {
                    newParent = childRight;
                }
            }
            if (newParent == node)
            {
                break;
            }
            Swap(node, newParent);
        }
    }

    private void Swap(T node1, T node2)
    {
        m_nodes[node1.QueueIndex] = node2;
        m_nodes[node2.QueueIndex] = node1;
        int temp = node1.QueueIndex;
        node1.QueueIndex = node2.QueueIndex;
        node2.QueueIndex = temp;
    }

    /// <summary>Lower priority first; on a tie, the node enqueued first.</summary>
    private bool HasHigherPriority(T higher, T lower)
    {
        return higher.Priority < lower.Priority || (higher.Priority == lower.Priority && higher.InsertionIndex < lower.InsertionIndex);
    }
}
