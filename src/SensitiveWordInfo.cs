/*
 * Plain record holding one name string, without IdBased.
 */
using UnityEngine;

public class SensitiveWordInfo
{
    public string Name;
}
