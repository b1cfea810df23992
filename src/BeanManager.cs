/*
 * Keeps the client-side set of collectible beans in a spatial container and draws them all as one
 * mesh of quads rebuilt every frame. Network messages add beans (AddBean, Refresh), recolor them
 * for a slither (UpdateBean) or mark them devoured (DevoureBean). Update then animates each bean,
 * either circling around its server position or flying into the devouring body while shrinking. A
 * bean leaves the container only when its scale drops below zero, and only then is the target body
 * told through OnDevoured. Devoured ids are remembered in a set so later Refresh calls do not
 * re-add them until Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BeanManager : MonoBehaviour
{
    /// <summary>
    /// Per-bean render and animation state; ID and Position come from the server info id and the
    /// animated pos, so the spatial container can look the bean up and place it.
    /// </summary>
    public class Bean : SpatialBased
    {
        public GameMessages.BeanInfo info;
        /// <summary>
        /// Drawn position; info.pos stays the anchor that circling is measured from, while a
        /// devoured bean moves pos itself.
        /// </summary>
        public Vector2 pos;
        public Color color;
        public float bornTime;
        public float devouredTime;
        public float lightBlinkPhase;
        public float circlingRadius;
        public float circlingPeriod;
        public float circlingPhase;
        public float devouredDistance;
        public bool devoured;
        public bool kill;
        public SlitherBody devouredTarget;

        public override uint ID { get { return info.id; } }
        public override Vector2 Position { get { return pos; } }
    }

    public float m_BeanRadius = 0.2f;
    public float m_LightBlinkMagnitude = 0.2f;
    public float m_LightBlinkPeriod = 1f;
    public float m_LightBlinkSlitherTiling = 1f;
    public float m_StartScaleTweenDuration = 0.4f;
    public AnimationCurve m_DevouredSpeed;
    public AnimationCurve m_DevouredSpeedKill;
    public AnimationCurve m_DevouredScale;
    public AnimationCurve m_DevouredScaleKill;
    public float m_MaxDevouredDistance = 2.5f;
    public AnimationCurve m_ValueScale;
    public Vector2 m_DevouredCenterOffset = new Vector2(1f, 0f);
    public AnimationCurve m_RandomCircleRadius;
    public AnimationCurve m_RandomCirclePeriod;

    private MeshFilter m_MeshFilter;
    private Mesh m_Mesh;
    private SpatialItemContainer<Bean> m_SpatialBeans = new SpatialItemContainer<Bean>();
    private List<Vector3> m_Vertices = new List<Vector3>();
    private List<Vector2> m_UVs = new List<Vector2>();
    private List<Color> m_Colors = new List<Color>();
    private List<int> m_Indices = new List<int>();
    /// <summary>
    /// Ids handed to DevoureBean; only Clear empties it, so Refresh will not re-add these even if
    /// the server lists them again.
    /// </summary>
    private HashSet<uint> m_DevouredBeanIDs = new HashSet<uint>();
    /// <summary>
    /// One random color per skin id, created on first request and reused for every later bean of
    /// that skin.
    /// </summary>
    private Dictionary<int, Color> m_SkinColors = new Dictionary<int, Color>();

    public static BeanManager Inst;

    void Awake()
    {
        m_MeshFilter = GetComponent<MeshFilter>();
        m_Mesh = new Mesh();
        m_Mesh.name = name;
        m_MeshFilter.mesh = m_Mesh;
        Inst = this;
    }

    /// <summary>
    /// Runs on each AddBean but sets up the container only once; a map radius at or below 0.01
    /// selects a fixed extent of 1e6 instead of one based on the radius.
    /// </summary>
    void Initialize()
    {
        if (!m_SpatialBeans.m_Initialized)
        {
            if (InGameScene.Inst.MapRadius <= 0.01f)
                m_SpatialBeans.Initialize(-Vector2.one * 1e6f, Vector2.one * 1e6f, 8, 8);
            else
                m_SpatialBeans.Initialize(Vector2.zero, Vector2.one * InGameScene.Inst.MapRadius * 2f, 8, 8);
        }
    }

    public void AddBean(GameMessages.BeanInfo msg)
    {
        Initialize();
        Bean bean = new Bean();
        bean.info = msg;
        // bornTime drives the grow-in tween and also the blink and circling clocks.
        bean.bornTime = Time.time;
        bean.lightBlinkPhase = UnityEngine.Random.Range(0f, 1f);
        bean.circlingPhase = UnityEngine.Random.Range(0f, 1f);
        // Radius and period come from designer curves sampled at a random point, so their spread
        // follows the curve shapes.
        bean.circlingRadius = m_RandomCircleRadius.Evaluate(UnityEngine.Random.Range(0f, 1f));
        bean.circlingPeriod = m_RandomCirclePeriod.Evaluate(UnityEngine.Random.Range(0f, 1f));
        bean.color = RandomInitialColor();
        bean.pos = msg.pos;
        m_SpatialBeans.Add(bean);
    }

    public void UpdateBean(GameMessages.BeanFromSlitherInfo msg)
    {
        for (int i = 0; i < msg.beanIDs.Length; ++i)
        {
            uint id = msg.beanIDs[i];
            var bean = m_SpatialBeans.Find(id);
            if (bean != null)
            {
                // Zero radius stops circling, so the bean rests on info.pos.
                bean.circlingRadius = 0f;
                bean.color = GetSkinColor(msg.skinID);
                // Phase offset proportional to the id, so beans with neighboring ids blink in
                // sequence rather than together.
                bean.lightBlinkPhase = -id * m_LightBlinkSlitherTiling;
            }
        }
    }

    /// <summary>
    /// Ignores unknown or already devoured ids, so a repeated devour message keeps the first target
    /// and start time. devouredDistance is the starting gap to the head and later normalizes the
    /// shrink curve.
    /// </summary>
    public void DevoureBean(uint id, SlitherBody body, bool kill)
    {
        var bean = m_SpatialBeans.Find(id);
        if (bean != null && !bean.devoured)
        {
            bean.devoured = true;
            bean.kill = kill;
            bean.devouredTime = Time.time;
            bean.devouredTarget = body;
            bean.devouredDistance = body != null ? Vector2.Distance(bean.pos, body.m_Head.position) : 0f;
            m_DevouredBeanIDs.Add(id);
        }
    }

    /// <summary>
    /// Beans missing from the new list fade out in place, and listed ids that are neither in
    /// m_DevouredBeanIDs nor shown undevoured are added.
    /// </summary>
    public void Refresh(GameMessages.BeanInfo[] newBeans)
    {
        for (var node = m_SpatialBeans.All().First; node != null; node = node.Next)
        {
            var bean = node.Value;
            uint id = bean.info.id;
            // Marked devoured with no target, which makes DevouredMove fade it out in place over
            // m_StartScaleTweenDuration.
            if (!bean.devoured && !ContainesBeanID(newBeans, id))
            {
                bean.devoured = true;
                bean.kill = false;
                bean.devouredTime = Time.time;
                bean.devouredTarget = null;
                bean.devouredDistance = 0f;
            }
        }
        for (int i = 0; i < newBeans.Length; ++i)
        {
            // A bean still shown and not devoured is kept as it is.
            var shown = m_SpatialBeans.Find(newBeans[i].id);
            if (!m_DevouredBeanIDs.Contains(newBeans[i].id) && (shown == null || shown.devoured))
                AddBean(newBeans[i]);
        }
    }

    /// <summary>
    /// Returns beans from the range query that are not devoured and whose direction from center,
    /// dotted with velocity, is at least productMin. Velocity is not normalized, so the threshold
    /// scales with speed: with velocity (2,0) and productMin 1, a bean straight ahead gives 2 and
    /// is kept, one at 90 degrees gives 0 and is dropped.
    /// </summary>
    public List<Bean> FindOverlapBeans(Vector2 center, Vector2 velocity, float radius, float productMin)
    {
        var beans = m_SpatialBeans.FindInRange(center, radius);
        // The index advances only when nothing is removed, so the list is filtered in place.
        for (int i = 0; i < beans.Count; )
        {
            var dir = (beans[i].pos - center).normalized;
            float product = Vector2.Dot(dir, velocity);
            if (beans[i].devoured || product < productMin)
                beans.RemoveAt(i);
            else
                ++i;
        }
        return beans;
    }

    public void Clear()
    {
        m_SpatialBeans.Clear();
        m_DevouredBeanIDs.Clear();
    }

    public int Count { get { return m_SpatialBeans.Count; } }

    bool ContainesBeanID(GameMessages.BeanInfo[] beans, uint id)
    {
        for (int i = 0; i < beans.Length; ++i)
        {
            if (beans[i].id == id)
                return true;
        }
        return false;
    }

    Color GetSkinColor(int skinID)
    {
        if (m_SkinColors.ContainsKey(skinID))
            return m_SkinColors[skinID];
        
        var color = RandomInitialColor();
        m_SkinColors.Add(skinID, color);
        return color;
    }

    void Update()
    {
        // Camera box grown by a margin so beans partly off screen are still drawn.
        var range = PlayerCamera.Inst.WorldAABB;
        range.Enlarge(1f + m_BeanRadius * 2f);

        m_Vertices.Clear();
        m_UVs.Clear();
        m_Colors.Clear();
        m_Indices.Clear();
        for (var node = m_SpatialBeans.All().First; node != null; )
        {
            var bean = node.Value;
            // Grow-in tween from 0 to 1 over m_StartScaleTweenDuration, times a size taken from
            // the bean value curve.
            float scale = Mathf.Clamp01((Time.time - bean.bornTime) / m_StartScaleTweenDuration) * m_ValueScale.Evaluate(bean.info.value);
            // Advanced before the bean may be removed below, so the walk still has the next node.
            node = node.Next;

            if (bean.devoured)
                scale *= DevouredMove(bean);
            else
                LocalCircling(bean);

            if (range.Contains(bean.pos) && scale > 0f)
            {
                float lightTime = Time.time - bean.bornTime;
                // Alpha pulses between 1 - 2*magnitude and 1, times scale; with magnitude 0.2 that
                // is 0.6 to 1.0. 6.28 makes one full turn per m_LightBlinkPeriod.
                var blinkScale = ((Mathf.Sin(6.28f * (lightTime / m_LightBlinkPeriod + bean.lightBlinkPhase)) * m_LightBlinkMagnitude) + 1f - m_LightBlinkMagnitude) * scale;
                var clr = new Color(bean.color.r, bean.color.g, bean.color.b, blinkScale);
                AddQuad(bean.pos, m_BeanRadius * scale, clr, m_Indices);
            }
            // Negative scale is the removal signal from DevouredMove; a scale of exactly zero is
            // only hidden.
            if (scale < 0f)
            {
                if (bean.devouredTarget != null)
                    bean.devouredTarget.OnDevoured(bean);

                m_SpatialBeans.Remove(bean.ID);
            }
        }
        // All four lists are uploaded together; the indices refer to vertices added in this same
        // frame.
        m_Mesh.Clear();
        m_Mesh.SetVertices(m_Vertices);
        m_Mesh.SetColors(m_Colors);
        m_Mesh.SetUVs(0, m_UVs);
        m_Mesh.SetTriangles(m_Indices, 0);
        m_Mesh.RecalculateBounds();
    }

    /// <summary>
    /// Appends an axis-aligned square of half-size radius: four vertices sharing one color, UVs
    /// covering the full texture, and triangles (0,1,3) and (1,2,3).
    /// </summary>
    void AddQuad(Vector3 center, float radius, Color clr, List<int> indices)
    {
        int index = m_Vertices.Count;
        m_Vertices.Add(center + new Vector3(-radius, -radius, 0f));
        m_Vertices.Add(center + new Vector3(-radius, radius, 0f));
        m_Vertices.Add(center + new Vector3(radius, radius, 0f));
        m_Vertices.Add(center + new Vector3(radius, -radius, 0f));

        m_Colors.Add(clr);
        m_Colors.Add(clr);
        m_Colors.Add(clr);
        m_Colors.Add(clr);

        m_UVs.Add(new Vector2(0, 0));
        m_UVs.Add(new Vector2(0, 1));
        m_UVs.Add(new Vector2(1, 1));
        m_UVs.Add(new Vector2(1, 0));

        indices.Add(index); indices.Add(index + 1); indices.Add(index + 3);
        indices.Add(index + 1); indices.Add(index + 2); indices.Add(index + 3);
    }

    /// <summary>
    /// Returns the scale factor for a devoured bean and moves it. Without a target it fades from 1
    /// to below 0 over m_StartScaleTweenDuration, after which Update removes it. With a target, -1
    /// means remove now: the bean is farther than m_MaxDevouredDistance from the devour center, or
    /// close enough to arrive within two frames of travel.
    /// </summary>
    float DevouredMove(Bean bean)
    {
        if (bean.devouredTarget == null)
            return Mathf.Min(1f, 1f - (Time.time - bean.devouredTime) / m_StartScaleTweenDuration);

        var body = bean.devouredTarget;
        var center = (Vector2)body.GetDevouredCenter();
        var dir = center - bean.pos;
        float distance = dir.magnitude;
        if (distance > m_MaxDevouredDistance)
            return -1f;

        dir /= distance;
        float product = Mathf.Max(Vector2.Dot(dir, body.m_Head.up), 0f);
        float movedTime = Time.time - bean.devouredTime;
        var curve = bean.kill ? m_DevouredSpeedKill : m_DevouredSpeed;
        // Speed along the direction is the curve value at elapsed time plus half the body's speed,
        // plus the body's own velocity weighted by how closely the direction matches the head's up
        // axis, so the bean keeps pace with a moving body.
        var moveSpeed = (curve.Evaluate(movedTime) + body.TargetSpeed.magnitude * 0.5f) * dir + body.TargetSpeed * product;
        bean.pos += moveSpeed * Time.deltaTime;
        if (distance < moveSpeed.magnitude * Time.deltaTime * 2f)
            return -1f;

        // Shrink follows the remaining fraction of the start distance; halfway in, the curve is
        // sampled at 0.5.
        return (bean.kill ? m_DevouredScaleKill : m_DevouredScale).Evaluate(Mathf.Clamp01(distance / bean.devouredDistance));
    }

    /// <summary>
    /// Places the bean on a circle around info.pos; with period 2 and phase 0, half a second gives
    /// a quarter turn, so x is the radius and y is about 0.
    /// </summary>
    void LocalCircling(Bean bean)
    {
        float phase = 6.28f * ((Time.time - bean.bornTime) / bean.circlingPeriod + bean.circlingPhase);
        float x = bean.circlingRadius * Mathf.Sin(phase);
        float y = bean.circlingRadius * Mathf.Cos(phase);
        bean.pos = bean.info.pos + new Vector2(x, y);
    }

    Color RandomInitialColor()
    {
        Color color;
        // Any hue, saturation 0.3 to 1, full value.
        color = UnityEngine.Random.ColorHSV(0, 1, 0.3f, 1, 1, 1);
        color.a = 1;
        return color;
    }

    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            for (var node = m_SpatialBeans.All().First; node != null; node = node.Next)
                Gizmos.DrawWireSphere(node.Value.pos, m_BeanRadius);
        }
    }
}
