/*
 * A press-and-hold button that turns PlayerController acceleration on while held, and on
 * non-mobile platforms also while the right mouse button is down. Its x position follows
 * GameSettings.HandStatus. UpdateSetting runs once in Start and again on each OnHandStatusChanged
 * event, which is subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InGameAccelarateButton : Selectable
{
    public float m_XOffset = 0;

    protected override void Awake()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnHandStatusChanged += UpdateSetting;
        }
        base.Awake();
    }

    protected override void Start()
    {
        UpdateSetting();
        base.Start();
    }

    protected override void OnDestroy()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnHandStatusChanged -= UpdateSetting;
        }
        base.OnDestroy();
    }

    void UpdateSetting()
    {
        // Leaves the anchored position untouched outside play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        var recTrans = this.GetComponent<RectTransform>();
        var pos = recTrans.anchoredPosition;
        // 右手，按钮在左边
        if (GameSettings.Inst != null && GameSettings.Inst.HandStatus)
        {
            pos.x = m_XOffset;
        }
        else // 左手，按钮在右边
        {
            // Mirrors the offset from the parent's right edge: a parent width of 1080 and
            // m_XOffset 150 give x = 930.
            pos.x = recTrans.parent.GetComponent<RectTransform>().rect.width - m_XOffset; // 获取父节点的宽度
        }

        recTrans.anchoredPosition = pos;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        this.SetAccelarating(false);
        base.OnPointerUp(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        this.SetAccelarating(true);
        base.OnPointerDown(eventData);
    }

    void SetAccelarating(bool value)
    {
        // Without a PlayerController the press is ignored.
        if (PlayerController.Inst != null)
        {
            PlayerController.Inst.SetAccelarating(value);
        }
    }

    void Update()
    {
        if (!Application.isMobilePlatform)
        {
            // Button down and button up are read separately, so holding the right mouse button
            // keeps acceleration on until it is released.
            if (Input.GetMouseButtonDown(1))
            {
                this.SetAccelarating(true);
            }
            if (Input.GetMouseButtonUp(1))
            {
                this.SetAccelarating(false);
            }
        }
    }
}
