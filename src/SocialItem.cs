using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a follow, fans or search list; its PlayerSpaceButton opens that player's space.
/// </summary>
public class SocialItem : MonoBehaviour
{
    public Text m_Index;
    public Text m_Name;
    public RemoteTexture m_Icon;
    public GradeItem m_Grade;
    public Text m_Region;
    public GameObject m_Online;
    public GameObject m_New;
    public PlayerSpaceButton m_SpaceButton;

    /// <summary>
    /// Fills the row from entry i of the response; index is its place in the whole list (0-based).
    /// </summary>
    public void SetInfo(GameMessages.HttpResponseFollowDetails response, int i, int index, GameMessages.FollowType followType)
    {
        m_Index.text = (index + 1).ToString();
        m_Name.text = response.names[i];
        m_Icon.SetTexture(response.icons[i]);
        m_Grade.SetGrade(response.grade[i]);
        m_Region.text = response.areas[i];
        m_Online.SetActive(response.status[i] == 1);
        // Only a fan can be new.
        m_New.SetActive(followType == GameMessages.FollowType.FANS && response.lastestStatus[i] == 1);
        m_SpaceButton.SetPlayerID(response.roleID[i], index);
    }
}
