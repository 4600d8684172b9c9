// Stand-in for the Unity engine (UnityEngine): rendering holders (renderers, meshes, materials, camera, gizmos); they keep what the game sets and draw nothing
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
        public Mesh sharedMesh;
    }

    public class TrailRenderer : Renderer { }

    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a shader for any name; Unity's Shader.Find returns null when no shader has that
        /// name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
    }

    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public int[] triangles;
        public BoneWeight[] boneWeights;
        public Matrix4x4[] bindposes;

        /// <summary>
        /// Leaves the normals untouched, whereas Unity recomputes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    // A perspective camera looking along its forward (+z) axis.
    public class Camera : Behaviour
    {
        /// <summary>
        /// The pixel size is fixed at 1920×1080, whereas Unity uses the size of the screen or of
        /// the render target.
        /// </summary>
        const float PixelWidth = 1920f;
        const float PixelHeight = 1080f;

        public float fieldOfView = 60f;
        public float aspect = PixelWidth / PixelHeight;
        public float farClipPlane = 1000f;

        // The first enabled camera of the scene tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        // Screen pixels (origin bottom left), z = distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = position.x / PixelWidth * 2f - 1f;
            float ny = position.y / PixelHeight * 2f - 1f;
            Vector3 local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    // Editor drawing: nothing is drawn.
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireMesh(Mesh mesh) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
