using System;

/// <summary>
/// Reads and writes through volatile fields and clears arrays.
/// </summary>
internal static class VolatileOps
{
    private static volatile int source;
    private static volatile int sink;

    /// <summary>
    /// Assigns the current source value to the provided byte reference.
    /// </summary>
    public static void ReadSourceAsByte(ref Byte value)
    {
        // An unchecked cast keeps only the low 8 bits, so a source of 300 gives 44, and sink then
        // receives 44 rather than 300.
        value = (Byte)source;
        sink = value;
    }

    /// <summary>
    /// Assigns the current source value to the provided Int32 reference.
    /// </summary>
    public static void ReadSourceAsInt(ref Int32 value)
    {
        value = source;
        sink = value;
    }

    /// <summary>
    /// Assigns the current source value to the provided Int64 reference.
    /// </summary>
    public static void ReadSourceAsLong(ref Int64 value)
    {
        value = source;
        sink = (Int32)value;
    }

    /// <summary>
    /// Assigns the current source value to the provided char reference.
    /// </summary>
    public static void ReadSourceAsChar(ref Char value)
    {
        value = (Char)source;
        sink = value;
    }

    /// <summary>
    /// Clears length elements starting at index in the array.
    /// </summary>
    public static void ClearRange(Array array, Int32 index, Int32 length)
    {
        Array.Clear(array, index, length);
    }

    /// <summary>
    /// Clears the entire array.
    /// </summary>
    public static void ClearAll(Array array)
    {
        // GetLength(0) counts only the first dimension, so for a 3x4 array it is 3.
        ClearRange(array, 0, array.GetLength(0));
    }
}
