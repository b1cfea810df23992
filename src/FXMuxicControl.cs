/*
 * Sets the attached AudioSource to full volume or silent according to GameSettings.MusicEnable,
 * once in Awake.
 */
using UnityEngine;

public class FXMuxicControl : MonoBehaviour
{ 
    void Awake()
    {
        if (GameSettings.Inst.MusicEnable)
        {
            gameObject.GetComponent<AudioSource>().volume = 1;
            Debug.Log("Click FX Music is open");
        }
        if (!GameSettings.Inst.MusicEnable)
        {
            gameObject.GetComponent<AudioSource>().volume = 0;
            Debug.Log("Click FX Music is close");
        }
    }
} 
