// Stand-in for the devDept library's serialization helpers (devDept.Serialization.Extensions).
namespace devDept.Serialization
{
    public static class Extensions
    {
        /// <summary>The rectangular array of a jagged one, as stored by a surrogate; rows may not differ in length.</summary>
        public static T[,] ToArray<T>(T[][] jagged)
        {
            if (jagged == null)
                return null;
            int columns = jagged.Length == 0 ? 0 : jagged[0].Length;
            var result = new T[jagged.Length, columns];
            for (int i = 0; i < jagged.Length; i++)
            {
                if (jagged[i].Length != columns)
                    throw new System.ArgumentException("The rows differ in length.", nameof(jagged));
                for (int j = 0; j < columns; j++)
                    result[i, j] = jagged[i][j];
            }
            return result;
        }
    }
}
