using UnityEngine;

public abstract class PlayerController : SlitherController
{
  private const string m_PLAYER_DIE_EVENT = "PLAYER DIE";

  public static Delegates.VoidCallback OnPlayerDead;

  public static PlayerController Inst;

  /// <summary>
  /// Static, so the death event fires only once across all controllers until the next Awake resets
  /// it.
  /// </summary>
  private static bool m_HasInvokeDead;

  protected void Awake()
  {
    base.Awake();

    Inst = this;
    m_Body.m_IsPlayer = true;
    m_HasInvokeDead = false;
  }

  private void LateUpdate()
  {
    // Only the current controller: a dead one kept after a quick respawn would use up the new one's event.
    if (m_Body.IsDead && Inst == this)
    {
      InvokeDead();
    }
  }

  protected virtual void OnDie() { }

  /// <summary>
  /// Notifies the scene's PlayMaker state machine first, then the controller's OnDie hook, then the
  /// static listeners. Repeated calls do nothing.
  /// </summary>
  public static void InvokeDead()
  {
    if (!m_HasInvokeDead)
    {
      var fsm = InGameScene.Inst.GetComponent<PlayMakerFSM>();

      if (fsm != null)
      {
        fsm.SendEvent(m_PLAYER_DIE_EVENT);
      }

      if (Inst != null)
      {
        Inst.OnDie();
      }

      if (OnPlayerDead != null)
      {
        OnPlayerDead();
      }

      m_HasInvokeDead = true;
    }
  }
}
