// Stand-in for the Unity engine: Camera (orthographic, on the screen below) and Screen (SCREEN_WIDTH x SCREEN_HEIGHT
// pixels, 750 x 1334 unless set).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();

        public Camera()
        {
            // Cameras start orthographic here, whereas a new Unity camera starts with a
            // perspective projection.
            orthographic = true;
            orthographicSize = 5f;
            all.Add(this);
        }

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                foreach (Camera c in all)
                {
                    if (c.isActiveAndEnabled && c.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; }

        public float aspect
        {
            get { return Screen.width / (float)Screen.height; }
        }

        /// <summary>
        /// This ignores the camera's rotation and the orthographic flag, always mapping as an
        /// unrotated orthographic view, whereas Unity uses the full transform and a perspective
        /// projection when orthographic is false.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                eye.y + (position.y / Screen.height - 0.5f) * 2f * orthographicSize, eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(((position.x - eye.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((position.y - eye.y) / (2f * orthographicSize) + 0.5f) * Screen.height, position.z - eye.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(ViewportToScreenPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return Size("SCREEN_WIDTH", 750); }
        }

        public static int height
        {
            get { return Size("SCREEN_HEIGHT", 1334); }
        }

        static int Size(string setting, int size)
        {
            string value = Environment.GetEnvironmentVariable(setting);
            return string.IsNullOrEmpty(value) ? size : int.Parse(value);
        }
    }
}
