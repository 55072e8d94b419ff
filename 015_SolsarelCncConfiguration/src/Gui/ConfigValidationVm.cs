/*
 * Holds the validation report node for the configuration tree. Refresh runs
 * ConfigValidator.Validate over the config and generate options, refills Issues in descending
 * severity order, recounts errors and warnings, and then rebuilds Status and the tree title from
 * those counts. The constructor calls UpdateStatus, so Status reads "No issues." before any
 * refresh has run. The model is the shared empty ConfigValidationState.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// The tree's validation report. Derived, not saved: model is the shared
    /// <see cref="ConfigValidationState"/> instance, and every refresh
    /// rebuilds the issue list in place.
    /// </summary>
    public class ConfigValidationVm
        : MachineEditableVmBase<ConfigValidationState>, IHierarchicalVm
    {
        private IHierarchicalVm selectedChild_;
        private int errorCount_;
        private int warningCount_;
        private string status_;

        /// <summary>
        /// A plain auto setter; Refresh raises the change notification for it explicitly.
        /// </summary>
        public string HierarchicalName { get; private set; } = "Validation";

        public ObservableCollection<ValidationIssue> Issues { get; } =
            new ObservableCollection<ValidationIssue>();

        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public int ErrorCount
        {
            get => errorCount_;
            private set => this.RaiseAndSetIfChanged(ref errorCount_, value);
        }

        public int WarningCount
        {
            get => warningCount_;
            private set => this.RaiseAndSetIfChanged(ref warningCount_, value);
        }

        public string Status
        {
            get => status_;
            private set => this.RaiseAndSetIfChanged(ref status_, value);
        }

        public ConfigValidationVm(EditingVmCommonServices services) : base(services)
        {
            Model = ConfigValidationState.Instance;
            UpdateStatus();
        }

        /// <summary>
        /// Refreshes the issue list from the current config. Errors sort first.
        /// </summary>
        public void Refresh(MachineMainConfig config, GenerateOptions opts)
        {
            var issues = ConfigValidator.Validate(config, opts, null);
            Issues.Clear();
            // Sorts by the numeric value of Severity, highest first. OrderByDescending is stable,
            // so issues of equal severity keep the validator's order.
            foreach (var issue in issues.OrderByDescending(i => (int)i.Severity))
                Issues.Add(issue);
            // Only Error and Warning are counted; issues of any other severity still appear in
            // Issues but not in the counts or the title.
            ErrorCount = issues.Count(i => i.Severity == ValidationSeverity.Error);
            WarningCount = issues.Count(i => i.Severity == ValidationSeverity.Warning);
            // Has to run after both counts are assigned, because it reads them.
            UpdateStatus();
            // For example, 2 errors and 1 warning give "Validation (2E / 1W)".
            HierarchicalName = ErrorCount + WarningCount == 0
                ? "Validation"
                : $"Validation ({ErrorCount}E / {WarningCount}W)";
            // Needed because the auto setter raises no notification.
            this.RaisePropertyChanged(nameof(HierarchicalName));
        }

        private void UpdateStatus()
        {
            if (ErrorCount == 0 && WarningCount == 0)
                Status = "No issues.";
            else
                Status = $"{ErrorCount} error(s), {WarningCount} warning(s).";
        }
    }
}
