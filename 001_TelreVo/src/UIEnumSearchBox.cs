/*
 * Empty PropertyAttribute; UILabel.locId and UIPanel.pageName are tagged with it.
 */
#region Using Statements
using UnityEngine;
#endregion

public class UIEnumSearchBox : PropertyAttribute 
{

}
