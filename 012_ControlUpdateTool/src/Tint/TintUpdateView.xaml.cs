/*
 * Gives the tint update view a non-generic base class typed to TintUpdateVm.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;


namespace ControlUpdateTool.Tint;

public class TintUpdateViewBase : ReactiveUserControl<TintUpdateVm> { }
