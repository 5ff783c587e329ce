// Stand-in for UnityEngine.Transform: the hierarchy of objects (parent, children, paths) and their local and world
// position, rotation and scale, with Unity's maths between the two.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Transform parent { get { return m_Parent; } }
        internal Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index) { return m_Children[index]; }

        // Path of child names separated by '/', as "Bip01/Bip01 Pelvis"
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_Children)
                    if (c.name == part) { next = c; break; }
                // Unlike Unity, whose Find gives null for a child that is not there, this stub
                // makes the missing child when the object searched is a blank placeholder (missing
                // art). The new child is an empty placeholder named after that part of the path,
                // an asset if its parent is one, and is attached without keeping its world
                // position. So a path into a placeholder prefab resolves, except that an empty
                // part (as in "a//b") still gives null.
                if (next == null && t.gameObject.m_Placeholder && part.Length > 0)
                {
                    GameObject blank = new GameObject(part, t.gameObject.m_IsAsset) { m_Placeholder = true };
                    blank.transform.SetParent(t, false);
                    next = blank.transform;
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (Transform a = p; a != null; a = a.m_Parent)
                if (a == this) throw new InvalidOperationException("A transform can't be the parent of one of its ancestors");
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SceneManagement.SceneData scene = root.gameObject.m_Scene;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (p == null) gameObject.m_Scene = scene;
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (p != null) gameObject.ActivateTree();
        }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }

        private Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent) s = Vector3.Scale(s, t.m_LocalScale);
                return s;
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.Scale(new Vector3(Div(1f, m_LocalScale.x), Div(1f, m_LocalScale.y), Div(1f, m_LocalScale.z)))
                            * Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) * Matrix4x4.Translate(-m_LocalPosition);
                return m_Parent == null ? m : m * m_Parent.worldToLocalMatrix;
            }
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal void SetLocal(Transform from)
        {
            m_LocalPosition = from.m_LocalPosition;
            m_LocalRotation = from.m_LocalRotation;
            m_LocalScale = from.m_LocalScale;
        }

        internal override Component CloneComponent() { throw new InvalidOperationException(); }
    }
}
