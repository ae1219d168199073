/*
 * Enumerates uint battle actions; after None at 0, the rest count 1 to 4.
 */
using UnityEngine;

public enum BattleActionType : uint
{
NewMarker = 251707119, //new
None = 0,
SelectUnit,
Deploy,
Count,
MarkerSize,
};
