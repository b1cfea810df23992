using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a span of seconds in its Text as hours:minutes:seconds, e.g. 90061 as 25:01:01.
/// </summary>
[RequireComponent(typeof(Text))]
public class UITimeText : MonoBehaviour
{
    public void SetTime(int seconds)
    {
        GetComponent<Text>().text = string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }
}
