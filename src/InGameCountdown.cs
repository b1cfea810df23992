/*
 * Shows the remaining game time as mm:ss, refreshed each second, and blinks it red and white every
 * half second during the last 30 seconds. When InGameScene.Inst.GameTime drops below zero the text
 * is cleared and both repeating calls stop.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameCountdown : MonoBehaviour
{
    int timerMinute;
    int timerSecond;

    bool reverseColor;

    void Start()
    {
        // Drops any calls already scheduled on this component before the two repeats start.
        CancelInvoke();
        InvokeRepeating("FlushTimer", 0f, 1f);
        InvokeRepeating("ChangeColor", 0f, 0.5f);
    }

    void FlushTimer()
    {
        int seconds = (int)(InGameScene.Inst.GameTime);
        if (seconds >= 0)
        {
            // 125.7 seconds truncates to 125, shown as 02:05.
            this.timerMinute = seconds / 60;
            this.timerSecond = seconds % 60;
            this.GetComponent<Text>().text = string.Format("{0:D2}:{1:D2}", this.timerMinute, this.timerSecond);
        }
        else
        {
            this.GetComponent<Text>().text = string.Empty;
            CancelInvoke();
        }
    }

    void ChangeColor()
    {
        if (this.timerMinute < 1 && this.timerSecond <= 30)
        {
            if (this.reverseColor == false)
            {
                this.reverseColor = true;
                this.GetComponent<Text>().color = Color.red;
            }
            else
            {
                this.reverseColor = false;
                this.GetComponent<Text>().color = Color.white;
            }
        }
    }

}
