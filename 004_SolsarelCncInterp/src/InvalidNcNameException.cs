namespace Solsarel.Cnc.Interp
{
    using System;

    /// <summary>
    /// Thrown when a program cannot be opened under its file name.
    /// </summary>
    public class InvalidNcNameException : Exception
    {
        public InvalidNcNameException(NcNameExceptionCode code)
            : base(code == NcNameExceptionCode.NcNameConflict
                ? "The program has the name of a system NC file."
                : "The program name holds characters that are not allowed.")
        {
            this.Code = code;
        }

        public NcNameExceptionCode Code { get; }
    }
}
