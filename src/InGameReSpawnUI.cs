/*
 * Death and respawn panel. Show runs on PlayerController.OnPlayerDead: it fades the container in
 * and fills length and kills. LateUpdate hides the panel while alive or reconnecting, and in
 * witness mode opens it once the screen is black. It also counts down and presses respawn
 * automatically when the count reaches zero. Respawning sends CmdReSpawn when logged in and fires
 * the scene FSM event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InGameReSpawnUI : GameNetBehaviour
{
	public GameObject m_Container;

	public Text m_Length;
	public Text m_Kill;
	public Button m_ReSpawnButton;
	public GameObject m_WitnessMode;
	public Text m_KillerTips;

	public string m_ReSpawnFormat;
	public float m_CountDownTime = 3f;
	public float m_ShowDelayTime = 2f;
	public float m_ShowDuration = 0.5f;
	public string m_FsmReSpawnEventName = "PLAYER RESPAWN";

	float m_TimeStamp;
	bool m_ForceRespawnCountDowned = false;
	bool m_IsShowing = false;

	Text m_Timer;
	CanvasGroup m_CanvasGroup;

	void Start()
	{
		m_ReSpawnButton.onClick.AddListener(new UnityEngine.Events.UnityAction(OnReSpawnClicked));
		m_CanvasGroup = m_Container.GetComponent<CanvasGroup>();
		PlayerController.OnPlayerDead += Show;
	}

	void OnDestroy()
	{
		// Unsubscribes so the static event stops calling this object after it is destroyed.
		PlayerController.OnPlayerDead -= Show;
	}

	void LateUpdate()
	{
		if ((InGameScene.Inst.LocalSlither != null && !InGameScene.Inst.LocalSlither.Body.IsDead) || InGameScene.Inst.m_ReConnecting)
		{
			m_Container.SetActive(false);
			m_IsShowing = false;
		}
		else if(GameRuntimeMP.WitnessMode)
		{
			if (InGameScene.Inst.LocalSlither == null && InGameScene.Inst.m_ReConnecting == false)
			{
				if (InGameUI.Inst.IsBlack())
				{
					Show();
				}
			}
		}

		if (m_ReSpawnButton.gameObject.activeSelf && m_IsShowing)
		{
			// With countdown 3 and delay 2, 1.5 s after Show the timer reads 3.5; from 5 s on it
			// stays at 0.
			float repawnCountDown = Mathf.Max(m_CountDownTime + m_ShowDelayTime - (Time.time - m_TimeStamp), 0f);
			m_Timer.text = string.Format(m_ReSpawnFormat, repawnCountDown);

			// The flag makes the automatic respawn fire only once per Show.
			if (!m_ForceRespawnCountDowned && repawnCountDown == 0)
			{
				m_ReSpawnButton.onClick.Invoke();
				m_ForceRespawnCountDowned = true;
			}
		}
	}

	void Show ()
	{
		m_CanvasGroup.alpha = 0;
		// On a black screen the panel fades in at once; otherwise it waits m_ShowDelayTime first.
		if (InGameUI.Inst.IsBlack())
		{
			InGameUI.Inst.FadeScreen();
			m_CanvasGroup.DOFade(1f, m_ShowDuration);
		}
		else
		{
			m_CanvasGroup.DOFade(1f, m_ShowDuration).SetDelay(m_ShowDelayTime);
		}
		if (InGameScene.Inst.LocalSlither != null)
		{
			m_Length.text = Mathf.FloorToInt(InGameScene.Inst.LocalSlither.IntScore).ToString();
			m_Kill.text = InGameScene.Inst.LocalSlither.KillCount.ToString();
		}

		m_IsShowing = true;

		m_Container.SetActive(true);

		m_WitnessMode.SetActive(GameRuntimeMP.WitnessMode);
		// In witness mode the button is hidden, so the countdown in LateUpdate doesn't run.
		m_ReSpawnButton.gameObject.SetActive(!m_WitnessMode.activeSelf);

		// m_Timer is first set here; LateUpdate reads it only after Show has set m_IsShowing.
		m_Timer = m_ReSpawnButton.GetComponentInChildren<Text>();
		m_TimeStamp = Time.time;
		m_ForceRespawnCountDowned = false;
	}

	void OnReSpawnClicked()
	{
		if (GameRuntimeMP.GameLogin != null)
		{
			GameNetManager.Inst.Send<GameMessages.CmdReSpawn>(new GameMessages.CmdReSpawn());
		}

		PlayMakerFSM fsm = InGameScene.Inst.GetComponent<PlayMakerFSM>();
		if (fsm != null)
		{
			fsm.SendEvent(m_FsmReSpawnEventName);
		}

		m_Container.SetActive(false);
		m_IsShowing = false;
	}

	public override void OnRpcKiller(GameMessages.RpcKiller kmsg)
	{
		uint killerId = kmsg.killer;
		// Killer id 0 gets the boundary tip instead of a player name.
		if (killerId == 0)
		{
			m_KillerTips.text = Localization.HitBoundTip;
		}
		else
		{
			Slither slither = InGameScene.Inst.FindSlither(killerId);
			if (slither != null)
			{
				m_KillerTips.text = string.Format(Localization.HitSomeOneTip, slither.Name);
			}
			else
			{
				m_KillerTips.text = string.Empty;
			}
		}
	}
}
