using System.Collections.Generic;

/// <summary>
/// Table of rows with an Id. Find returns null for an unknown id; Get expects the id to exist.
/// </summary>
public class IdBasedList<T> : List<T> where T : IdBased
{
    public T Find(int id)
    {
        for (int i = 0; i < Count; ++i)
        {
            if (this[i].Id == id)
                return this[i];
        }
        return null;
    }

    public T Get(int id)
    {
        T item = Find(id);
        if (item == null)
            throw new KeyNotFoundException(typeof(T).Name + " has no Id " + id);
        return item;
    }
}
