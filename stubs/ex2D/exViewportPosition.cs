// Stands in for ex2D's exViewportPosition: holds the viewport position the object is placed at; nothing is placed.
using UnityEngine;

public class exViewportPosition : MonoBehaviour
{
    public float x;
    public float y;
}
