/// <summary>
/// The base class for all the nodes being handled by the Priority_Queue namespace classes.
/// </summary>
public class FastPriorityQueueNode
{
	/// <summary>
	/// The Priority to insert this node at.
	/// </summary>
	public virtual double Priority { get; set; }


	/// <summary>
	/// Represents the current position in the queue.
	/// </summary>
	public int QueueIndex { get; set; }

	/// <summary>
	/// Represents the order the node was inserted in Priority -> Insertion Order scheme.
	/// </summary>
	public long InsertionIndex { get; set; }
}
