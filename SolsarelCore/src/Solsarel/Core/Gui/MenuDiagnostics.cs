using System;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Optional tracing of how menus are composed and shown; off unless Enabled, and written
    /// through Write (the program points it at its log).
    /// </summary>
    public static class MenuDiagnostics
    {
        public static bool Enabled { get; set; }

        public static Action<string> Write { get; set; }

        public static void Log(string message)
        {
            if (Enabled)
            {
                Write?.Invoke(message);
            }
        }
    }
}
