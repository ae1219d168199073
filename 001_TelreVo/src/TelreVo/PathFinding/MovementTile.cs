/*
 * Declares a two-level search priority enum and a delegate type that takes path-found arguments.
 */
using UnityEngine;

namespace TelreVo.PathFinding
{
	public enum SearchPriority
	{
		Normal,
		High
	}	

	public delegate void PathFoundCallback(PathFoundArgs args);	
}
