using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup showing a grade of the grade table and how to rise from it.
/// </summary>
public class GradeInfoUI : MonoBehaviour
{
    public GradeItem m_Grade;
    public Text m_Rule;

    public void SetGrade(int grade)
    {
        m_Grade.SetGrade(grade);
        m_Rule.text = LocalResources.GradeTable.Get(grade).LevelUpRule.Replace("<br>", "\n");
    }
}
