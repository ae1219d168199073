/*
 * Base state whose empty virtual hooks GameStateManager calls; by default cancelReboot stays
 * false, so states that don't override it let the manager reboot on reactivation.
 */
using UnityEngine;

public class GameState 
{
    public GameState() 
    {
    }
    public virtual void Update(float deltaT) 
    {
    }

    public virtual void FixedUpdate(float deltaT) 
    {
    }

    public virtual void OnBegin() 
    {
    }

    public virtual void OnEnd() 
    {
    }

    public virtual void Preload() 
    {
    }

    public virtual void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        cancelReboot = false;
    }

    public virtual void OnApplicationWillResignActive(string param)
    {
    }
}
