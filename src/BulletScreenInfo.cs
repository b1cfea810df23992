/*
 * Id-based record holding a content string and an extra content string.
 */
using UnityEngine;

public class BulletScreenInfo : IdBased
{
    public string Content;

    //额外
    public string ContentOther;
}
