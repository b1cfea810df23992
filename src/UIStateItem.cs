using UnityEngine;

/// <summary>
/// Shows the one of m_States chosen by state and hides the others.
/// </summary>
public class UIStateItem : MonoBehaviour
{
    public GameObject[] m_States;
    private int m_State;

    public int state
    {
        get { return m_State; }
        set
        {
            m_State = value;
            for (int i = 0; i < m_States.Length; ++i)
            {
                m_States[i].SetActive(i == value);
            }
        }
    }
}
