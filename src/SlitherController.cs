/*
 * Turns a steering direction and an accelerate flag into the body's target velocity each frame.
 * Both values are set from outside through the virtual setters. Awake caches the sibling Slither
 * and SlitherBody, and Start seeds the target direction from the body's current velocity. Update
 * does nothing once the body is dead; otherwise it ramps the speed and rotates the heading toward
 * the target at a turn rate chosen from score and speed.
 */
using UnityEngine;

public class SlitherController : MonoBehaviour {

    public float m_LinearSpeedNormal = 2.0f;
    public float m_LinearSpeedFast = 5.0f;
    public float m_LinearAccelartion = 3.0f;
    public AnimationCurve m_RotationFactorNormal;
    public AnimationCurve m_RotationFactorFast;

    Slither m_Slither;
    protected SlitherBody m_Body;
    Vector2 m_TargetDirection;
    bool m_Accelarating;
    float m_Speed;

    protected void Awake() {
        m_Slither = GetComponent<Slither>();
        m_Body = GetComponent<SlitherBody>();
    }

    protected void Start() {
        m_TargetDirection = m_Body.TargetSpeed.normalized;
    }

    protected void Update() {
        if (m_Body.IsDead) { return; }
        UpdateSpeed();
    }

    void UpdateSpeed() {
        // Speed ramps by m_LinearAccelartion per second toward the fast limit while accelerating,
        // and back down otherwise, and the clamp keeps it within [normal, fast]. With the defaults
        // 2, 5 and 3, holding accelerate takes one second to go from 2 to 5.
        if (GetAccelarating()) {
            m_Speed += Time.deltaTime * m_LinearAccelartion;
        } else {
            m_Speed -= Time.deltaTime * m_LinearAccelartion;
        }
        m_Speed = Mathf.Clamp(m_Speed, m_LinearSpeedNormal, m_LinearSpeedFast);

        float score = m_Slither.IntScore / InGameScene.Inst.m_ScoreScale;
        // This is 0 at normal speed and 1 at fast speed; it blends the two turn-rate curves, both
        // sampled at the score scaled by the scene's m_ScoreScale.
        float normlizedSpeed = (m_Speed - m_LinearSpeedNormal) / (m_LinearSpeedFast - m_LinearSpeedNormal);
        float angVel = Mathf.Lerp(m_RotationFactorNormal.Evaluate(score), m_RotationFactorFast.Evaluate(score), normlizedSpeed);

        // The turn rate is divided by the body's MoveGain. RotateTowards caps each step at
        // angSpeed * deltaTime radians, and with a max magnitude delta of 0 it keeps the unit
        // length, so the new velocity's magnitude is exactly m_Speed.
        float angSpeed = angVel / m_Body.MoveGain;
        Vector2 currentDir = m_Body.TargetSpeed.normalized;

        Vector3 newDir = Vector3.RotateTowards(currentDir, GetTargetDirection(), angSpeed * Time.deltaTime, 0.0f);
        m_Body.TargetSpeed = newDir * m_Speed;

        m_Body.IsAccelarating = GetAccelarating();
    }

    /// <summary>
    /// UpdateSpeed reads direction and acceleration only through these virtual getters, so an
    /// override changes what drives the snake.
    /// </summary>
    public virtual void SetTargetDirection(Vector2 targetDirection) {
        m_TargetDirection = targetDirection;
    }

    public virtual void SetAccelarating(bool accelarating) {
        m_Accelarating = accelarating;
    }

    public virtual Vector2 GetTargetDirection() {
        return m_TargetDirection;
    }

    public virtual bool GetAccelarating() {
        return m_Accelarating;
    }

    public SlitherBody Body {
        get {
            return m_Body;
        }
    }

    public Slither Slither {
        get {
            return m_Slither;
        }
    }
}
