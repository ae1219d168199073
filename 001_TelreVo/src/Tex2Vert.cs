/*
 * Bakes a texture into the mesh's vertex colours by sampling it at each vertex's x and z position.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;


public class Tex2Vert : MonoBehaviour {
	
	public Texture2D tex = null;
	MeshFilter m = null;
	int v = 0;
	Color32[] c;
	// Use this for initialization
	void Start () {

		m = GetComponent<MeshFilter>();
        UniversalLogger.LogInfo(m.mesh.vertices[0]);
		v = m.mesh.vertexCount;
		c = new Color32[v];

		Vector3 uvw;
		for(int i = 0; i < v; i++){
			uvw = m.mesh.vertices[i];
			uvw*=0.2f;
			// Maps local coordinates -5..5 onto 0..1; for example, x = 5 gives 1*0.5 + 0.5 = 1,
			// and the next line flips both axes when sampling.
			uvw= 0.5f*uvw+ Vector3.one*0.5f;
			c[i] = tex.GetPixelBilinear(1.0f-uvw.x, 1.0f-uvw.z);

		}
		m.mesh.colors32 = c;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
