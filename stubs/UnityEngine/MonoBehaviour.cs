// Stand-in for UnityEngine.MonoBehaviour: a script component; its messages (Awake, Start, Update...) are found by name.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken;
        [NonSerialized] internal bool mStarted;

        public bool useGUILayout { get; set; } = true;

        /// <summary>Runs the routine at once up to its first yield, then on during the frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        /// <summary>Starts the routine that the script's parameterless method of that name returns.</summary>
        public Coroutine StartCoroutine(string methodName) { return Engine.StartCoroutine(this, Engine.CallMessage(this, methodName) as IEnumerator, methodName); }

        /// <summary>As in the engine, stops only the routines started by that method name.</summary>
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }

        public void StopAllCoroutines() { Engine.StopCoroutines(this); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { Engine.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }

        public bool IsInvoking() { return Engine.IsInvoking(this, null); }

        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }
}
