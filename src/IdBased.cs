/// <summary>
/// Base of table rows looked up by Id; Id is a field so CSVReader can fill its column.
/// </summary>
public class IdBased
{
    public int Id;
}
