/*
 * On Awake, adds a child named AudioListener carrying an AudioListener, turned -45° about Y,
 * unless an object by that name is found.
 */
using UnityEngine;

public class EnsureListener : MonoBehaviour 
{
  void Awake()
  {
    GameObject go = GameObject.Find("AudioListener");
    if (go == null)
    {
      go = new GameObject("AudioListener");
      go.AddComponent<AudioListener>();
      go.transform.parent = this.transform;
      go.transform.localRotation = Quaternion.Euler(Vector3.up*-45);
    }
  }
}
