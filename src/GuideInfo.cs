/*
 * Id-based record holding a name, flag name, exchange code and scene name.
 */
using UnityEngine;

public class GuideInfo : IdBased
{
    public string Name;
    public string FlagName;
    public string ExchangeCode;
    public string SceneName;
}
