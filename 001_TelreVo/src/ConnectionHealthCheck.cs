using System;
using UnityEngine;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

/// <summary>
/// Checks that the command endpoint answers before a batch or a battle result is sent.
/// </summary>
public class ConnectionHealthCheck : MonoBehaviour
{
    public static ConnectionHealthCheck Instance { get; private set; }

    //---------------------------------------------

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of " + gameObject.name);
        }
    }

    //---------------------------------------------

    /// <summary>
    /// Sends a Ping and calls onHealthy with the round trip in ticks once the server answers. A
    /// failed ping calls nothing and shows no error, so the caller simply tries again later.
    /// </summary>
    public void CheckCommandEndpointHealth(Action<long> onHealthy)
    {
        long sentTicks = DateTime.UtcNow.Ticks;
        Connection.Instance.Server.Ping(
            delegate(Response response)
            {
                onHealthy(DateTime.UtcNow.Ticks - sentTicks);
            },
            delegate(ErrorResponse error)
            {
                UniversalLogger.LogInfo("[ConnectionHealthCheck] Ping failed: " + error.ResponseStatus.Message);
                return true;
            });
    }
}
