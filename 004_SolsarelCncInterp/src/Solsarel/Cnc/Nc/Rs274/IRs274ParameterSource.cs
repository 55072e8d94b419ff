namespace Solsarel.Cnc.Nc.Rs274
{
    /// <summary>
    /// Parameter values the line reader needs while it evaluates a line.
    /// </summary>
    internal interface IRs274ParameterSource
    {
        double ReadNumbered(int address);

        double ReadNamed(string name);

        bool NamedExists(string name);
    }
}
