/*
 * Deep-copies lists and two-dimensional arrays by calling Clone on every element, so the copy
 * shares no element objects with the source; every element must be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CollectionUtils
{
    public static List<T> CloneList<T>(List<T> original) where T : ICloneable
    {
        return original.Select(o => (T)o.Clone()).ToList();
    }

    public static T[,] CloneArray<T>(T[,] original) where T : ICloneable
    {
        var clone = (T[,])original.Clone();
        
        for (int row = 0; row < clone.GetLength(0); row++)
            for (int column = 0; column < clone.GetLength(1); column++)
                clone[row, column] = (T)original[row, column].Clone();

        return clone;
    }
}
