// Stand-ins for UnityEngine's Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Mesh, RenderTexture and Gizmos, and UnityEngine.UI's UIVertex, VertexHelper and BaseMeshEffect: data holders, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    /// <summary>Nothing reads a mesh back, so it keeps nothing it is given.</summary>
    public sealed class Mesh : Object
    {
        public void Clear() { }
        public void SetVertices(List<Vector3> inVertices) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetColors(List<Color> inColors) { }
        public void SetTriangles(List<int> triangles, int submesh) { }
        public void RecalculateBounds() { }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is dropped, where Unity keeps it as the texture's depth-buffer bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        public int currentVertCount { get { return m_Verts.Count; } }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }
        public void AddVert(UIVertex v) { m_Verts.Add(v); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
