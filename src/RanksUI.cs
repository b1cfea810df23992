using UnityEngine;

/// <summary>
/// Marks the ranks page: a space opened from it reports that it was entered from the ranks.
/// </summary>
public class RanksUI : MonoBehaviour
{
}
