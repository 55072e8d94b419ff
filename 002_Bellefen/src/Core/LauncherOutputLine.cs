namespace Bellefen.Core
{
    /// <summary>
    /// One numbered line of a launched process's output.
    /// </summary>
    public class LauncherOutputLine
    {
        public LauncherOutputLine(int index, string line)
        {
            Index = index;
            Line = line;
        }

        public int Index { get; }

        public string Line { get; }
    }
}
