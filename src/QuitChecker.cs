/*
 * Counts Escape presses within a time window. Reaching m_QuitCount presses reports a quit event
 * for the Lobby or MultiPlayer scene and calls Application.Quit.
 */
using UnityEngine;

public class QuitChecker : MonoBehaviour
{
  public float m_TimeInterval = 1.0f;
  public int m_QuitCount = 2;

  private float m_PressTimer = 0f;

  private int m_PressCount = 0;

  private void Update()
  {
    // The window is measured from the first press. With a 1 s interval, presses at 0 s and 0.8 s
    // quit. With presses at 0 s and 1.2 s, the count is reset first, so the second press shows the
    // tip again.
    if (m_PressCount > 0 && (Time.time - m_PressTimer > m_TimeInterval))
    {
      m_PressCount = 0;
    }

    if (Input.GetKeyDown(KeyCode.Escape))
    {
      m_PressCount++;

      // The first press only shows a tip. The m_QuitCount-th press within the window reports the
      // quit for the Lobby or MultiPlayer scene and then exits.
      if (m_PressCount == 1)
      {
        UILobby.Current.ShowTips(Localization.TipsQuit, 1f);

        m_PressTimer = Time.time;
      }
      else if (m_PressCount >= m_QuitCount)
      {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

        if (scene.name.Equals("Lobby"))
        {
          LocalPlayerDatabase.ReportEvent(
              GameMessages.Event.QUIT_GAME,
              ((int)GameMessages.QuitGameType.LOBBY_QUIT_FOR_ESC_KEY).ToString(),
              string.Empty);
        }
        else if (scene.name.Equals("MultiPlayer"))
        {
          LocalPlayerDatabase.ReportEvent(
              GameMessages.Event.QUIT_GAME,
              ((int)GameMessages.QuitGameType.GAME_QUIT_FOR_ESC_KEY).ToString(),
              string.Empty);
        }

        Application.Quit();
        m_PressCount = 0;
      }
    }
  }
}
