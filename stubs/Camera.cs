// Stand-in for UnityEngine.Camera (with CameraClearFlags and RenderingPath): the viewport and projection maths are real;
// rendering draws nothing, but clears the camera's target (its RenderTexture, or the screen) to its background colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3 }

    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> m_All = new List<Camera>();
        internal static Color m_ScreenColor = Color.black;
        private float? m_Aspect;
        private Matrix4x4? m_Projection;
        private readonly Color m_BackgroundColor = new Color32(49, 77, 121, 5);

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }

        // Normalized viewport rectangle on the target
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get { Vector2 s = TargetSize(); Rect r = rect; return new Rect(r.x * s.x, r.y * s.y, r.width * s.x, r.height * s.y); }
            set { Vector2 s = TargetSize(); rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
        }

        // Width over height of the viewport unless set
        public float aspect
        {
            get { Rect p = pixelRect; return m_Aspect ?? (p.height > 0f ? p.width / p.height : 1f); }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = null; }

        // Unity's OpenGL-style perspective from fieldOfView, aspect and the clip planes, unless set
        public Matrix4x4 projectionMatrix
        {
            get { return m_Projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { m_Projection = value; }
        }

        public void ResetProjectionMatrix() { m_Projection = null; }

        // x and y from 0 to 1 across the viewport, z the distance in front of the camera
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Matrix4x4 p = projectionMatrix;
            float vz = -v.z;
            float x = p.m00 * v.x + p.m01 * v.y + p.m02 * vz + p.m03;
            float y = p.m10 * v.x + p.m11 * v.y + p.m12 * vz + p.m13;
            float w = p.m30 * v.x + p.m31 * v.y + p.m32 * vz + p.m33;
            if (w == 0f) w = 1e-6f;
            return new Vector3((x / w + 1f) * 0.5f, (y / w + 1f) * 0.5f, v.z);
        }

        // In pixels of the target, from its bottom left corner
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public void Render()
        {
            foreach (Component c in gameObject.m_Components.ToArray())
                if (c is MonoBehaviour b && b.m_Started && b.enabled) PlayerLoopStandIn.Send(b, "OnPreRender");
            if (clearFlags != CameraClearFlags.Skybox && clearFlags != CameraClearFlags.SolidColor) return;
            if (targetTexture != null) targetTexture.m_Fill = m_BackgroundColor;
            else m_ScreenColor = m_BackgroundColor;
        }

        // The player loop's rendering: every enabled camera of an active object, in creation order
        internal static void RenderAll()
        {
            foreach (Camera c in m_All.ToArray())
                if (!c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy) c.Render();
        }

        private Vector2 TargetSize()
        {
            return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        }

        internal override void OnAttached() { if (!gameObject.m_IsAsset) m_All.Add(this); }
        internal override void OnDetached() { m_All.Remove(this); }
    }
}
