// Stand-in for Unity's Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public Transform GetChild(int index) { return children[index]; }

        internal Affine World
        {
            get
            {
                Affine local = Affine.TRS(localPosition, localRotation, localScale);
                return parentT == null ? local : parentT.World * local;
            }
        }

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.World.Point(localPosition); }
            set
            {
                if (parentT == null) localPosition = value;
                else if (parentT.World.Invert(out Affine inv)) localPosition = inv.Point(value);
            }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // Space.Self, as Unity's default
        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }


        /// <summary>
        /// This stub multiplies the local scales up the chain and ignores rotations, unlike Unity's
        /// lossyScale, which is taken from the world matrix. Under a rotated parent with
        /// non-uniform scale, the two results differ.
        /// </summary>
        Vector3 LossyScale()
        {
            Vector3 s = localScale;
            for (Transform t = parentT; t != null; t = t.parentT) s = Vector3.Scale(s, t.localScale);
            return s;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null; // a destroyed transform counts as none
            for (Transform t = p; t != null; t = t.parentT) if (t == this) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                Vector3 ps = p != null ? p.LossyScale() : Vector3.one, s = localScale;
                localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : s.x, ps.y != 0 ? ws.y / ps.y : s.y, ps.z != 0 ? ws.z / ps.z : s.z);
            }
            if (gameObject.activeInHierarchy != wasActive) Engine.ActiveChanged(gameObject);
        }
    }
}
