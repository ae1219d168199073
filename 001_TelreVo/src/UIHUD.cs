/*
 * Gives the HUD its own UIPanel type, with no added behavior.
 */
using UnityEngine;

public class UIHUD : UIPanel
{   
}
