using UnityEngine;

/// <summary>
/// Skin record looked up by Id; the index and count arrays run in parallel, so each pair must have
/// equal length.
/// </summary>
public class SkinInfo : IdBased
{
    public string Name;

    //global SkinID
    public int[] SkinIndexArray;

    //skins respective local count. eg, skin of index is 0, count is 2,
    //  testify the second localSkin is glow
    public int[] SkinCountArray;

    //global SkinID
    public int[] GlowIndexArray;

    //skins respective local count. eg, skin of index is 0, count is 2,
    //  testify the second localSkin is glow
    public int[] GlowCountArray;

    //to contain all variants(head image scaled and moved)of the same head
    public int HeadIndex;

	//to contain all variants(head image scaled and moved)of the same tail
    public int TailIndex;

    //to contain all variants(head image scaled and moved)of the same shadow
    public int ShadowIndex;

    //To refer sprite of head. For display belongings and avatar
    public string HeadSpritePath;
}
