/*
 * Drives a SlitherBody without gameplay. Start sets the body's SkipFrameUpdate and builds the
 * points once. While animating, Update regenerates m_PointCount points along the y axis that sway
 * in x as a travelling sine wave, passing them in through SetHead and SetBody. LateUpdate forces
 * full opacity every frame.
 */
using UnityEngine;

public class SlitherPreview : MonoBehaviour {

    public float m_Width = 0.3f;
    public float m_Offset;
    public float m_SwingPeriod = 1.0f;
    public AnimationCurve m_SwingMagnitude;
    public float m_CurveFrequency = 1.0f;
    public int m_PointCount = 10;

    SlitherBody m_SlitherBody;
    Vector2[] m_Points;
    float m_StartTime;
    float m_Delta;
    bool m_Animating;

    void Start() {
        m_SlitherBody = GetComponent<SlitherBody>();
        m_SlitherBody.SkipFrameUpdate = true;
        m_Points = new Vector2[m_PointCount];
        m_StartTime = Time.time;
        UpdateBody();
    }

    void Update() {
        if (m_Animating) {
            UpdateBody();
        }
    }

    void LateUpdate() {
        m_SlitherBody.m_Opacity = 1f;
    }

    void UpdateBody() {
        m_Delta = (Time.time - m_StartTime);
        float totalDist = 0.0f;
        for (int i = 0; i < m_PointCount; i++) {
            Vector2 pos = new Vector2();
            var y = i * m_Width;
            var swingMagnitudeTime = ((float)i) / m_PointCount;
            // Points are m_Width apart in y. The x phase is y * m_CurveFrequency plus elapsed time
            // times 2π times m_SwingPeriod, so m_SwingPeriod acts as cycles per second. The
            // amplitude comes from the curve sampled at i / m_PointCount, in [0,1).
            pos.x = Mathf.Sin(y * m_CurveFrequency + m_Delta * m_SwingPeriod * 2 * 3.14f) * m_SwingMagnitude.Evaluate(swingMagnitudeTime) * m_Width;
            pos.y = y + m_Offset;
            m_Points[i] = pos;
            if (i > 0) {
                // The summed polyline length is passed to SetHead as the body length.
                totalDist += Vector2.Distance(pos, m_Points[i - 1]);
            }
        }
        m_SlitherBody.SetHead(m_Width, totalDist, m_Points[0], Vector2.zero, m_SlitherBody.m_SkinID, false, false);
        m_SlitherBody.SetBody(m_Points);
    }

    void ResetBody() {
        // Restarts the wave from phase zero, doing nothing if it was already restarted at this
        // time.
        if (Time.time != m_StartTime) {
            m_StartTime = Time.time;
            UpdateBody();
        }
    }

    public void SetSkinID(int skinID) {
        if (m_SlitherBody.m_SkinID != skinID) {
            m_SlitherBody.m_SkinID = skinID;
            m_SlitherBody.ForceUpdateMesh();
        }
    }

    public void SetAnimating(bool animating) {
        if (m_Animating != animating) {
            // Any change, whether starting or stopping, restarts the wave.
            ResetBody();
        }
        m_Animating = animating;
    }
}
