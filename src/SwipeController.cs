/*
 * Turns pointer drags on a UI area into the player's steering direction and draws a virtual
 * joystick, a swiper base with a handle, plus an optional arrow. Update shows the container only
 * while a player controller exists outside witness mode, and calls UpdateInput while pressed or on
 * release. The first input places the origin behind the touch, against the current heading, and
 * later frames measure the drag from it. The active Params entry comes from GameSettings, which
 * also mirrors the idle swiper horizontally when HandStatus is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class SwipeController : UIPointerBehaviour {
    /// <summary>
    /// These are per-style tuning values; radii are fractions of the longer screen side, and
    /// GameSettings.SwiperType picks the entry.
    /// </summary>
    [Serializable]
    public class Params {
        public bool m_FixPosition;
        public float m_RadiusLimit = 0.1f;
        public float m_InitRadius = 0.05f;

        public bool m_ShowArrow;
        public float m_ArrowSensitivity = 0.07f;
        public float m_ArrowMinFactor = 1f;

        public Vector2 m_DefaultSwiperOffset;
        public float m_TweenSwiperDuration = 0.3f;

        public float m_TweenArrowDuration = 0.1f;

        public bool m_HideSwiperOnUp = true;
        public bool m_ShowSwiper = true;
    }

    public GameObject m_Container;

    public RectTransform m_Arrow;
    public RectTransform m_Swiper;
    public RectTransform m_SwiperHandle;

    public int m_CurrentConfigIndex;
    public List<Params> m_Configs;

    RectTransform m_RectTransform;
    State m_State;
    Vector2 m_Origin;
    Rect m_Area;
    CanvasGroup m_SwiperCanvasGroup;
    Animator m_ArrowAnimator;
    Vector2 m_SwiperTargetAnchor;

    void Awake() {
        m_ArrowAnimator = m_Arrow.GetComponent<Animator>();
        m_SwiperCanvasGroup = m_Swiper.GetComponent<CanvasGroup>();
        m_RectTransform = GetComponent<RectTransform>();
    }

    void Start() {
        ResetState();
        UpdateSetting();
        if (GameSettings.Inst != null) {
            GameSettings.Inst.OnSwiperChanged += UpdateSetting;
            GameSettings.Inst.OnHandStatusChanged += UpdateSetting;
        }
    }

    void OnDestroy() {
        if (GameSettings.Inst != null) {
            GameSettings.Inst.OnSwiperChanged -= UpdateSetting;
            GameSettings.Inst.OnHandStatusChanged -= UpdateSetting;
        }
    }

    enum State {
        None,
        Moving,
    }

    void UpdateInput() {
        var cfg = m_Configs[m_CurrentConfigIndex];
        Vector2 current = Destination;
        Vector2 diff = Vector2.zero;
        // This is the larger screen side; radii in Params are fractions of it.
        int longSide = Mathf.Max(Screen.width, Screen.height);
        m_Area = m_RectTransform.rect;
        switch (m_State) {
            case State.None:
                m_State = State.Moving;
                Vector2 direction = PlayerController.Inst.GetTargetDirection();
                var theta = Mathf.Atan2(direction.y, direction.x);
                // The origin is placed m_InitRadius * longSide behind the touch along the current
                // heading, so the first diff points the way the snake already moves. On a
                // 1920x1080 screen with the default 0.05, that is 96 pixels.
                m_Origin.x = current.x - cfg.m_InitRadius * longSide * Mathf.Cos(theta);
                m_Origin.y = current.y - cfg.m_InitRadius * longSide * Mathf.Sin(theta);
                diff = current - m_Origin;
                break;
            case State.Moving:
                var limitRadius = cfg.m_RadiusLimit * longSide;
                diff = current - m_Origin;
                // In the fixed style, the origin stays put and diff is clamped to the limit
                // circle. In the floating style, the origin is pulled along behind the finger.
                // Either way, diff never exceeds limitRadius, which is 192 pixels with the
                // defaults on a 1920-wide screen.
                if (cfg.m_FixPosition) {
                    if (diff.magnitude > limitRadius) {
                        var diffTheta = Mathf.Atan2(diff.y, diff.x);
                        diff.x = limitRadius * Mathf.Cos(diffTheta);
                        diff.y = limitRadius * Mathf.Sin(diffTheta);
                    }
                } else {
                    if (diff.magnitude > limitRadius) {
                        var diffTheta = Mathf.Atan2(diff.y, diff.x);
                        m_Origin.x = current.x - limitRadius * Mathf.Cos(diffTheta);
                        m_Origin.y = current.y - limitRadius * Mathf.Sin(diffTheta);
                        diff = current - m_Origin;
                    }
                }
                break;
        }
        // A zero diff normalizes to the zero vector and is passed on as is.
        PlayerController.Inst.SetTargetDirection(diff.normalized);

        UpdateArrow(diff, m_Up);
        UpdateSwiper(m_Origin, diff);

        // On press, the swiper is shown at full alpha, killing any fade still running from the
        // last release.
        if (m_Down && cfg.m_HideSwiperOnUp) {
            m_Swiper.gameObject.SetActive(true);
            m_SwiperCanvasGroup.DOKill();
            m_SwiperCanvasGroup.alpha = 1.0f;
        }

        if (m_Up) {
            // reset swipe state
            if (cfg.m_HideSwiperOnUp) {
                // The fade deactivates the swiper when it completes. ResetState returns to None so
                // the next touch re-seeds the origin.
                m_SwiperCanvasGroup.DOFade(0, cfg.m_TweenSwiperDuration).OnComplete(() => {
                    m_Swiper.gameObject.SetActive(false);
                });
            }
            ResetState();
        }
    }

    void Update() {
        // An out-of-range config index stops all input handling.
        if (m_Configs.Count <= m_CurrentConfigIndex) { return; }
        if (PlayerController.Inst == null || GameRuntimeMP.WitnessMode) {
            if (m_Container.activeSelf) {
                m_Container.SetActive(false);
            }
            return;
        }
        // When the container is re-enabled, the state and idle swiper anchor are reset and the
        // arrow is hidden until input arrives.
        if (!m_Container.activeSelf) {
            ResetState();
            ResetSwiperAnchor();
            m_Arrow.gameObject.SetActive(false);
            m_Container.SetActive(true);
        }
        if (m_Pressed || m_Up) {
            UpdateInput();
        }
    }

    void UpdateArrow(Vector2 diff, bool triggerAnim) {
        var cfg = m_Configs[m_CurrentConfigIndex];
        if (cfg.m_ShowArrow) {
            if (!m_Arrow.gameObject.activeSelf) {
                m_Arrow.gameObject.SetActive(true);
            }
            var screenSize = new Vector2(Screen.width, Screen.height);
            // diff is converted from screen pixels into the rect's units and scaled by
            // m_ArrowSensitivity. It is then passed to ClampMagnitudeMin with m_ArrowMinFactor
            // times 100 times the head radius, as a fraction of view width.
            Vector2 normalPos = MathUtility.Div(diff, screenSize);
            Vector2 arrowOffset = MathUtility.Mul(m_Area.size, normalPos) * cfg.m_ArrowSensitivity;
            arrowOffset = MathUtility.ClampMagnitudeMin(arrowOffset, cfg.m_ArrowMinFactor * HeadNormalizedRadiusInView() * 100);
            if (m_Down || cfg.m_TweenArrowDuration <= 0) {
                m_Arrow.anchoredPosition = m_Area.size * 0.5f + arrowOffset;
            } else {
                Vector2 arrowTarget = m_Area.size * 0.5f + arrowOffset;
                Vector2 deltaPos = arrowTarget - m_Arrow.anchoredPosition;
                // Eases toward the target at 2 / m_TweenArrowDuration of the gap per second,
                // capped at closing it this frame. With 0.1 and a 0.016 second frame, it covers
                // 0.32 of the gap.
                m_Arrow.anchoredPosition += deltaPos * Mathf.Min((2 * Time.deltaTime / cfg.m_TweenArrowDuration), 1.0f);
            }
            // The arrow points from the rect's centre toward its own position.
            m_Arrow.localRotation = Quaternion.FromToRotation(Vector3.right, (m_Arrow.anchoredPosition - m_Area.size * 0.5f).normalized);
            if (triggerAnim) {
                m_ArrowAnimator.SetTrigger("Up");
            }
        } else {
            if (m_Arrow.gameObject.activeSelf) {
                m_Arrow.gameObject.SetActive(false);
            }
        }
    }

    void UpdateSwiper(Vector2 origin, Vector2 diff) {
        var cfg = m_Configs[m_CurrentConfigIndex];
        if (cfg.m_ShowSwiper) {
            if (!m_Swiper.gameObject.activeSelf) {
                m_Swiper.gameObject.SetActive(true);
            }
            var screenSize = new Vector2(Screen.width, Screen.height);
            // The origin and drag are rescaled from screen pixels to the rect's size.
            Vector2 normalOrigin = MathUtility.Div(origin, screenSize);
            Vector2 normalPos = MathUtility.Div(diff, screenSize);
            m_Swiper.anchoredPosition = MathUtility.Mul(m_Area.size, normalOrigin);
            m_SwiperHandle.anchoredPosition = MathUtility.Mul(m_Area.size, normalPos);
        } else {
            if (m_Swiper.gameObject.activeSelf) {
                m_Swiper.gameObject.SetActive(false);
            }
        }
    }

    float HeadNormalizedRadiusInView() {
        if (PlayerController.Inst != null && Camera.main != null) {
            // The view width in world units is aspect * orthographicSize * 2, and the result is 0
            // without a player or main camera.
            var viewWidth = Camera.main.aspect * Camera.main.orthographicSize * 2;
            return PlayerController.Inst.Body.Width * 0.5f / viewWidth;
        }
        return 0;
    }

    void ResetState() {
        if (m_Configs.Count <= m_CurrentConfigIndex) { return; }
        var cfg = m_Configs[m_CurrentConfigIndex];
        m_State = State.None;
        // A swiper that stays visible after release snaps back to its idle anchor; a hiding one
        // fades where it was.
        if (!cfg.m_HideSwiperOnUp) {
            ResetSwiperAnchor();
        }
    }

    void UpdateSetting() {
        if (GameSettings.Inst == null) { return; }
        if (!Application.isPlaying) { return; }
        // SwiperType is cast straight to an index, and an out-of-range value leaves the anchor
        // unchanged.
        m_CurrentConfigIndex = (int)GameSettings.Inst.SwiperType;
        if (m_Configs.Count <= m_CurrentConfigIndex) { return; }
        var cfg = m_Configs[m_CurrentConfigIndex];
        if (GameSettings.Inst != null && GameSettings.Inst.HandStatus) {
            // When HandStatus is set, the default offset is measured from the right edge of the
            // rect.
            m_SwiperTargetAnchor = new Vector2(m_RectTransform.rect.width - cfg.m_DefaultSwiperOffset.x, cfg.m_DefaultSwiperOffset.y);
        } else {
            m_SwiperTargetAnchor = cfg.m_DefaultSwiperOffset;
        }
        m_State = State.None;
        ResetSwiperAnchor();
    }

    void ResetSwiperAnchor() {
        if (GameSettings.Inst == null) { return; }
        // The index is recomputed here, so this works even when called before UpdateSetting.
        m_CurrentConfigIndex = (int)GameSettings.Inst.SwiperType;
        if (m_Configs.Count <= m_CurrentConfigIndex) { return; }
        var cfg = m_Configs[m_CurrentConfigIndex];
        m_Swiper.gameObject.SetActive(cfg.m_ShowSwiper);
        m_SwiperHandle.anchoredPosition = Vector2.zero;
        m_Swiper.anchoredPosition = m_SwiperTargetAnchor;
        m_SwiperCanvasGroup.alpha = 1;
    }
}
