/*
 * Declares callback delegate types for responses, string messages and error responses; the two
 * error delegates return a bool.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;


namespace TelreVo.Ninja.Net
{
	public delegate void ResponseCallback(Response response);
	public delegate void MessageCallback(string message);
	public delegate bool ErrorCallback(ErrorResponse response);
	public delegate bool GlobalErrorCallback(ErrorResponse response);
}
