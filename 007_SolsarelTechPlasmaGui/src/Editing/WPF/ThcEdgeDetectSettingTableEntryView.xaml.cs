/*
 * Declares the non-generic reactive base class for a settings-table entry view.
 */
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

public class ThcEdgeDetectSettingTableEntryViewBase : ReactiveUserControl<ThcEdgeDetectSettingTableEntryVm>
{}
