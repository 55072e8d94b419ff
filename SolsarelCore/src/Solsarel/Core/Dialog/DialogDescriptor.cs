namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// What a dialog shows: title, message and details (or a view model instead), an icon, and
    /// which of the Okay, Yes, No and Cancel buttons it offers with their texts (null for the
    /// standard text). The kinds below fill it for the usual boxes.
    /// </summary>
    public class DialogDescriptor
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }

        public string IconKey { get; set; }

        public object ViewModel { get; set; }

        public bool ShowScrollbars { get; set; }

        public bool OkayVisible { get; set; }

        public bool YesVisible { get; set; }

        public bool NoVisible { get; set; }

        public bool CancelVisible { get; set; }

        public string OkayText { get; set; }

        public string YesText { get; set; }

        public string NoText { get; set; }

        public string CancelText { get; set; }
    }
}
