/*
 * Presents the workspace's active NC program as numbered source lines and follows the block that
 * the workspace reports as active. While the view model is active, it rebuilds the lines whenever
 * the workspace's ActiveDocument changes, and it updates SelectedIndex from each block on
 * ActiveBlockObs; both subscriptions run on the dispatcher scheduler. When there is no program or
 * the main file is empty, a one-line placeholder titled "No Program Loaded" is shown. Key locking
 * is forwarded to an optional handler.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// One displayed row: a 1-based line number and the raw text of that line.
    /// </summary>
    public class NcCodeDisplayLineVm
    {
        public int LineNumber { get; }

        public string LineContents { get; }

        public NcCodeDisplayLineVm(int line, string contents)
        {
            this.LineNumber = line;
            this.LineContents = contents;
        }
    }

    public class NcCodeDisplayVm : VmBase
    {
        private readonly INcProgramWorkspace ncWorkspace_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;

        private int selectedIndex_;
        public int SelectedIndex
        {
            get => this.selectedIndex_;
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectedIndex_, value);
            }
        }

        private List<NcCodeDisplayLineVm> programLines_;
        public List<NcCodeDisplayLineVm> ProgramLines
        {
            get => this.programLines_;
            private set
            {
                this.RaiseAndSetIfChanged(ref this.programLines_, value);
            }
        }

        public NcCodeDisplayVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            INcProgramWorkspace ncWorkspace,
            ICommandHandler<LockKeysCommand> keyLocker = null) :
            base(schedulerProvider, translator)
        {
            this.ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException(nameof(ncWorkspace));
            this.keyLocker_ = keyLocker;
            // Fills in the placeholder up front so that ProgramLines is not null before
            // activation.
            AssignDefaultProgram();

            // These subscriptions exist only while the view model is activated and are disposed on
            // deactivation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                .ObserveOn(SchedulerProvider.Dispatcher).Subscribe(prog =>
                {
                    // Cleared first; each path below then assigns either the placeholder or the
                    // new list.
                    this.ProgramLines = null;

                    if (prog?.InterpMainFile?.File?.RawContents == null || prog.InterpMainFile.File.RawContents.Length == 0)
                    {
                        AssignDefaultProgram();
                        return;
                    }

                    List<NcCodeDisplayLineVm> lines = new List<NcCodeDisplayLineVm>();
                    for (int i = 0; i < prog.InterpMainFile.File.RawContents.Length; i++)
                    {
                        lines.Add(new NcCodeDisplayLineVm(i + 1, prog.InterpMainFile.File.RawContents[i]));
                    }

                    // The title comes from the workspace only when a program is shown; otherwise
                    // the placeholder title stays.
                    this.Title = this.ncWorkspace_.Title;
                    this.ProgramLines = lines;
                }).DisposeWith(disposables);

                this.ncWorkspace_.ActiveBlockObs.ObserveOn(SchedulerProvider.Dispatcher).Subscribe(block =>
                {
                    // A null block leaves the previous selection in place.
                    if (block != null)
                    {
                        this.SelectedIndex = block.LineNumber;
                    }
                }).DisposeWith(disposables);
            });
        }

        public void LockKeys()
        {
            // Does nothing when no handler was given; UnlockKeys behaves the same way.
            this.keyLocker_?.Execute(new LockKeysCommand(this, true));
        }

        public void UnlockKeys()
        {
            this.keyLocker_?.Execute(new LockKeysCommand(this, false));
        }

        private void AssignDefaultProgram()
        {
            this.Title = InterpGuiStrings.AutoDefaultProgramTitle;
            this.ProgramLines = new List<NcCodeDisplayLineVm>
            {
                new NcCodeDisplayLineVm(1, string.Empty)
            };
        }
    }
}
