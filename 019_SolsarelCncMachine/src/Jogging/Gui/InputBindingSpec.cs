namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    /// <summary>
    /// Family ids used as keys to filter bindings; All takes in every family.
    /// </summary>
    public static class InputBindingFamilies
    {
        public const string All = "all";
        public const string Jogging = "jogging";
        public const string Feed = "feed";
        public const string Auto = "auto";
        public const string Machine = "machine";
        public const string Io = "io";
        public const string WorkOffset = "workOffset";
        public const string Probe = "probe";
        public const string Other = "other";
    }

    public enum InputBindingRowKind
    {
        Header,
        Binding,
        Numeric
    }
}
