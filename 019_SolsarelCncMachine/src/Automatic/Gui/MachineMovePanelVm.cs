/*
 * Backs a manual-move panel: the user picks a work offset, a move mode (Safe, Rapid or Feed), axis
 * targets and, for Feed, a feed rate, and the view model turns these into one MDI line. Each
 * setter of those four inputs reruns TryBuildCommand through RefreshPreview, so CommandPreview and
 * ValidationMessage show either the line that would be sent or the first reason it cannot be
 * built. MoveCommand's enablement rebuilds the same line on each input change and also needs the
 * MDI handler to be enabled. ExecuteMove then builds the line once more before sending it.
 * Go-to-zero sends its own line, the two point-move commands forward to other handlers, and
 * Dispose unlocks keys and disposes all four commands.
 */
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public sealed class MachineMovePanelVm : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Accepts one axis letter, optional whitespace, then a signed decimal such as "x-2.5",
        /// "Y+10" or "Z.5". Group 1 is the letter and group 2 the number. TryBuildCommand splits on
        /// spaces first, so "X 10" becomes two tokens and is rejected at "X".
        /// </summary>
        private static readonly Regex TargetPattern = new Regex(
            @"^([A-Za-z])\s*([-+]?(?:\d+(?:\.\d*)?|\.\d+))$",
            RegexOptions.Compiled);

        /// <summary>
        /// Axes allowed in Safe mode, matched case-insensitively. GetSafeGoZeroAxes also draws from
        /// this set but leaves out Z and W.
        /// </summary>
        private static readonly HashSet<string> SafeMoveAxes = new HashSet<string>(
            new[] { "X", "Y", "Z", "W", "A", "B", "C" },
            StringComparer.OrdinalIgnoreCase);

        private readonly ICommandHandler<MachineMdiCommand> mdiHandler_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        /// <summary>
        /// Upper-cased coordinate letters of the real axes. A target whose letter is not in this
        /// set is reported as invalid.
        /// </summary>
        private readonly HashSet<string> availableAxes_;
        /// <summary>
        /// Axis configs with faked axes removed, sorted by Index, so go-to-zero words come out in
        /// axis index order.
        /// </summary>
        private readonly IReadOnlyList<Cnc.Configuration.MachineAxisConfig> axes_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private WorkOffset selectedWorkOffset_;
        public ReadOnlyCollection<string> MoveModes { get; } = new ReadOnlyCollection<string>(new[] { "Safe", "Rapid", "Feed" });
        private string selectedMode_ = "Safe";
        private string targets_ = string.Empty;
        private string feed_ = string.Empty;
        private string commandPreview_ = string.Empty;
        private string validationMessage_ = string.Empty;

        public MachineMovePanelVm(
            ISchedulerProvider schedulerProvider,
            IEnumerable<Configuration.MachineAxisConfig> axes,
            IWorkOffsetController workOffsetController,
            ICommandHandler<MachineMdiCommand> mdiHandler,
            ICommandHandler<LockKeysCommand> keyLocker,
            MachineMoveCommandHandlerBase selectedPointHandler,
            MachineMoveCommandHandlerBase lastExecutedHandler)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (workOffsetController == null) throw new ArgumentNullException(nameof(workOffsetController));
            if (selectedPointHandler == null) throw new ArgumentNullException(nameof(selectedPointHandler));
            if (lastExecutedHandler == null) throw new ArgumentNullException(nameof(lastExecutedHandler));

            // Faked axes are dropped here, so they can neither be targeted nor zeroed.
            axes_ = (axes ?? throw new ArgumentNullException(nameof(axes))).Where(x => !x.AxisIsFaked).OrderBy(x => x.Index.Value).ToList();
            availableAxes_ = new HashSet<string>(axes_.Select(x => x.Coordinate.Value.ToUpperInvariant()), StringComparer.OrdinalIgnoreCase);
            mdiHandler_ = mdiHandler ?? throw new ArgumentNullException(nameof(mdiHandler));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            // Offsets are listed by Index. The active offset is preselected, or the first in the
            // list when none is active, so the selection is null only if there are no offsets.
            AvailableWorkOffsets = new ReadOnlyCollection<WorkOffset>(((IIndexedOffsetProvider<WorkOffset>)workOffsetController).Offsets.Items.OrderBy(x => x.Index).ToList());
            SelectedWorkOffset = ((IIndexedOffsetProvider<WorkOffset>)workOffsetController).GetActiveOffset() ?? AvailableWorkOffsets.FirstOrDefault();

            // Rebuilds the command whenever any input changes, and a non-null result means the
            // inputs are valid. The result is combined with the MDI handler's enabled stream and
            // delivered on the dispatcher, so the button state changes on the UI thread.
            var canMove = this.WhenAnyValue(x => x.SelectedWorkOffset, x => x.SelectedMode, x => x.Targets, x => x.Feed)
                .Select(values => TryBuildCommand(Targets, out _) != null)
                .CombineLatest(mdiHandler.EnabledObs, (valid, mdiEnabled) => valid && mdiEnabled)
                .ObserveOn(schedulerProvider.Dispatcher);
            MoveCommand = ReactiveCommand.Create(ExecuteMove, canMove);

            // Go-to-zero needs a selected offset, an enabled MDI handler and at least one zeroable
            // axis. The axis list is fixed after construction, so only the offset and the MDI
            // state are watched.
            var canGoZero = this.WhenAnyValue(x => x.SelectedWorkOffset)
                .CombineLatest(mdiHandler.EnabledObs, (offset, enabled) => offset != null && enabled && GetSafeGoZeroAxes().Any())
                .ObserveOn(schedulerProvider.Dispatcher);
            GoZeroCommand = ReactiveCommand.Create(ExecuteGoZero, canGoZero);

            // Both commands send an empty MachineMoveCommand, so the target point comes from the
            // handler itself. Each command's enablement follows its handler's EnabledObs.
            MoveToSelectedCommand = ReactiveCommand.Create(() => selectedPointHandler.Execute(new MachineMoveCommand()), selectedPointHandler.EnabledObs.ObserveOn(schedulerProvider.Dispatcher));
            MoveToLastCommand = ReactiveCommand.Create(() => lastExecutedHandler.Execute(new MachineMoveCommand()), lastExecutedHandler.EnabledObs.ObserveOn(schedulerProvider.Dispatcher));
            cleanup_.Add(MoveCommand);
            cleanup_.Add(GoZeroCommand);
            cleanup_.Add(MoveToSelectedCommand);
            cleanup_.Add(MoveToLastCommand);
            // Sets the first preview and message. With empty targets this shows "Enter at least
            // one axis target.", or "Select a target WCS." when there is no offset.
            RefreshPreview();
        }

        /// <summary>
        /// Sends a key-lock request tagged with this instance. UnlockKeys sends the matching
        /// release, and Dispose calls it.
        /// </summary>
        public void LockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
        }

        public void UnlockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false));
        }

        private void ExecuteMove()
        {
            // Builds the line again from the current inputs rather than reusing CommandPreview, so
            // nothing is sent if the inputs are no longer valid.
            var command = TryBuildCommand(Targets, out _);
            if (command != null)
            {
                mdiHandler_.Execute(new MachineMdiCommand(command, 120000, true, true));
            }
        }

        private void ExecuteGoZero()
        {
            if (SelectedWorkOffset == null)
            {
                return;
            }

            // Each safe axis gets a zero target. For example, real axes X, Y, Z, A give "X0 Y0
            // A0", and with offset "G54" the sent line is "G11 P54 X0 Y0 A0".
            var axes = string.Join(" ", GetSafeGoZeroAxes().Select(x => x + "0"));
            if (!string.IsNullOrWhiteSpace(axes))
            {
                mdiHandler_.Execute(new MachineMdiCommand(
                    $"G11 P{SelectedWorkOffset.Name.TrimStart('G')} {axes}", 120000, true, true));
            }
        }

        /// <summary>
        /// Yields the upper-cased coordinates of real axes that are in SafeMoveAxes, minus Z and W,
        /// in axis index order.
        /// </summary>
        private IEnumerable<string> GetSafeGoZeroAxes()
        {
            return axes_
                .Select(x => x.Coordinate.Value.ToUpperInvariant())
                .Where(x => !x.Equals("Z", StringComparison.OrdinalIgnoreCase)
                    && !x.Equals("W", StringComparison.OrdinalIgnoreCase)
                    && SafeMoveAxes.Contains(x));
        }

        private void RefreshPreview()
        {
            var command = TryBuildCommand(Targets, out var error);
            CommandPreview = command ?? string.Empty;
            ValidationMessage = error ?? string.Empty;
        }

        /// <summary>
        /// Returns the MDI line for the current inputs, or null with error set to the first failing
        /// check. The checks run in this order: offset, mode, each token in turn, at least one
        /// token, then feed rate, and this order decides which message the user sees.
        /// </summary>
        private string TryBuildCommand(string targetText, out string error)
        {
            error = null;
            if (SelectedWorkOffset == null)
            {
                error = "Select a target WCS.";
                return null;
            }
            if (!MoveModes.Contains(SelectedMode))
            {
                error = "Select a move mode.";
                return null;
            }

            var parsed = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Separators are space, comma and semicolon, and empty pieces are dropped, so "X10,
            // Y-5" gives the tokens "X10" and "Y-5". Null text is treated as empty.
            foreach (var token in (targetText ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = TargetPattern.Match(token);
                // An unknown axis letter and a malformed token both produce the same message.
                if (!match.Success || !availableAxes_.Contains(match.Groups[1].Value))
                {
                    error = $"Invalid target: {token}";
                    return null;
                }

                var axis = match.Groups[1].Value.ToUpperInvariant();
                // Duplicates are detected after upper-casing, so "x1 X2" fails on X.
                if (!seen.Add(axis))
                {
                    error = $"Duplicate axis: {axis}";
                    return null;
                }
                if (string.Equals(SelectedMode, "Safe", StringComparison.Ordinal)
                    && !SafeMoveAxes.Contains(axis))
                {
                    error = $"Safe mode does not support axis {axis}.";
                    return null;
                }
                // Parsed with the invariant culture, so the decimal separator is a dot whatever
                // the UI culture is.
                if (!double.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    error = $"Invalid value: {token}";
                    return null;
                }
                // Writes the value with at most six decimals and no trailing zeros: "x10.50"
                // becomes "X10.5" and "Y1.23456789" becomes "Y1.234568".
                parsed.Add($"{axis}{value.ToString("0.######", CultureInfo.InvariantCulture)}");
            }

            if (parsed.Count == 0)
            {
                error = "Enter at least one axis target.";
                return null;
            }

            var targets = string.Join(" ", parsed);
            // Safe mode drops the leading G from the offset name, so "G54" with targets "X10 Y5"
            // yields "G11 P54 X10 Y5". No feed is read in this mode.
            if (string.Equals(SelectedMode, "Safe", System.StringComparison.Ordinal))
            {
                return $"G11 P{SelectedWorkOffset.Name.TrimStart('G')} {targets}";
            }
            // Rapid and Feed use G90 absolute positioning with the offset name and G00 or G01,
            // e.g. "G90 G54 G00 X10 Y5".
            var data = new StringBuilder($"G90 {SelectedWorkOffset.Name} {(IsFeedMode ? "G01" : "G00")} {targets}");
            if (IsFeedMode)
            {
                // Feed is checked only in Feed mode and must parse and be above zero. "500"
                // appends " F500", while "0", "-1" or empty fails.
                if (!double.TryParse(Feed, NumberStyles.Float, CultureInfo.InvariantCulture, out var feed) || feed <= 0)
                {
                    error = "Enter a positive feed rate.";
                    return null;
                }
                data.Append(" F").Append(feed.ToString("0.######", CultureInfo.InvariantCulture));
            }
            return data.ToString();
        }

        public void Dispose()
        {
            // Releases the key lock before the commands are disposed, so the panel does not leave
            // keys locked once it is disposed.
            UnlockKeys();
            cleanup_.Dispose();
            GC.SuppressFinalize(this);
        }

        public bool IsFeedMode => string.Equals(SelectedMode, "Feed", StringComparison.Ordinal);

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GoZeroCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveToSelectedCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveToLastCommand { get; }

        public ReadOnlyCollection<WorkOffset> AvailableWorkOffsets { get; }

        public WorkOffset SelectedWorkOffset
        {
            get { return selectedWorkOffset_; }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value);
                RefreshPreview();
            }
        }

        public string SelectedMode
        {
            get { return selectedMode_; }
            set
            {
                // IsFeedMode is derived from SelectedMode, so its change is raised by hand after
                // the preview is refreshed.
                this.RaiseAndSetIfChanged(ref selectedMode_, value);
                RefreshPreview();
                this.RaisePropertyChanged(nameof(IsFeedMode));
            }
        }

        public string Targets
        {
            get { return targets_; }
            set
            {
                this.RaiseAndSetIfChanged(ref targets_, value);
                // HasTargets is derived from Targets and needs its own change notification.
                this.RaisePropertyChanged(nameof(HasTargets));
                RefreshPreview();
            }
        }

        public bool HasTargets => !string.IsNullOrWhiteSpace(Targets);

        public string Feed
        {
            get { return feed_; }
            set
            {
                this.RaiseAndSetIfChanged(ref feed_, value);
                RefreshPreview();
            }
        }

        public string CommandPreview
        {
            get { return commandPreview_; }
            private set { this.RaiseAndSetIfChanged(ref commandPreview_, value); }
        }

        public string ValidationMessage
        {
            get { return validationMessage_; }
            private set { this.RaiseAndSetIfChanged(ref validationMessage_, value); }
        }
    }
}
