namespace UnityThreading
{
	// Summary:
	//     Specifies the method of how tasks should be sorted in a queue.
	public enum TaskSortingSystem
	{
		// Summary:
		//     Never sorts the queues automatically. Only enqueueing and dequeueing of
		//     tasks is done in the definded order. You should use this for maximum performance
		//     instead of ReorderWhenAdded or ReorderWhenExecuted.
		NeverReorder = 0,
		//
		// Summary:
		//     Automatically reorders the queue every time you add a task to the queue.
		//     Adding and removing items from a queue with this system resultsin a near O(N)
		//     complexity.
		ReorderWhenAdded = 1,
		//
		// Summary:
		//     This reorders the queue when peek or dequeue is called. Be aware that this
		//     should not be used when tasks are added frequently.
		ReorderWhenExecuted = 2
	}
}
