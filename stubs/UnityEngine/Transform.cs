// Stand-in for the Unity engine: Transform (local pose, parent chain, world pose and points).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 position0 = Vector3.zero;
        Quaternion rotation0 = Quaternion.identity;
        Vector3 scale0 = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        // Setting parent keeps the world pose, as the engine does.
        void SetParent(Transform parent)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot parent a transform to itself or to one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            Attach(parent);
            position = worldPosition;
            rotation = worldRotation;
            localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            EngineLoop.ActiveChanged(gameObject, wasActive);
        }

        // Moves this transform under parent (a scene root when null) without keeping the pose or waking anything.
        internal void Attach(Transform parent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                EngineLoop.roots.Remove(gameObject);
            }
            parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            else
            {
                EngineLoop.roots.Add(gameObject);
            }
        }

        internal void CopyLocal(Transform other)
        {
            position0 = other.position0;
            rotation0 = other.rotation0;
            scale0 = other.scale0;
        }

        public Vector3 localPosition
        {
            get { return position0; }
            set { position0 = value; }
        }

        public Quaternion localRotation
        {
            get { return rotation0; }
            set { rotation0 = value; }
        }

        public Vector3 localScale
        {
            get { return scale0; }
            set { scale0 = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return rotation0.eulerAngles; }
            set { rotation0 = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? position0 : parentTransform.TransformPoint(position0); }
            set { position0 = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? rotation0 : parentTransform.rotation * rotation0; }
            set { rotation0 = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // This is the per-axis product of the local scales along the parent chain and ignores
            // rotation. Unity derives lossyScale from the world matrix, so the two differ when a
            // rotated child sits under a non-uniformly scaled parent.
            get { return parentTransform == null ? scale0 : Vector3.Scale(parentTransform.lossyScale, scale0); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = position0 + rotation0 * Vector3.Scale(scale0, point);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(rotation0) * (p - position0), scale0);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(position0, rotation0, scale0);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(child => child.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                EngineLoop.roots.Remove(gameObject);
                EngineLoop.roots.Insert(Mathf.Clamp(index, 0, EngineLoop.roots.Count), gameObject);
            }
            else
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(Mathf.Clamp(index, 0, parentTransform.children.Count), this);
            }
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }
}
