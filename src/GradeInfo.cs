using UnityEngine;

/// <summary>
/// Grade record; Star is an array, so a grade may hold several star values.
/// </summary>
public class GradeInfo : IdBased
{
    public string Name;
    public string Icon;

    //Star
    public int[] Star;

    //Rule of Grade Exchange
    public string LevelUpRule;

    //Color
    public Color Color;
}
