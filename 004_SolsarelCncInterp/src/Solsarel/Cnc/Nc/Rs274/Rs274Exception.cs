namespace Solsarel.Cnc.Nc.Rs274
{
    using System;

    /// <summary>
    /// An error in the program text or its execution; the interpreter stops on it and reports it
    /// with the line where it happened.
    /// </summary>
    internal class Rs274Exception : Exception
    {
        public Rs274Exception(string message)
            : base(message)
        {
        }
    }
}
