/*
 * Shows or hides its own object from the bullet-screen setting and witness mode, and checks again
 * on every OnBulletScreenChanged event.
 */
using UnityEngine;

public class InGameActiveStatus : MonoBehaviour
{
    //观战者弹幕
    public bool m_WitnessPanel = false;
    // Use this for initialization
    void Start ()
    {
        if (GameSettings.Inst != null)
        {
            // Hiding this object does not drop the subscription, so a later change can show it
            // again.
            GameSettings.Inst.OnBulletScreenChanged += this.UpdateSettings;
            this.UpdateSettings();
        }
    }

    void OnDestroy ()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnBulletScreenChanged -= this.UpdateSettings;
        }
    }

    void UpdateSettings ()
    {
        // Witness panels appear only in witness mode and the other panel only outside it, and both
        // need BulletScreenStatus on.
        if (m_WitnessPanel)
        {
            // Called only once GameSettings.Inst exists.
            this.gameObject.SetActive(GameRuntimeMP.WitnessMode && GameSettings.Inst.BulletScreenStatus);
        }
        else
        {
            this.gameObject.SetActive(!GameRuntimeMP.WitnessMode && GameSettings.Inst.BulletScreenStatus);
        }

    }

}
