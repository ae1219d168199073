/*
 * On start, looks up the localized string for StringId in the game data and shows it on the
 * sibling TextMesh.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

[RequireComponent(typeof(TextMesh))]
public class UI3DLabel : MonoBehaviour
{
    public eLocalizationId StringId;

    void Start()
    {
        string localizedStr = GameData.Instance.data.Localization.Get(StringId);
        var txtMesh = GetComponent<TextMesh>();
        txtMesh.text = localizedStr;
    }
}
