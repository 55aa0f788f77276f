// Stand-in for UnityEngine's graphics types (meshes, materials, textures, renderers, lights, the
// camera, render and quality settings) and UnityEngine.Rendering, written from the callers in src/.
// Plain holders of values: nothing is drawn. The camera is a pinhole for rays and screen points.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum AmbientMode { Skybox, Trilight, Flat }
}

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Cylinder, Cube }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear, Exponential, ExponentialSquared }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }

    public class Mesh : Object
    {
        readonly List<Vector3> vertices_ = new List<Vector3>();
        readonly List<int[]> submallas = new List<int[]>();

        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices => vertices_.ToArray();

        public int subMeshCount
        {
            get => submallas.Count;
            set { while (submallas.Count < value) submallas.Add(new int[0]); while (submallas.Count > value) submallas.RemoveAt(submallas.Count - 1); }
        }

        public void SetVertices(List<Vector3> v) { vertices_.Clear(); vertices_.AddRange(v); }
        /// <summary>
        /// Normals and UVs are dropped, unlike Unity's Mesh, which stores them; only vertices and
        /// triangles can be read back.
        /// </summary>
        public void SetNormals(List<Vector3> n) { }
        public void SetUVs(int channel, List<Vector2> uv) { }
        public void SetTriangles(List<int> triangles, int submesh) => submallas[submesh] = triangles.ToArray();
        public int[] GetTriangles(int submesh) => (int[])submallas[submesh].Clone();
        public void RecalculateBounds() { }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        static Texture2D blanca;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture => blanca ??= new Texture2D(4, 4) { name = "white" };

        /// <summary>
        /// Pixel writes are discarded, where Unity keeps them, and Apply does nothing, so no pixel
        /// data exists on any texture here.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Takes the size from a PNG's header; refuses (false) any bytes that are not a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also decodes JPEG and keeps the pixels; here only width and height
            // are read, big-endian, so bytes 00 00 05 00 at 16–19 give a width of 1280.
            byte[] firma = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < firma.Length; i++) if (data[i] != firma[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
                                    SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, border = border };
    }

    public class Font : Object
    {
        public Font(string name) => this.name = name;
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        /// <summary>A material of the scene's own (the host makes the ones the scene file would hold).</summary>
        public Material(string name) => this.name = name;

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        /// <summary>
        /// Shader values are ignored here and in the property-block calls below, while Unity keeps
        /// them for drawing.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class MaterialPropertyBlock
    {
        public void SetFloat(string name, float value) { }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; }
        public float shadowBias { get; set; }
        public float shadowNormalBias { get; set; }
    }

    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static float shadowDistance { get; set; }
        public static int shadowCascades { get; set; }
        public static int antiAliasing { get; set; }
    }

    /// <summary>A pinhole camera on the 1280×720 <see cref="Screen"/> with a vertical field of view.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Near and far planes start at 0 here, while a new Unity camera has 0.3 and 1000; neither
        /// projection below reads them.
        /// </summary>
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public bool allowMSAA { get; set; }

        float Foco => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) / (Screen.height * 0.5f);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var local = new Vector3((pos.x - Screen.width * 0.5f) * Foco, (pos.y - Screen.height * 0.5f) * Foco, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Pixels from the bottom left, and z the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = MathF.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(Screen.width * 0.5f + local.x / z / Foco, Screen.height * 0.5f + local.y / z / Foco, local.z);
        }
    }
}
