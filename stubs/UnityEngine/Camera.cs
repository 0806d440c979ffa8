// Stand-in for Unity's Camera: orthographic only; Camera.main, ScreenPointToRay and WorldToScreenPoint.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The first enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.components)
                    if (c is Camera cam && !cam.destroyed && cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.InScene && cam.tag == "MainCamera") return cam;
                return null;
            }
        }

        // Screen point (pixels, origin bottom left) to a ray from the near plane along the camera's forward axis.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (position.x / Screen.width * 2 - 1) * orthographicSize * aspect;
            float y = (position.y / Screen.height * 2 - 1) * orthographicSize;
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * new Vector3(x, y, nearClipPlane), r * Vector3.forward);
        }

        // World point to screen pixels; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((p.x / (orthographicSize * aspect) + 1) * 0.5f * Screen.width, (p.y / orthographicSize + 1) * 0.5f * Screen.height, p.z);
        }
    }
}
