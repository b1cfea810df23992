/*
 * Abstract base for a snake, where subclasses supply the size, score, rank, kill and level
 * figures. The base holds the display name and the sibling SlitherBody. The Name setter keeps the
 * stored name and the GameObject name equal, and maps null to empty.
 */
using UnityEngine;
using DG.Tweening;

public abstract class Slither : MonoBehaviour
{
    public abstract float Width { get; }
    public abstract float Length { get; }
    public abstract float IntScore { get; }
    public abstract int Rank { get; }
    public abstract int KillCount { get; }
    public abstract int GetTotalKill { get; }
    public abstract uint Id { get; }
    public abstract int GetLevel { get; }
    public string CurrentUISlither { get; set; }
    public string playerArea { get; set; }

    protected string m_SlitherName = string.Empty;

    protected SlitherBody m_Body;

    protected void Awake()
    {
        m_Body = GetComponent<SlitherBody>();

        // Copies any name set before Awake onto the GameObject; a subclass's Awake must call this
        // so that m_Body is filled.
        name = m_SlitherName;
    }

    public SlitherBody Body
    {
        get { return m_Body; }
    }

    public string Name
    {
        get { return m_SlitherName;}
        set {
            if(!string.IsNullOrEmpty(value))
            {
                m_SlitherName = value;
                name = value;
            }
            else
            {
                m_SlitherName = string.Empty;
                name = string.Empty;
            }
               
        }
    }
}
