// Stand-in for the game engine, not the engine itself: a camera on a 1920x1080 screen that maps
// screen pixels to world points and back (orthographic, as the game uses it).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int pixelWidth => 1920;
        public int pixelHeight => 1080;
        public float aspect => pixelWidth / (float)pixelHeight;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.components)
                {
                    if (c is Camera camera && !c.destroyed && camera.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera")
                        return camera;
                }

                return null;
            }
        }

        /// <summary>z of the screen point is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 local = new Vector3(
                (screen.x / pixelWidth * 2f - 1f) * orthographicSize * aspect,
                (screen.y / pixelHeight * 2f - 1f) * orthographicSize,
                screen.z);
            return transform.position + Transform.RotateVector(transform.rotation, local);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Transform.RotateVector(Quaternion.Inverse(transform.rotation), world - transform.position);
            return new Vector3(
                (local.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth,
                (local.y / orthographicSize + 1f) * 0.5f * pixelHeight,
                local.z);
        }
    }
}
