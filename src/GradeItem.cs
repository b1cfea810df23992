using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a grade of the grade table: its icon, and its name in its colour.
/// </summary>
public class GradeItem : MonoBehaviour
{
    public Image m_Icon;
    public Text m_Name;

    public void SetGrade(int grade)
    {
        var info = LocalResources.GradeTable.Get(grade);
        m_Icon.sprite = DynamicResources.Load<Sprite>(info.Icon);
        m_Name.text = info.Name;
        m_Name.color = info.Color;
    }
}
