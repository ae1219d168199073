/*
 * Empty PropertyAttribute marker with no members or behaviour of its own.
 */
#region Using Statements
using UnityEngine;
#endregion

public class UIStrSearchBox : PropertyAttribute 
{

}
