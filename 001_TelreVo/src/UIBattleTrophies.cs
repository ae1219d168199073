/*
 * Lights trophies one after another. GetTrophy schedules a trophy's Enable after the current delay
 * and then grows the delay by 0.1333 s, and each firing shrinks it again, so trophies earned at
 * once appear 0.1333 s apart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIBattleTrophies : MonoBehaviour
{
    public List<UIBattleTrophy> trophies;
    float lastTrophyTime;
    float trophyDelay;
    static float trophyInterval = 0.1333f;

    IEnumerator Enable()
    {        
        foreach (var trophy in trophies)
        {
            trophy.Enable();
            yield return new WaitForSeconds(1.0f);
        }
    }

    IEnumerator Enable(int trophy)
    {
        yield return new WaitForSeconds(trophyDelay);
        trophies[trophy].Enable();
        trophyDelay -= trophyInterval;
    }

    /// <summary>
    /// Get the trophy in question
    /// </summary>
    public void GetTrophy(int trophy)
    {
        // Requests made while inactive are dropped.
        if (!gameObject.activeInHierarchy)
            return;

        StartCoroutine(Enable(trophy));
        trophyDelay += trophyInterval;        
    }
}
