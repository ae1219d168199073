// Stand-in for UnityEngine.Transform: position, rotation and scale relative to the parent; enumerates its children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform mParent;
        readonly List<Transform> mChildren = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal List<Transform> Children { get { return mChildren; } }

        /// <summary>Setting the parent keeps the world position, rotation and (roughly) scale.</summary>
        public Transform parent
        {
            get { return mParent; }
            set
            {
                // Unlike Unity, nothing here refuses a new parent that is this transform or one of
                // its own descendants.
                if (value == mParent) return;
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                Engine.ChangeHierarchy(gameObject, () =>
                {
                    if (mParent != null) mParent.mChildren.Remove(this);
                    mParent = value;
                    if (mParent != null) mParent.mChildren.Add(this);
                });
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = mParent == null ? Vector3.one : mParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
        }

        /// <summary>Sets the parent keeping the local values, with no messages (for Instantiate).</summary>
        internal void AttachTo(Transform newParent)
        {
            mParent = newParent;
            newParent.mChildren.Add(this);
        }

        internal void DetachFromParent()
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = null;
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.mParent != null) t = t.mParent;
                return t;
            }
        }

        public int childCount { get { return mChildren.Count; } }

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
        /// throws its own exception.
        /// </summary>
        public Transform GetChild(int index) { return mChildren[index]; }

        public void DetachChildren() { foreach (var child in mChildren.ToArray()) child.parent = null; }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>The scale in the world, ignoring rotation.</summary>
        public Vector3 lossyScale
        {
            get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return mParent == null ? p : mParent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = mParent == null ? point : mParent.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
        }

        static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        /// <summary>Turns by angle degrees about an axis in local space.</summary>
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

        /// <summary>Turns by Euler angles in local space.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) { localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }

        /// <summary>Moves along the local axes.</summary>
        public void Translate(float x, float y, float z) { position = position + rotation * new Vector3(x, y, z); }

        /// <summary>A descendant by name or by path ("a/b"), inactive ones included.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (var part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in t.mChildren)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        /// <summary>The children as they are now (changes made while enumerating do not disturb it).</summary>
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
    }
}
