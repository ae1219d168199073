// Stand-in for the Unity player: adds Boot to a new GameObject, gives it the service URL from the
// first argument, then runs frames until the process is stopped.
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Boot boot = new GameObject("Boot").AddComponent<Boot>();
        boot.ServiceUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
        while (true)
        {
            StandIn.RunFrame();
            Thread.Sleep(33);
        }
    }
}
