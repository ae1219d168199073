// Stands in for ex2D's exScreenPosition: places the object at a screen position; nothing is placed.
using UnityEngine;

public class exScreenPosition : MonoBehaviour
{
    // Receives the LateUpdate message the game sends to place it at once.
    private void LateUpdate()
    {
    }
}
