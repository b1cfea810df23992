/*
 * Rebuilds a snake's shadow, skin and glow meshes from its body points, one quad per node, each
 * time the base class calls UpdateMeshes; the first such call is skipped. UpdateSkinArray first
 * picks per-node skin and glow texture indices from the skin table entry. UpdateMeshes then walks
 * the nodes from tail to head, culls those outside the enlarged camera box and appends geometry
 * into static lists shared by every instance, which SetMesh copies into the two Mesh objects.
 * Vertex z holds shadow opacity, packed light or glow intensity, and UV quads are cached per
 * texture type and index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class SlitherNodeBody : SlitherBody {

    const int InitCapacity = 500;

    int m_ShadowIndex;
    bool m_HasHeadTexture;
    bool m_SkipFirstUpdate = true;

    protected override void UpdateMeshes(Mesh mesh, Mesh glowMesh) {
        if (m_SkipFirstUpdate) {
            m_SkipFirstUpdate = false;
            return;
        }
        // Must run before UpdateMeshes, which indexes m_SkinIndices and m_GlowIndices by node and
        // reads m_HasHeadTexture and m_ShadowIndex set here.
        UpdateSkinArray();
        UpdateMeshes();
        SetMesh(mesh, m_Vertices, m_SkinUVs, m_Triangles);
        SetMesh(glowMesh, m_GlowPositions, m_GlowUVs, m_GlowTriangles);
    }

    void SetMesh(Mesh mesh, List<Vector3> positions, List<Vector2> uvs, List<int> triangles) {
        // Clearing first stops the old triangle indices from pointing past a shorter vertex list
        // while the new data is assigned.
        mesh.Clear();
        mesh.SetVertices(positions);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
    }

    /// <summary>
    /// Yields a group index, returning index i m_Sizes[i] times before moving to the next and
    /// wrapping to 0 after the last. For sizes {2,1}, Next returns 0,0,1,0,0,1 and so on. Only one
    /// step is taken per call, so a group of size 0 reached by advancing is still returned once.
    /// </summary>
    struct CountArray {
        int m_Index;
        int m_Count;
        int[] m_Sizes;

        public void Begin(int[] sizes) {
            m_Sizes = sizes;
            m_Index = 0;
            m_Count = 0;
        }

        public int Next() {
            if (m_Count >= m_Sizes[m_Index]) {
                m_Index = (m_Index + 1) % m_Sizes.Length;
                m_Count = 0;
            }
            m_Count++;
            return m_Index;
        }
    }

    /// <summary>
    /// These scratch buffers are shared by all instances, so each build clears them first and the
    /// data is good only until the next build. SetMesh copies it into the Mesh right away.
    /// </summary>
    static List<Vector3> m_Vertices = new List<Vector3>(InitCapacity);
    static List<Vector3> m_GlowPositions = new List<Vector3>(InitCapacity);
    static List<Vector2> m_SkinUVs = new List<Vector2>(InitCapacity);
    static List<Vector2> m_GlowUVs = new List<Vector2>(InitCapacity);
    static List<int> m_Triangles = new List<int>(InitCapacity);
    static List<int> m_GlowTriangles = new List<int>(InitCapacity);
    static List<int> m_SkinIndices = new List<int>(InitCapacity);
    static List<int> m_GlowIndices = new List<int>(InitCapacity);

    void UpdateMeshes() {
        m_Vertices.Clear();
        m_SkinUVs.Clear();
        m_Triangles.Clear();
        m_GlowPositions.Clear();
        m_GlowUVs.Clear();
        m_GlowTriangles.Clear();
        // Nodes outside the camera's world box get no geometry. The box is enlarged by the glow
        // half width so that quads overlapping the edge still appear.
        AABB area = PlayerCamera.Inst.WorldAABB;
        float quadTexHalfSize = 0.5f * Width;
        List<Vector2> coreNodes = Points;
        float mainOpacity = Mathf.Clamp(m_Opacity, 0.0f, 0.999f);
        float shadowWidth = (1.0f + m_ShadowWidth) * quadTexHalfSize;
        float shadowOpacity = mainOpacity * Mathf.Clamp01(m_ShadowOpacity);
        Vector2[] shadowUVs = AcquireCacheUVs(GameSettings.TexType.Skin, m_ShadowIndex);
        float glowWidth = (1.0f + m_GlowWidth) * quadTexHalfSize;
        float baseGlowIntensity = m_Opacity * m_GlowOpacity;
        // When the skin has a head sprite, the loop stops before node 0, so the head node gets no
        // quad here.
        int root = m_HasHeadTexture ? 1 : 0;
        area.Enlarge(glowWidth);
        // Walking from the last node to the first appends tail quads first, so head-side quads
        // come later in the index lists.
        for (int index = coreNodes.Count - 1; index >= root; index--) {
            Vector2 coreNode = coreNodes[index];
            if (!area.Contains(coreNode)) {
                continue;
            }
            // Each quad faces along the segment from the previous, head-side node to this one.
            // Node 0 has no predecessor, so it uses the head transform's down vector.
            // perpDistOffset is dir turned 90 degrees in the XY plane.
            Vector2 dir = index == 0 ? -(Vector2)m_Head.up : (coreNodes[index] - coreNodes[index - 1]).normalized;
            Vector2 perpDistOffset = Vector3.Cross(Vector3.back, dir).normalized;
            // pos1 and pos2 are the corners on the forward side and pos3 and pos4 the back ones,
            // giving a square of side Width centred on the node.
            Vector2 pos1 = coreNodes[index] + perpDistOffset * quadTexHalfSize + dir * quadTexHalfSize;
            Vector2 pos2 = coreNodes[index] - perpDistOffset * quadTexHalfSize + dir * quadTexHalfSize;
            Vector2 pos3 = coreNodes[index] + perpDistOffset * quadTexHalfSize - dir * quadTexHalfSize;
            Vector2 pos4 = coreNodes[index] - perpDistOffset * quadTexHalfSize - dir * quadTexHalfSize;
            int vertexOffset = m_Vertices.Count;
            // This phase coordinate grows linearly with node index; the front corners use it plus
            // Width, so light varies along each quad.
            float lightIndex = index * this.m_DensityInterval * Width;
            // The shadow quad comes first: an axis-aligned square of half size shadowWidth around
            // the node. Its corners (+,+), (-,+), (+,-), (-,-) match the cached UV corners (1,1),
            // (0,1), (1,0), (0,0) and AddTriangle's winding. Each visible node thus adds 8
            // vertices and two quads to m_Triangles.
            m_Vertices.Add(new Vector3(coreNode.x + shadowWidth, coreNode.y + shadowWidth, shadowOpacity));
            m_Vertices.Add(new Vector3(coreNode.x - shadowWidth, coreNode.y + shadowWidth, shadowOpacity));
            m_Vertices.Add(new Vector3(coreNode.x + shadowWidth, coreNode.y - shadowWidth, shadowOpacity));
            m_Vertices.Add(new Vector3(coreNode.x - shadowWidth, coreNode.y - shadowWidth, shadowOpacity));
            m_SkinUVs.AddRange(shadowUVs);
            AddTriangle(m_Triangles, vertexOffset);
            float frontLight = PackLight(m_LightParams, lightIndex + Width, mainOpacity);
            float backLight = PackLight(m_LightParams, lightIndex, mainOpacity);
            m_Vertices.Add(MathUtility.ExpandZ(pos1, frontLight));
            m_Vertices.Add(MathUtility.ExpandZ(pos2, frontLight));
            m_Vertices.Add(MathUtility.ExpandZ(pos3, backLight));
            m_Vertices.Add(MathUtility.ExpandZ(pos4, backLight));
            m_SkinUVs.AddRange(AcquireCacheUVs(GameSettings.TexType.Skin, m_SkinIndices[index]));
            AddTriangle(m_Triangles, vertexOffset + 4);
            if (baseGlowIntensity > 0) {
                float glowPhase = -m_GlowParams.y * Time.time;
                // A sine wave travels along the body over time: x sets the spatial frequency, y
                // the speed, z the amplitude and w the offset. Nodes where the result is not
                // positive add no glow quad.
                float glowIntensity = baseGlowIntensity * (Mathf.Sin(lightIndex * m_GlowParams.x + glowPhase) * m_GlowParams.z + m_GlowParams.w);
                if (glowIntensity > 0) {
                    int glowOffset = m_GlowPositions.Count;
                    pos1 = coreNodes[index] + perpDistOffset * glowWidth + dir * glowWidth;
                    pos2 = coreNodes[index] - perpDistOffset * glowWidth + dir * glowWidth;
                    pos3 = coreNodes[index] + perpDistOffset * glowWidth - dir * glowWidth;
                    pos4 = coreNodes[index] - perpDistOffset * glowWidth - dir * glowWidth;
                    m_GlowPositions.Add(MathUtility.ExpandZ(pos1, glowIntensity));
                    m_GlowPositions.Add(MathUtility.ExpandZ(pos2, glowIntensity));
                    m_GlowPositions.Add(MathUtility.ExpandZ(pos3, glowIntensity));
                    m_GlowPositions.Add(MathUtility.ExpandZ(pos4, glowIntensity));
                    m_GlowUVs.AddRange(AcquireCacheUVs(GameSettings.TexType.Glow, m_GlowIndices[index]));
                    AddTriangle(m_GlowTriangles, glowOffset);
                }
            }
        }
        // Quads arrive alternating shadow and skin per node. For 3 nodes, S0 K0 S1 K1 S2 K2
        // becomes S0 S1 K0 S2 K1 K2, so each node's shadow precedes the skin of the node before
        // it.
        OrderShadowQuad(m_Triangles);
    }

    /// <summary>
    /// Without a table entry, every node uses index 0 for skin and glow, and the shadow and
    /// head-texture fields keep their previous values.
    /// </summary>
    void UpdateSkinArray() {
        m_SkinIndices.Clear();
        m_GlowIndices.Clear();
        List<Vector2> nodes = Points;
        var skinItem = LocalResources.SkinTable.Find(m_SkinID);
        if (skinItem == null) {
            var zeros = Enumerable.Repeat<int>(0, nodes.Count);
            m_SkinIndices.AddRange(zeros);
            m_GlowIndices.AddRange(zeros);
        } else {
            CountArray skinIterator = new CountArray();
            CountArray glowIterator = new CountArray();
            m_ShadowIndex = skinItem.ShadowIndex;
            m_HasHeadTexture = !string.IsNullOrEmpty(skinItem.HeadSpritePath);
            skinIterator.Begin(skinItem.SkinCountArray);
            glowIterator.Begin(skinItem.GlowCountArray);
            // Glow indices cycle through GlowIndexArray for every node. Skin indices cycle through
            // SkinIndexArray, except at node 0 and the last node, which don't advance the skin
            // iterator. Node 0 takes HeadIndex when it is set, or 0 if there is only a head
            // sprite, and the last node takes TailIndex when set. HeadIndex wins over the head
            // sprite, and with a single node the head rules win over the tail.
            for (int i = 0; i < nodes.Count; i++) {
                int glowIndex = skinItem.GlowIndexArray[glowIterator.Next()];
                int skinIndex = 0;
                if (skinItem.HeadIndex >= 0 && i == 0) {
                    skinIndex = skinItem.HeadIndex;
                } else if (m_HasHeadTexture && i == 0) {
                    skinIndex = 0;
                } else if (skinItem.TailIndex >= 0 && i == nodes.Count - 1) {
                    skinIndex = skinItem.TailIndex;
                } else {
                    skinIndex = skinItem.SkinIndexArray[skinIterator.Next()];
                }
                m_SkinIndices.Add(skinIndex);
                m_GlowIndices.Add(glowIndex);
            }
        }
    }

    static Dictionary<int, Vector2[]>[] m_CacheUVs;

    Vector2[] AcquireCacheUVs(GameSettings.TexType texType, int index) {
        if (m_CacheUVs == null) {
            // There is one table per TexType, indexed by (int)texType, so only types with values 0
            // and 1 fit.
            m_CacheUVs = new Dictionary<int, Vector2[]>[2];
            m_CacheUVs[0] = new Dictionary<int, Vector2[]>();
            m_CacheUVs[1] = new Dictionary<int, Vector2[]>();
        }
        var uvTable = m_CacheUVs[(int)texType];
        if (!uvTable.ContainsKey(index)) {
            // The corner order must match the vertex order used in UpdateMeshes and AddTriangle.
            var uvs = new Vector2[4];
            {
                uvs[0] = GameSettings.Inst.TransformUV(texType, index, new Vector2(1, 1));
                uvs[1] = GameSettings.Inst.TransformUV(texType, index, new Vector2(0, 1));
                uvs[2] = GameSettings.Inst.TransformUV(texType, index, new Vector2(1, 0));
                uvs[3] = GameSettings.Inst.TransformUV(texType, index, new Vector2(0, 0));
            }
            uvTable.Add(index, uvs);
        }
        // The same array is returned on every call, and AddRange copies its elements into the UV
        // lists.
        return uvTable[index];
    }

    float PackLight(Vector3 lightParams, float theta, float opacity) {
        // Maps the sine of theta into [0,1], using y as both amplitude and offset, quantises it to
        // an integer from 0 to 100 and adds the opacity. UpdateMeshes keeps opacity below 1, so
        // the integer part carries light and the fraction carries opacity. For example, sin = 0.5
        // and y = 0.5 give 0.75, which packs to 75 + 0.75 = 75.75.
        var lightParamsIndexRaw = Mathf.Clamp01(Mathf.Sin(theta * lightParams.x + lightParams.z) * lightParams.y + lightParams.y);
        return Mathf.Floor(lightParamsIndexRaw * 100) + opacity;
    }

    /// <summary>
    /// Triangles (0,2,1) and (1,2,3) over four consecutive vertices form one quad with the same
    /// winding every time.
    /// </summary>
    void AddTriangle(List<int> list, int offset) {
        list.Add(0 + offset);
        list.Add(2 + offset);
        list.Add(1 + offset);

        list.Add(1 + offset);
        list.Add(2 + offset);
        list.Add(3 + offset);
    }

    void OrderShadowQuad(List<int> triangles) {
        // Each quad is two triangles, or six indices; the loop swaps quads 1↔2, 3↔4 and so on,
        // stopping before the last quad.
        int quadCount = triangles.Count / (2 * 3);
        for (int i = 1; i < quadCount - 1; i += 2) {
            SwapQuad(triangles, i, i + 1);
        }
    }

    void SwapQuad(List<int> triangles, int a, int b) {
        a *= 2 * 3;
        b *= 2 * 3;
        MathUtility.ListSwap(triangles, a, b);
        MathUtility.ListSwap(triangles, a + 1, b + 1);
        MathUtility.ListSwap(triangles, a + 2, b + 2);
        MathUtility.ListSwap(triangles, a + 3, b + 3);
        MathUtility.ListSwap(triangles, a + 4, b + 4);
        MathUtility.ListSwap(triangles, a + 5, b + 5);
    }
}
