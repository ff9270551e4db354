// Stands in for the engine (UnityEngine): Camera, a perspective or orthographic view with the real
// projection math for screen, viewport and world points; it renders nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first live camera tagged MainCamera, else (no scene tags it here) the first live camera;
        // looked up once a frame.
        static Camera mainOfFrame;
        static int mainFrame = -1;
        public static Camera main
        {
            get
            {
                if (mainFrame == Time.frameCount && mainOfFrame) return mainOfFrame;
                mainFrame = Time.frameCount;
                mainOfFrame = null;
                Camera[] all = FindObjectsOfType<Camera>();
                foreach (Camera c in all)
                    if (c.enabled && c.CompareTag("MainCamera")) return mainOfFrame = c;
                foreach (Camera c in all)
                    if (c.enabled) return mainOfFrame = c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Read-only here and always taken from the whole screen, unlike Unity, where aspect can be
        /// set and otherwise follows the camera's own pixel rect.
        /// </summary>
        public float aspect => (float)Screen.width / Math.Max(1, Screen.height);

        // View space: x right, y up, z forward along the view.
        Vector3 ToView(Vector3 world) => transform.InverseTransformDirection(world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.TransformDirection(view);
        float HalfHeight(float depth) => orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float halfH = HalfHeight(v.z);
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(0.5f + v.x / (halfH * aspect) * 0.5f, 0.5f + v.y / halfH * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeight(position.z);
            return FromView(new Vector3((position.x - 0.5f) * 2f * halfH * aspect, (position.y - 0.5f) * 2f * halfH, position.z));
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            return new Ray(near, ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane * 2f)) - near);
        }
    }
}
