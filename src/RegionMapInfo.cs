/*
 * Plain record with an integer type, a string id and a name.
 */
using UnityEngine;

public class RegionMapInfo
{
    public int Type;
    public string Id;
    public string Name;
}
