using UnityEngine;

using TelreVo.Math;

/// <summary>
/// Useful gizmo utility functions to use for your debugging
/// </summary>
public class GizmoUtils
{
	/// <summary>
	/// Draws the rect in XZ plane given grid size, call during OnDrawGizmos
	/// </summary>
	/// <param name="origin">Origin.</param>
	/// <param name="sizeX">Size x.</param>
	/// <param name="sizeZ">Size z.</param>
	/// <param name="color">Color.</param>
	public static void DrawRectXZ(Vector3 origin, float sizeX, float sizeZ, Color color)
	{
		Gizmos.color = color;
		Vector3 start = origin;
		Vector3 end = origin;
		
		// Sizes are in grid cells and are scaled to world units by the grid spacing.
		float scaledX = sizeX * Isometric.GridX;
		float scaledZ = sizeZ * Isometric.GridZ;
		
		// The edges go origin, then +X, then +Z, then -X, and back to the origin.
		end.x += scaledX;
		Gizmos.DrawLine(start, end);
		
		start = end;
		end.z += scaledZ;
		Gizmos.DrawLine(start, end);
		
		start = end;
		end.x -= scaledX;
		Gizmos.DrawLine(start, end);
		
		start = end;
		end.z -= scaledZ;
		Gizmos.DrawLine(start, end);
	}

	/// <summary>
	/// Draws sizeX+1 lines along Z and sizeZ+1 lines along X. For example, 3 by 2 gives 4 and 3
	/// lines, which makes 6 cells.
	/// </summary>
	public static void DrawGridXZ(Vector3 origin, int sizeX, int sizeZ, Color color)
	{
		Gizmos.color = color;
		Vector3 start = origin;
		Vector3 end = origin;

		// Draw parallel to z-axis
		end.z += sizeZ * Isometric.GridZ;
		Gizmos.DrawLine(start, end);

		// Shift each time to x-axis
		for (int i = 0; i < sizeX; i++)
		{
			start.x += Isometric.GridX;
			end.x += Isometric.GridX;
			
			Gizmos.DrawLine(start, end);
		}

		// Draw parallel to x-axis
		start = end = origin;
		end.x += sizeX * Isometric.GridX;
		Gizmos.DrawLine(start, end);

		// Shift each time to z-axis
		for (int i = 0; i < sizeZ; i++)
		{
			start.z += Isometric.GridZ;
			end.z += Isometric.GridZ;
			
			Gizmos.DrawLine(start, end);
		}
	}
}
