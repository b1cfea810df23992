/*
 * Detects a local player slither that never appears. Outside witness mode, Update schedules a
 * single delayed CheckPlayerCreated while no local slither exists and cancels it as soon as one
 * does. If the check runs while there is still no slither and the game is not over, a message box
 * offers only a return to the lobby.
 */
using UnityEngine;

public class InGameAnomalyCheck : MonoBehaviour
{
    public float m_MaxPlayerCreateDelayNormal =3f;
    public float m_MaxPlayerCreateDelayEnter = 1f;

    bool init = false;

    void Update()
    {
        if (init == false && InGameScene.Inst.LocalSlither == null && !GameRuntimeMP.WitnessMode)
        {
            init = true;
            // The shorter delay applies while InGameUI reports black.
            this.Invoke("CheckPlayerCreated", InGameUI.Inst.IsBlack() ? m_MaxPlayerCreateDelayEnter : m_MaxPlayerCreateDelayNormal);
        }
        else if(InGameScene.Inst.LocalSlither != null)
        {
            CancelInvoke("CheckPlayerCreated");
            init = false;
        }
    }

    void CheckPlayerCreated()
    {
        if (init)
        {
            if (InGameScene.Inst.LocalSlither == null&&!InGameScene.Inst.IsGameOver)
            {
                UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxPlayerNotCreated, Localization.MsgBoxOK, Localization.MsgBoxTitle, new Delegates.VoidCallback(InGameScene.Inst.BackToLobby));
            }
            else
            {
                // Only a check that showed no box lets Update re-arm it.
                init = false;
            }
        }
    }
    
}
