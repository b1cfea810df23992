using UnityEngine;

/// <summary>
/// Level bounds by score; UpScore and DownScore mark where the level changes.
/// </summary>
public class InGameLevelInfo
{
	//level
	public int Level;
	
	//UpScore
	public float UpScore;
    
	//DownScore
	public float DownScore;
}
