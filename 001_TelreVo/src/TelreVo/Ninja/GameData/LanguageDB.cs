using UnityEngine;

using System.Collections.Generic;

namespace TelreVo.Ninja.GameData
{
    //this is a database for the LanguageLoader to copy dictionaries between localization.cs instances
    public class LanguageDB : ScriptableObject
    {
        /// <summary>
        /// Public so Unity serializes the strings with the asset.
        /// </summary>
        public List<string> data;
    }
}
