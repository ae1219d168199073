/*
 * Declares a void callback delegate type that takes an Entity argument.
 */
using UnityEngine;

public delegate void TimerTimeoutCallback( Entity parent );
