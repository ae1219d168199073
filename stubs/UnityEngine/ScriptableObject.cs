// Stand-in for UnityEngine.ScriptableObject: a data asset (filled from a .json file by Resources.Load).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // Unity makes the object even when the class has no parameterless constructor.
            if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                object made = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                typeof(ScriptableObject).GetConstructor(Type.EmptyTypes).Invoke(made, null);
                return (ScriptableObject)made;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
