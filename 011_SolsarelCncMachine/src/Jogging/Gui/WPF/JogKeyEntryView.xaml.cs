/*
 * ReactiveUI base type for the jog key entry view, typed to JogKeyEntryVm.
 */
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

public class JogKeyEntryViewBase : ReactiveUserControl<JogKeyEntryVm>;
