/*
 * Keeps an entity's world-space UI drawn in the right order by moving it toward the camera
 * according to the entity's isometric priority. Initialize runs only once, reparents the widget
 * and stores its starting local position. Each depth change offsets from that stored position, so
 * repeated calls do not add up. Child move arrows are updated the same way.
 */
using UnityEngine;
using TelreVo.Math;

public class UIWorldAttachment : MonoBehaviour 
{
	Vector3 mLocalPosition;
	Entity mBaseEntity;
	
	public void Initialize(Transform parent)
    {
        if (mBaseEntity != null)
            return;

        if (null != parent)
        {
            transform.parent = parent;
        }

        mBaseEntity = transform.parent.GetComponent<Entity>();

        Transform curentTransform = transform;
        mLocalPosition = new Vector3( curentTransform.localPosition.x
                                     , curentTransform.localPosition.y, curentTransform.localPosition.z);

        RefreshPriority();
    }
	
	public void SetMaxPriority()
	{
		AdjustDepthFromPriority(Isometric.MaxPriority);
		
		UIMoveArrows move = gameObject.GetComponentInChildren<UIMoveArrows>();
		if(move != null)
			move.SetMaxPriority();
	}
	
	void AdjustDepthFromPriority(float depth)
	{
		Transform curentTransform = transform;
		Vector3 camBackVector = World.Instance.MainCamera.transform.forward;
		// The negated camera forward vector points toward the camera, so a larger depth moves the
		// UI nearer to the viewer.
		curentTransform.localPosition = mLocalPosition + (-camBackVector * (float)depth);
	}
	
	public void RefreshPriority()
	{
		float depth = Isometric.CalculatePriority(mBaseEntity.transform.position, mBaseEntity.mGroundSizeX, mBaseEntity.mGroundSizeZ);
		AdjustDepthFromPriority(depth);

		UIMoveArrows move = gameObject.GetComponentInChildren<UIMoveArrows>();
		if(move != null)
			move.RefreshPriority();
	}
}
