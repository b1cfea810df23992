/*
 * Turns comma- or tab-separated text into a string grid indexed [column, row] and fills objects
 * from it by reflection. LoadCSVTable maps header names to public fields of T and builds one T per
 * data row. LoadCSVObjectStatic reads key/value rows into public static fields of T. Both convert
 * cells through ParseTypeValue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using System.Reflection;

public class CSVReader
{
    /// <summary>
    /// The grid has one spare column and one spare row, so its upper bounds equal the real column
    /// and line counts, and loops up to GetUpperBound cover every real cell. Example: 3 lines whose
    /// widest row has 4 fields give a 5 x 4 grid with bounds 4 and 3. Cells past the end of a short
    /// row stay null.
    /// </summary>
    public static string[,] SplitCsvGrid(string csvText, bool isTab = false)
    {
        // Each line is split on its own, so a quoted field cannot span lines.
        string[] lines = csvText.Split("\n"[0]);

        // finds the max width of row
        int width = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] row = isTab ? SplitTabLine(lines[i]) : SplitCsvLine(lines[i]);
            width = Math.Max(width, row.Length);
        }

        // creates new 2D string grid to output to
        string[,] outputGrid = new string[width + 1, lines.Length + 1];
        for (int y = 0; y < lines.Length; y++)
        {
            string[] row = isTab ? SplitTabLine(lines[y]) : SplitCsvLine(lines[y]);
            for (int x = 0; x < row.Length; x++)
            {
                outputGrid[x, y] = row[x];

                // replaces escaped "" with "
                outputGrid[x, y] = outputGrid[x, y].Replace("\"\"", "\"");
            }
        }

        return outputGrid;
    }

    // splits a CSV row 
    static public string[] SplitCsvLine(string line)
    {
        // Each match is one field. A zero-width lookahead at a separator is an empty field, a
        // quoted field keeps the text inside its quotes with "" allowed, and anything else runs to
        // the next comma or line break. ExplicitCapture makes the named group x into Groups[1].
        // Example: a,,"b,c" gives "a", "", "b,c".
        return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
        @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
        System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }

    // splits a TAB row 
    static public string[] SplitTabLine(string line)
    {
        return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
        @"(((?<x>(?=[\t\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^\t\r\n]+))\t?)",
        System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }

    public static void LoadCSVTable<T>(string csvText, out List<T> items, int index = 0)
        where T : new()
    {
        LoadCSVTable <T, List<T>>(csvText, out items, index);
    }

    public static void LoadCSVTable<T>(string csvText, out IdBasedList<T> itemsTable, int index = 0)
        where T:IdBased, new()
    {
        LoadCSVTable<T, IdBasedList<T>>(csvText, out itemsTable, index);
    }
    /// <summary>
    /// Row index holds the column names, which are matched to public fields of T through
    /// Type.GetField. A blank name, a name containing "[Skip]" or an unknown name leaves a null
    /// slot, and that column is ignored. The rows after the header become items.
    /// </summary>
    public static void LoadCSVTable<T, L>(string csvText, out L itemsTable, int index = 0)
        where T:new()
        where L:IList<T>, new()
    {
        itemsTable = new L();
        Type type = typeof(T);
        // SetValue on a boxed struct would change only the box, so value types are refused and the
        // list stays empty.
        if(type.IsClass == false)
        {
            LogUtility.LogWarning(typeof(T).Name + ":Struct is not supported:" + type.Name);
            return;
        }

        string[,] grid = SplitCsvGrid(csvText);
        FieldInfo[] fields = new FieldInfo[grid.GetUpperBound(0)];
        for (int x = 0; x < grid.GetUpperBound(0); ++x)
        {
            string columnName = grid[x, index];
            if (string.IsNullOrEmpty(columnName) || columnName.Contains("[Skip]"))
                continue;
            fields[x] = type.GetField(columnName);
        }
        for (int y = 1 + index; y < grid.GetUpperBound(1); ++y)
        {
            T val = new T();
            bool nothingValue = true;
            for (int x = 0; x < grid.GetUpperBound(0); ++x)
            {
                FieldInfo field = fields[x];
                if (field == null)
                    continue;
                string value = grid[x, y];
                Type fieldType = field.FieldType;
                // For empty or missing cells, arrays get length zero and other non-primitive,
                // non-string types get a default instance. Ints, floats, bools and strings keep
                // what new T() set.
                if (string.IsNullOrEmpty(value))
                {
                    if (fieldType.IsArray)
                    {
                        Type elementType = fieldType.GetElementType();
                        field.SetValue(val, Array.CreateInstance(elementType, 0));
                    }
                    else if (!(fieldType.IsPrimitive || fieldType == typeof(string)))
                    {
                        field.SetValue(val, Activator.CreateInstance(fieldType));
                    }
                }
                else
                {
                    // One non-empty mapped cell makes the row an item even if parsing then fails.
                    // Failures are only logged, and the other cells are still set.
                    nothingValue = false;
                    try
                    {
                        if (fieldType.IsArray)
                        {
                            Type elementType = fieldType.GetElementType();
                            // Elements are joined by '|': "1|2|3" for an int[] gives {1, 2, 3}.
                            string[] values = value.Split('|');
                            Array arr = Array.CreateInstance(elementType, values.Length);
                            for (int i = 0; i < values.Length; ++i)
                            {
                                arr.SetValue(ParseTypeValue(elementType, values[i]), i);
                            }
                            field.SetValue(val, arr);
                        }
                        else
                        {
                            object[] attributeResult = field.GetCustomAttributes(typeof(CSVAttribute), false);
                            if (attributeResult.Any())
                            {
                                field.SetValue(val, ParseTypeValue(fieldType, attributeResult[0] as CSVAttribute, value));
                            }
                            else
                            {
                                field.SetValue(val, ParseTypeValue(fieldType, value));
                            }
                        }
                    }
                    catch(Exception e) { LogUtility.LogWarning(e.Message); }
                }
            }
            // Rows whose mapped cells are all empty, such as blank lines, are dropped.
            if(nothingValue == false)
            {
                itemsTable.Add(val);
            }
        }
    }

    /// <summary>
    /// Handles int fields only and returns null for any other type. With an enum objType the cell
    /// holds member names, and names joined by '|' are OR-ed together: with A = 1 and B = 4, "A|B"
    /// gives 5. Otherwise the cell is read as a plain integer.
    /// </summary>
    static object ParseTypeValue(Type fieldType, CSVAttribute attribute, string value)
    {
        if(fieldType == typeof(int))
        {
            if(attribute.objType.IsEnum)
            {
                if (string.IsNullOrEmpty(value))
                    return 0;
                string[] splits = value.Split('|');
                if (splits.Length == 1)
                {
                    return (int)Enum.Parse(attribute.objType, value);
                }
                else
                {
                    int result = 0;
                    foreach (string name in splits)
                    {
                        result |= (int)Enum.Parse(attribute.objType, name);
                    }
                    return result;
                }
            }
            return int.Parse(value);
        }
        return null;
    }

    /// <summary>
    /// Parse failures throw; LoadCSVTable catches them per cell, but LoadCSVObjectStatic does not.
    /// Unsupported types log a warning and return null.
    /// </summary>
    static object ParseTypeValue(Type fieldType, string value)
    {
        if (fieldType == typeof(int))
        {
            return int.Parse(value);
        }
        else if (fieldType == typeof(uint))
        {
            return uint.Parse(value);
        }
        else if (fieldType == typeof(string))
        {
            // "<br>" marks a line break, since a raw newline would split the row.
            return value.Replace("<br>", "\n");
        }
        else if (fieldType == typeof(float))
        {
            return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (fieldType == typeof(double))
        {
            return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (fieldType == typeof(bool))
        {
            return bool.Parse(value);
        }
        else if (fieldType == typeof(Color))
        {
            // The hex value is read as RRGGBBAA, so "FF000080" is red with alpha 128/255. A
            // six-digit "FF0000" becomes 0x00FF0000, which is green with zero alpha, and a leading
            // '#' fails to parse.
            uint hexColor = uint.Parse(value, System.Globalization.NumberStyles.HexNumber);
            byte r = (byte)((hexColor >> 24) & 0xFF);
            byte g = (byte)((hexColor >> 16) & 0xFF);
            byte b = (byte)((hexColor >> 8) & 0xFF);
            byte a = (byte)((hexColor >> 0) & 0xFF);
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }
        else if (fieldType.IsEnum)
        {
            return Enum.Parse(fieldType, value);
        }
        else
        {
            LogUtility.LogWarning("Unknonw field type:" + fieldType.Name);
        }
        return null;
    }

    /// <summary>
    /// Reads key/value rows from row index on, with no header row skipped. Column 1 always exists
    /// because of the grid's spare column, so a one-column file gives null values instead of an
    /// index error.
    /// </summary>
    public static void LoadCSVObjectStatic<T>(string csvText, int index = 0)
    {
        FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public);
        string[,] grid = SplitCsvGrid(csvText);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        for (int y = 0 + index; y < grid.GetUpperBound(1); ++y)
        {
            string key = grid[0, y];
            string value = grid[1, y];
            if (string.IsNullOrEmpty(key))
                continue;
            // A repeated key throws here, so each key may appear only once.
            dic.Add(key, value);
        }
        foreach (var field in fields)
        {
            if (dic.ContainsKey(field.Name) == false)
            {
                LogUtility.LogWarning(typeof(T).Name + ":Can't find filed:" + field.Name);
                continue;
            }
            // There is no CSVAttribute handling and no try here, so one bad value throws and
            // leaves the remaining fields unassigned.
            field.SetValue(null, ParseTypeValue(field.FieldType, dic[field.Name]));
        }

    }
}
