/*
 * Copies the issues it is given into a list and chooses the prompt from them. Any issue that is
 * not a warning makes the prompt say the program cannot run; otherwise the prompt asks whether to
 * run anyway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    /// <summary>
    /// The issues the pre-run checks found for a program, under a prompt for the operator.
    /// </summary>
    public class PreRunChecksVm : VmBase
    {
        public string Prompt { get; }

        public IReadOnlyList<PreRunIssue> Issues { get; }

        public PreRunChecksVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IEnumerable<PreRunIssue> issues)
            : base(schedulerProvider, translator)
        {
            // The copy is taken once, so later changes to the passed sequence do not show; an
            // empty sequence gives the warnings prompt.
            Issues = issues?.ToList() ?? throw new ArgumentNullException(nameof(issues));
            Title = Translator.Translate("Pre-run checks");
            Prompt = Issues.Any(i => !i.IsWarning)
                ? Translator.Translate("The program cannot run until these issues are resolved.")
                : Translator.Translate("Run the program despite these warnings?");
        }
    }
}
