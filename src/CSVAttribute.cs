using System;

/// <summary>
/// Marks an int column whose cells hold names of the enum objType ("A|B" combines flags).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CSVAttribute : Attribute
{
    public Type objType;

    public CSVAttribute(Type objType)
    {
        this.objType = objType;
    }
}
