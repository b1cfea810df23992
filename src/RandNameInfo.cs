/*
 * Plain record holding a single name string, without IdBased.
 */
using UnityEngine;

public class RandNameInfo
{
    public string Name;
}
