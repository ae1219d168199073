/*
 * Holds a list of hint text ids and returns one at random; integer Random.Range excludes num, so
 * the index always stays in range.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

public class HintDB : ScriptableObject
{
    public eLocalizationId[] hints;

    public eLocalizationId GetRandom()
    {
        int num = hints.Length;

        return hints[Random.Range(0, num)];
    }
}
