// Stands in for the engine (UnityEngine): Camera, a perspective or orthographic view with the real
// projection math for screen, viewport and world points; it renders nothing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static Camera mainCamera;

        public static Camera main
        {
            get
            {
                if (mainCamera && mainCamera.isActiveAndEnabled && mainCamera.CompareTag("MainCamera")) return mainCamera;
                mainCamera = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera")) return mainCamera = c;
                return null;
            }
        }
        public static Camera current => main;
        public static Camera[] allCameras => FindObjectsOfType<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect { get => (float)pixelWidth / Math.Max(1, pixelHeight); set { } }
        public void Render() { }

        // Camera space: x right, y up, z forward along the view.
        Vector3 ToView(Vector3 world) => transform.InverseTransformDirection(world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.TransformDirection(view);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float halfH = orthographic ? orthographicSize : v.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(0.5f + v.x / halfW * 0.5f, 0.5f + v.y / halfH * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographic ? orthographicSize : position.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return FromView(new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, orthographic ? nearClipPlane + 1f : nearClipPlane * 2f));
            return new Ray(near, orthographic ? transform.forward : far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
