/*
 * Shows a debug overlay of frame rate, connection, screen and local player figures, rebuilt every
 * frame while the static show flag is on. Update measures FPS over windows of at least m_FlushRate
 * seconds and flips show on the P key. It copies show into GameNetManager.Inst.EnableStatFlow,
 * then either fills m_Text through UpdateText or hides child 0. ToggleShow flips the same flag,
 * and OnApplicationPause restarts the FPS window on resume.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoUI : MonoBehaviour
{
    public Text m_Text;
    /// <summary>
    /// Static, so every instance and ToggleShow share one on/off state.
    /// </summary>
    public static bool show = false;

    private float m_LastUpdateTime;
    private int m_Frames;
    private float m_FlushRate = 0.5f;
    private float m_FPS;

    private System.Text.StringBuilder m_DisplayInfo = new System.Text.StringBuilder();

    void Awake()
    {
        // When the settings flag is off the whole object is inactive, so Update never runs and
        // neither the P key nor the stat flag is handled.
        this.gameObject.SetActive(LocalPlayerDatabase.Settings != null && LocalPlayerDatabase.Settings.showDebugInfo);
    }

    void Update()
    {
        ++m_Frames;
        if (Time.realtimeSinceStartup > m_LastUpdateTime + m_FlushRate)
        {
            // Frames divided by the window's real elapsed time: 31 frames over 0.52 s gives about
            // 59.6, shown as 59 after the int cast below.
            m_FPS = m_Frames / (Time.realtimeSinceStartup - m_LastUpdateTime);
            m_Frames = 0;
            m_LastUpdateTime = Time.realtimeSinceStartup;
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            show = !show;
        }

        GameNetManager.Inst.EnableStatFlow = show;
        if (show)
        {
            // Clears the reused builder instead of allocating a new one each frame.
            m_DisplayInfo.Length = 0;
            m_DisplayInfo.Append(string.Format("RoleID:{0}\n", InGameSceneMP.Inst.LocalSlitherId));
            m_DisplayInfo.Append(string.Format("ServerIP/Port:{0}/{1}\n", GameNetManager.Inst.Host, GameNetManager.Inst.Port));
            m_DisplayInfo.Append(string.Format("Screen:{0},{1}", Screen.width, Screen.height));
            m_DisplayInfo.Append(string.Format("\nRT:{0},{1},{2}", Camera.main.targetTexture.width, Camera.main.targetTexture.height, (int)Screen.dpi));
            m_DisplayInfo.Append("\nFPS:");
            m_DisplayInfo.Append((int)m_FPS);
            m_DisplayInfo.Append("\nBeans:");
            m_DisplayInfo.Append(BeanManager.Inst.Count);
            m_DisplayInfo.Append("\nWidth:");
            m_DisplayInfo.Append(this.GetSlitherWidth().ToString("N2"));
            m_DisplayInfo.Append("\nLength:");
            m_DisplayInfo.Append(this.GetSlitherLength().ToString("N2"));
            m_DisplayInfo.Append("\nPingGame:");
            m_DisplayInfo.Append(InGameReport.Inst.PingLength + "ms");
            m_DisplayInfo.Append("\nPing:");
            m_DisplayInfo.Append(InGameReport.Inst.SystemPingLength + "ms");
            m_DisplayInfo.Append("\nSend:");
            // Bytes to kilobytes with one decimal: 2560 gives "2.5KB/s".
            m_DisplayInfo.Append((GameNetManager.Inst.TotalSendBytes / 1024.0f).ToString("N1") + "KB/s");
            m_DisplayInfo.Append("\nRecv:");
            m_DisplayInfo.Append((GameNetManager.Inst.TotalRecvBytes / 1024.0f).ToString("N1") + "KB/s");
            m_DisplayInfo.Append("\n");
            m_DisplayInfo.Append(GameNetManager.Inst.TotalStateFlow);

            UpdateText(m_DisplayInfo.ToString());

            // Only child 0 is toggled, so this object stays active and Update keeps reading the P
            // key.
            this.transform.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            this.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    private void UpdateText(string str)
    {
        m_Text.text = str;
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            // Restarting the window on resume keeps the paused time out of the next FPS value.
            m_LastUpdateTime = Time.realtimeSinceStartup;
            m_Frames = 0;
        }
    }

    private float GetSlitherLength()
    {
        if (InGameScene.Inst.LocalSlither != null)
        {
            return InGameScene.Inst.LocalSlither.Length;
        }
        else
        {
            return 0;
        }
    }

    private float GetSlitherWidth()
    {
        if (InGameScene.Inst.LocalSlither != null)
        {
            return InGameScene.Inst.LocalSlither.Width;
        }
        else
        {
            return 0;
        }
    }

    public void ToggleShow()
    {
        show = !show;
    }
}
