/*
 * Maps each view model type used by the Mint WPF interface to the control that renders it. It does
 * this by registering factories in Splat's mutable locator under IViewFor<T> service types, which
 * is where ReactiveUI's view location looks them up. RegisterViews only fills the registry and
 * resolves nothing itself. Most entries use the default contract and a factory that builds a new
 * control on each resolve. A few also register under the "Toolbar" or "ToolbarChild" contracts, so
 * toolbar hosts can get a different control for the same view model, and one entry is a lazy
 * singleton.
 */
using System.Windows.Media;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Cnc.Velsadex;
using Solsarel.Cnc.Gui.Cam.WPF.Wizards;
using Solsarel.Cnc.Gui.Infrastructure;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Interp.Gui.WPF;
using Solsarel.Cnc.Machine.Attachments.Gui;
using Solsarel.Cnc.Machine.Attachments.Gui.WPF;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Cnc.Machine.Automatic.Gui.WPF;
using Solsarel.Cnc.Machine.Axis.Gui;
using Solsarel.Cnc.Machine.Axis.Gui.WPF;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Cnc.Machine.Io.Gui.WPF;
using Solsarel.Cnc.Machine.Jogging.Gui;
using Solsarel.Cnc.Machine.Jogging.Gui.WPF;
using Solsarel.Cnc.Machine.Lifter.Gui;
using Solsarel.Cnc.Machine.Lifter.Gui.WPF;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Cnc.Machine.Launching.Gui.WPF;
using Solsarel.Cnc.Machine.Mdi.Gui;
using Solsarel.Cnc.Machine.Mdi.Gui.WPF;
using Solsarel.Cnc.Machine.Notifications.Gui;
using Solsarel.Cnc.Machine.Notifications.Gui.WPF;
using Solsarel.Cnc.Machine.Offsets.Tooling.Gui;
using Solsarel.Cnc.Machine.Offsets.Tooling.Gui.WPF;
using Solsarel.Cnc.Machine.Offsets.Work.Gui;
using Solsarel.Cnc.Machine.Offsets.Work.Gui.WPF;
using Solsarel.Cnc.Machine.Override.Gui;
using Solsarel.Cnc.Machine.Override.Gui.WPF;
using Solsarel.Cnc.Machine.Pose.Gui;
using Solsarel.Cnc.Machine.Pose.Gui.WPF;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Machine.Probing.Gui;
using Solsarel.Cnc.Machine.Probing.Gui.WPF;
using Solsarel.Cnc.Machine.Spindle.Gui;
using Solsarel.Cnc.Machine.Spindle.Gui.WPF;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Cnc.Machine.Tooling.Gui.WPF;
using Solsarel.Cnc.Plasma;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Cnc.Plasma.Gui.Selection.WPF.Interface;
using Solsarel.Cnc.Plasma.Gui.WPF;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Core.Gui.Toolbar.WPF;
using Solsarel.Core.Tasks.Gui;
using Solsarel.Mint.Popups;
using Solsarel.Mint.Popups.Gui;
using Solsarel.Mint.Settings.Gui;
using Solsarel.Mint.Updating;
using Solsarel.Mint.Workspaces;
using Solsarel.Mint.Workspaces.Mdi;
using Solsarel.Mint.Workspaces.Offsets;
using Solsarel.Mint.Workspaces.Plasma;
using Solsarel.Mint.Workspaces.Status;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using Solsarel.Tech.Plasma.Gui.Editing.WPF;
using Solsarel.Tech.Plasma.Gui.Selection;
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;
using ReactiveUI;
using Splat;

namespace Solsarel.Mint;

public partial class Bootstrapper {
	/// <summary>
	/// Each call adds an entry keyed by service type and contract. Splat returns null for a key
	/// that was never registered, so these entries must be in place before the first view for any
	/// of these models is requested. Keys are exact Type objects, so a subclass, or another closed
	/// generic of a registered view model, does not match any line here and needs its own
	/// registration.
	/// </summary>
	private void RegisterViews() {
		// The factory lambda runs on every resolve, so each host that asks for
		// IViewFor<RadioButtonGroupVm> gets a fresh RadioButtonGroupView. The same holds for every
		// Register call in this method.
		Locator.CurrentMutable.Register(() => new RadioButtonGroupView(), typeof(IViewFor<RadioButtonGroupVm>));
		Locator.CurrentMutable.Register(() => new RadioButtonView(), typeof(IViewFor<RadioButtonVm>));
		Locator.CurrentMutable.Register(() => new IndexedCommonCommandToolbarItemView(), typeof(IViewFor<IndexedCommonCommandToolbarItemVm>));
		// The key is the closed type TitledValueVm<string>, so a TitledValueVm with any other type
		// argument finds no view here. Doubles go through the separate TitledDoubleTextBoxVm on
		// the next line.
		Locator.CurrentMutable.Register(() => new TitledStringInputTextBoxView(), typeof(IViewFor<TitledValueVm<string>>));
		Locator.CurrentMutable.Register(() => new TitledDoubleInputTextBoxView(), typeof(IViewFor<TitledDoubleTextBoxVm>));
		Locator.CurrentMutable.Register(() => new IntInputUpDownTextBoxView(), typeof(IViewFor<IntInputUpDownTextBoxVm>));
		// This is the default-contract view for MenuCommandVm: a lookup without a contract gets
		// MenuCommandView, while the next two lines give toolbar hosts a different control.
		Locator.CurrentMutable.Register(() => new MenuCommandView(), typeof(IViewFor<MenuCommandVm>));
		// Resolving IViewFor<MenuCommandVm> with the "Toolbar" contract returns
		// ToolbarMenuCommandView rather than the MenuCommandView above. Each contract is a
		// separate key, so this line and the "ToolbarChild" line below both need their own
		// registration even though they build the same type.
		Locator.CurrentMutable.Register(() => new ToolbarMenuCommandView(), typeof(IViewFor<MenuCommandVm>), "Toolbar");
		Locator.CurrentMutable.Register(() => new ToolbarMenuCommandView(), typeof(IViewFor<MenuCommandVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new MenuCheckableSubCommandView(), typeof(IViewFor<MenuCheckableSubCommandVm>));
		Locator.CurrentMutable.Register(() => new MenuContentView(), typeof(IViewFor<MenuContentVm>));
		Locator.CurrentMutable.Register(() => new MenuSubCommandView(), typeof(IViewFor<MenuSubCommandVm>));
		// MenuVm has a default entry and a "ToolbarChild" entry, but unlike MenuCommandVm it has
		// no "Toolbar" entry in this method.
		Locator.CurrentMutable.Register(() => new MenuView(), typeof(IViewFor<MenuVm>));
		Locator.CurrentMutable.Register(() => new ToolbarMenuView(), typeof(IViewFor<MenuVm>), "ToolbarChild");
		// WorkspaceToolbarMenuEntryVm and MachineHealthToolbarMenuVm are registered here only
		// under "ToolbarChild", so a lookup without that contract finds no view for them among
		// these entries. The health toolbar content on the line after them is registered only
		// under the default contract.
		Locator.CurrentMutable.Register(() => new WorkspaceToolbarMenuEntryView(), typeof(IViewFor<WorkspaceToolbarMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new MachineHealthToolbarMenuView(), typeof(IViewFor<MachineHealthToolbarMenuVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new MachineHealthToolbarContentView(), typeof(IViewFor<MachineHealthToolbarContentVm>));
		Locator.CurrentMutable.Register(() => new MenuGroupView(), typeof(IViewFor<MenuGroupVm>));
		// MenuGroupVm gets a "Toolbar" variant but no "ToolbarChild" one. The contract strings are
		// compared as exact dictionary keys, so they must match the strings hosts pass when
		// resolving, character for character.
		Locator.CurrentMutable.Register(() => new ToolbarMenuGroupView(), typeof(IViewFor<MenuGroupVm>), "Toolbar");
		Locator.CurrentMutable.Register(() => new IconCheckBoxView(), typeof(IViewFor<IconCheckBoxVm>));

		// Background task view models from the core tasks namespace are shown with Mint-specific
		// controls.
		Locator.CurrentMutable.Register(() => new MintBackgroundTaskView(), typeof(IViewFor<BackgroundTaskVm>));
		Locator.CurrentMutable.Register(() => new MintBackgroundTasksView(), typeof(IViewFor<BackgroundTasksVm>));

		// Each bit and lockout menu entry view is built with Brushes.Red and true. Each is
		// registered twice with identical factories, once for the default contract and once for
		// "ToolbarChild", so both hosts get the same control type and constructor arguments.
		// Editing the arguments on one line of a pair and not the other makes the two hosts
		// differ.
		Locator.CurrentMutable.Register(() => new BitInputMenuEntryView(Brushes.Red, true), typeof(IViewFor<BitInputMenuEntryVm>));
		Locator.CurrentMutable.Register(() => new BitInputMenuEntryView(Brushes.Red, true), typeof(IViewFor<BitInputMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new OverridableBitInputMenuEntryView(Brushes.Red, true), typeof(IViewFor<OverridableBitInputMenuEntryVm>));
		Locator.CurrentMutable.Register(() => new OverridableBitInputMenuEntryView(Brushes.Red, true), typeof(IViewFor<OverridableBitInputMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new BitOutputMenuEntryView(Brushes.Red, true), typeof(IViewFor<BitOutputMenuEntryVm>));
		Locator.CurrentMutable.Register(() => new BitOutputMenuEntryView(Brushes.Red, true), typeof(IViewFor<BitOutputMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new ThcLockoutMenuEntryView(Brushes.Red, true), typeof(IViewFor<ThcLockoutMenuEntryVm>));
		Locator.CurrentMutable.Register(() => new ThcLockoutMenuEntryView(Brushes.Red, true), typeof(IViewFor<ThcLockoutMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new ThcEdgeLockoutMenuEntryView(Brushes.Red, true), typeof(IViewFor<ThcEdgeLockoutMenuEntryVm>));
		Locator.CurrentMutable.Register(() => new ThcEdgeLockoutMenuEntryView(Brushes.Red, true), typeof(IViewFor<ThcEdgeLockoutMenuEntryVm>), "ToolbarChild");
		Locator.CurrentMutable.Register(() => new DigitalReadoutRowView(), typeof(IViewFor<DigitalReadoutRowVm>));
		Locator.CurrentMutable.Register(() => new DigitalReadoutView(), typeof(IViewFor<DigitalReadoutVm>));
		Locator.CurrentMutable.Register(() => new MdiControlView(), typeof(IViewFor<MdiControlVm>));
		Locator.CurrentMutable.Register(() => new JogIncrementSelectionView(), typeof(IViewFor<JogIncrementSelectionVm>));
		Locator.CurrentMutable.Register(() => new ManualMachineControlPanelView(), typeof(IViewFor<ManualMachineControlPanelVm>));
		Locator.CurrentMutable.Register(() => new MachineMovePanelView(), typeof(IViewFor<MachineMovePanelVm>));
		// Each mouse jog layout has its own view model type and view, one pair per line. A new
		// layout needs both types and a line here, because exact-type keys give no fallback from a
		// layout's view model to MouseJogView.
		Locator.CurrentMutable.Register(() => new MouseJogView(), typeof(IViewFor<MouseJogVm>));
		Locator.CurrentMutable.Register(() => new MouseJog3LView(), typeof(IViewFor<MouseJog3LVm>));
		Locator.CurrentMutable.Register(() => new MouseJog3L1RView(), typeof(IViewFor<MouseJog3L1RVm>));
		Locator.CurrentMutable.Register(() => new MouseJog3L2RView(), typeof(IViewFor<MouseJog3L2RVm>));
		Locator.CurrentMutable.Register(() => new MouseJog4L1RBView(), typeof(IViewFor<MouseJog4L1RBVm>));
		Locator.CurrentMutable.Register(() => new MouseJog4L2RCView(), typeof(IViewFor<MouseJog4L2RCVm>));
		Locator.CurrentMutable.Register(() => new MouseJog4L2RAView(), typeof(IViewFor<MouseJog4L2RAVm>));
		Locator.CurrentMutable.Register(() => new MouseJog4L3RView(), typeof(IViewFor<MouseJog4L3RVm>));
		// Register takes an untyped factory, so nothing at compile time checks that the object it
		// builds implements the interface named by the key. This applies to every line here,
		// including this control without the View suffix.
		Locator.CurrentMutable.Register(() => new AutoControlToolbarItem(), typeof(IViewFor<AutoControlToolbarItemVm>));
		Locator.CurrentMutable.Register(() => new AutoControlView(), typeof(IViewFor<AutoControlVm>));
		Locator.CurrentMutable.Register(() => new PreRunChecksView(), typeof(IViewFor<PreRunChecksVm>));
		Locator.CurrentMutable.Register(() => new RemoteServiceStartupFailureView(), typeof(IViewFor<RemoteServiceStartupFailureVm>));
		Locator.CurrentMutable.Register(() => new NotificationPopupView(), typeof(IViewFor<NotificationPopupVm>));
		Locator.CurrentMutable.Register(() => new NotificationView(), typeof(IViewFor<NotificationVm>));
		Locator.CurrentMutable.Register(() => new WorkOffsetShortcutView(), typeof(IViewFor<WorkOffsetShortcutVm>));
		Locator.CurrentMutable.Register(() => new CurrentCommandsView(), typeof(IViewFor<CurrentCommandsVm>));
		Locator.CurrentMutable.Register(() => new RangedOverrideView(), typeof(IViewFor<RangedOverrideVm>));
		Locator.CurrentMutable.Register(() => new MachineOverrideView(), typeof(IViewFor<MachineOverrideVm>));

		Locator.CurrentMutable.Register(() => new PlasmaTechSelectionView(), typeof(IViewFor<PlasmaTechSelectionVm>));
		Locator.CurrentMutable.Register(() => new PlasmaThcDebugView(), typeof(IViewFor<PlasmaThcDebugVm>));
		Locator.CurrentMutable.Register(() => new MachineCutSettingOverrideView(), typeof(IViewFor<MachineCutSettingOverrideVm>));
		Locator.CurrentMutable.Register(() => new CutSettingOverrideView(), typeof(IViewFor<CutSettingOverrideVm>));
		Locator.CurrentMutable.Register(() => new CutSettingSelectionView(), typeof(IViewFor<CutSettingSelectionVm>));
		Locator.CurrentMutable.Register(() => new CutSettingSummaryView(), typeof(IViewFor<CutSettingSummaryVm>));
		// The view's name differs from its key: PlasmaSelectionSummaryView renders
		// MultiPlasmaCutSettingSummaryVm, so searching by the view model's name is the reliable
		// way to find this pairing.
		Locator.CurrentMutable.Register(() => new PlasmaSelectionSummaryView(), typeof(IViewFor<MultiPlasmaCutSettingSummaryVm>));
		Locator.CurrentMutable.Register(() => new MaterialAndProfileSelectionView(), typeof(IViewFor<MaterialAndProfileSelectionVm>));
		Locator.CurrentMutable.Register(() => new MultiplePlasmaTechRepositorySelectionView(), typeof(IViewFor<MultiplePlasmaTechRepositorySelectionVm>));

		Locator.CurrentMutable.Register(() => new AxisDynamicConfigView(), typeof(IViewFor<AxisDynamicConfigVm>));
		Locator.CurrentMutable.Register(() => new ManualToolChangeView(), typeof(IViewFor<ManualToolChangeVm>));
		Locator.CurrentMutable.Register(() => new ActiveAttachmentOptionsView(), typeof(IViewFor<ActiveAttachmentOptionsVm>));
		Locator.CurrentMutable.Register(() => new DrillControlPanelView(), typeof(IViewFor<DrillControlPanelVm>));
		Locator.CurrentMutable.Register(() => new ProbeControlPanelView(), typeof(IViewFor<ProbeControlPanelVm>));

		// The NC display view models each have their own view. MachineAwareNcDisplayVm and
		// PlasmaDebugMachineAwareNcDisplayVm are separate keys, so neither picks up the other's
		// control.
		Locator.CurrentMutable.Register(() => new NcDisplayView(), typeof(IViewFor<NcDisplayVm>));
		Locator.CurrentMutable.Register(() => new MachineAwareNcDisplayView(), typeof(IViewFor<MachineAwareNcDisplayVm>));
		Locator.CurrentMutable.Register(() => new MachineNcStatisticsView(), typeof(IViewFor<MachineNcStatisticsVm>));
		Locator.CurrentMutable.Register(() => new PlasmaDebugMachineAwareNcDisplayView(), typeof(IViewFor<PlasmaDebugMachineAwareNcDisplayVm>));
		// NcCodeDisplayVm gets a fresh view on every resolve, unlike the graphic display
		// registered next.
		Locator.CurrentMutable.Register(() => new NcCodeDisplayView(), typeof(IViewFor<NcCodeDisplayVm>));
		// The only registration made as a lazy singleton: every resolve of
		// IViewFor<NcGraphicDisplayVm> returns the same VelsadexNcGraphicDisplayView, built on
		// first request. A WPF element can have only one visual parent, so two places showing this
		// view at once would contend for one instance; changing it to Register would give each
		// host its own view instead.
		Locator.CurrentMutable.RegisterLazySingleton(() => new VelsadexNcGraphicDisplayView(), typeof(IViewFor<NcGraphicDisplayVm>));
		// After the singleton, registration returns to the per-resolve pattern. HistoryView, a few
		// lines down, is the control for NotificationsHistoryVm despite the differing names.
		Locator.CurrentMutable.Register(() => new MainSettingsView(), typeof(IViewFor<MainSettingsVm>));
		Locator.CurrentMutable.Register(() => new HistoryView(), typeof(IViewFor<NotificationsHistoryVm>));
		Locator.CurrentMutable.Register(() => new MdiWorkspaceView(), typeof(IViewFor<MdiWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new MdiCommandView(), typeof(IViewFor<MdiCommandVm>));
		Locator.CurrentMutable.Register(() => new MachineControlsView(), typeof(IViewFor<MachineControlsVm>));
		// Plasma
		Locator.CurrentMutable.Register(() => new PlasmaWorkspaceView(), typeof(IViewFor<PlasmaWorkspaceVm>));
		// The plasma workspace uses separate view models for tech selection, THC control and torch
		// control, and each is mapped here to its own view.
		Locator.CurrentMutable.Register(() => new PlasmaWorkspaceTechSelectionView(), typeof(IViewFor<PlasmaWorkspaceTechSelectionVm>));
		Locator.CurrentMutable.Register(() => new PlasmaThcControlView(), typeof(IViewFor<PlasmaThcControlVm>));
		Locator.CurrentMutable.Register(() => new PlasmaTorchControlView(), typeof(IViewFor<PlasmaTorchControlVm>));
		// Order only matters when two lines share both a service type and a contract, because
		// Splat returns the last registration for a key. No key repeats within this method, so
		// moving these lines changes nothing.
		Locator.CurrentMutable.Register(() => new MachineStatusWorkspaceView(), typeof(IViewFor<MachineStatusWorkspaceVm>));
		// Each probing wizard view model has its own entry, independent of the WizardWorkspaceVm
		// entry. A new wizard needs its own pair here before its view can be located.
		Locator.CurrentMutable.Register(() => new WizardWorkspaceView(), typeof(IViewFor<WizardWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new ProbeRoundTubeWizardView(), typeof(IViewFor<ProbeRoundTubeWizardVm>));
		Locator.CurrentMutable.Register(() => new ProbeRectangularTubeWizardView(), typeof(IViewFor<ProbeRectangularTubeWizardVm>));
		Locator.CurrentMutable.Register(() => new ProbeLevelSurfaceWizardView(), typeof(IViewFor<ProbeLevelSurfaceWizardVm>));
		Locator.CurrentMutable.Register(() => new ProbeAxisCenterWizardView(), typeof(IViewFor<ProbeAxisCenterWizardVm>));
		Locator.CurrentMutable.Register(() => new ProbeAxisAlignmentWizardView(), typeof(IViewFor<ProbeAxisAlignmentWizardVm>));
		Locator.CurrentMutable.Register(() => new SingleProbeWizardView(), typeof(IViewFor<SingleProbeWizardVm>));
		Locator.CurrentMutable.Register(() => new ProbeCornerWizardView(), typeof(IViewFor<ProbeCornerWizardVm>));
		Locator.CurrentMutable.Register(() => new WorkProbeCalibrationWizardView(), typeof(IViewFor<WorkProbeCalibrationWizardVm>));
		Locator.CurrentMutable.Register(() => new WorkProbeStressWizardView(), typeof(IViewFor<WorkProbeStressWizardVm>));
		Locator.CurrentMutable.Register(() => new WorkProbeOverrideView(), typeof(IViewFor<WorkProbeOverrideVm>));

		Locator.CurrentMutable.Register(() => new TubeCutWizardView(), typeof(IViewFor<TubeCutWizardVm>));
		Locator.CurrentMutable.Register(() => new TubePartView(), typeof(IViewFor<TubePartVm>));
		Locator.CurrentMutable.Register(() => new SpindleOverrideView(), typeof(IViewFor<SpindleOverrideVm>));
		// FlashMachineConfigurationView renders FlashMachineConfigVm, whose name is shorter than
		// the view's. The option entry on the next line keeps matching names.
		Locator.CurrentMutable.Register(() => new FlashMachineConfigurationView(), typeof(IViewFor<FlashMachineConfigVm>));
		Locator.CurrentMutable.Register(() => new FlashMachineConfigurationOptionView(), typeof(IViewFor<FlashMachineConfigurationOptionVm>));
		Locator.CurrentMutable.Register(() => new MachineInfoView(), typeof(IViewFor<MachineInfoVm>));
		// Config and Settings view models are separate keys. Attachment, TiltHead, Probe,
		// ToolChanger and Lifter have both a Config and a Settings entry in this stretch, while
		// ToolProbe has only a Config entry. AxisDynamicConfigVm was registered earlier, alongside
		// the panels.
		Locator.CurrentMutable.Register(() => new AttachmentConfigView(), typeof(IViewFor<AttachmentConfigVm>));
		Locator.CurrentMutable.Register(() => new TiltHeadConfigView(), typeof(IViewFor<TiltHeadConfigVm>));
		Locator.CurrentMutable.Register(() => new ProbeConfigView(), typeof(IViewFor<ProbeConfigVm>));
		Locator.CurrentMutable.Register(() => new ToolProbeConfigView(), typeof(IViewFor<ToolProbeConfigVm>));
		Locator.CurrentMutable.Register(() => new ToolChangerConfigView(), typeof(IViewFor<ToolChangerConfigVm>));
		Locator.CurrentMutable.Register(() => new LifterConfigView(), typeof(IViewFor<LifterConfigVm>));
		Locator.CurrentMutable.Register(() => new AttachmentSettingsView(), typeof(IViewFor<AttachmentSettingsVm>));
		Locator.CurrentMutable.Register(() => new TiltHeadSettingsView(), typeof(IViewFor<TiltHeadSettingsVm>));
		Locator.CurrentMutable.Register(() => new AxisDynamicSettingsView(), typeof(IViewFor<AxisDynamicSettingsVm>));
		Locator.CurrentMutable.Register(() => new ProbeSettingsView(), typeof(IViewFor<ProbeSettingsVm>));
		Locator.CurrentMutable.Register(() => new LifterSettingsView(), typeof(IViewFor<LifterSettingsVm>));
		Locator.CurrentMutable.Register(() => new PlasmaSettingsView(), typeof(IViewFor<PlasmaSettingsVm>));
		Locator.CurrentMutable.Register(() => new ThcGlobalSettingsView(), typeof(IViewFor<ThcGlobalSettingsVm>));
		Locator.CurrentMutable.Register(() => new TubeStabilizerSettingsView(), typeof(IViewFor<TubeStabilizerSettingsVm>));
		Locator.CurrentMutable.Register(() => new DrillSettingsView(), typeof(IViewFor<DrillSettingsVm>));
		Locator.CurrentMutable.Register(() => new ToolChangerSettingsView(), typeof(IViewFor<ToolChangerSettingsVm>));
		// UserPopupsVm and UserPopupVm differ by one letter but are separate keys with separate
		// views.
		Locator.CurrentMutable.Register(() => new AboutView(), typeof(IViewFor<AboutVm>));
		Locator.CurrentMutable.Register(() => new UserSettingsView(), typeof(IViewFor<UserSettingsVm>));
		Locator.CurrentMutable.Register(() => new UserPopupsView(), typeof(IViewFor<UserPopupsVm>));
		Locator.CurrentMutable.Register(() => new UserPopupView(), typeof(IViewFor<UserPopupVm>));

		// JogKeyEntryVm and JogKeyMapVm are keyed separately from KeyJogConfigVm and
		// InputBindingSettingsVm, so each needs its own line.
		Locator.CurrentMutable.Register(() => new KeyJogConfigView(), typeof(IViewFor<KeyJogConfigVm>));
		Locator.CurrentMutable.Register(() => new InputBindingSettingsView(), typeof(IViewFor<InputBindingSettingsVm>));
		Locator.CurrentMutable.Register(() => new JogKeyEntryView(), typeof(IViewFor<JogKeyEntryVm>));
		Locator.CurrentMutable.Register(() => new JogKeyMapView(), typeof(IViewFor<JogKeyMapVm>));
		Locator.CurrentMutable.Register(() => new OffsetWorkspaceView(), typeof(IViewFor<OffsetWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new ToolOffsetsView(), typeof(IViewFor<ToolOffsetsVm>));
		// WorkOffsetsView, a plural name, is the control for WorkOffsetVm, a singular name.
		// WorkOffsetShortcutVm, registered earlier, has its own view.
		Locator.CurrentMutable.Register(() => new WorkOffsetsView(), typeof(IViewFor<WorkOffsetVm>));
		Locator.CurrentMutable.Register(() => new ToolChangerActionsView(), typeof(IViewFor<ToolChangerActionsVm>));
		Locator.CurrentMutable.Register(() => new ToolStatusView(), typeof(IViewFor<ToolStatusVm>));

		Locator.CurrentMutable.Register(() => new PlasmaTechRepositoryView(), typeof(IViewFor<PlasmaTechRepositoryVm>));
		Locator.CurrentMutable.Register(() => new PlasmaTechRepositoryDescriptionView(), typeof(IViewFor<PlasmaTechRepositoryDescriptionVm>));
		// The editor's key is the Mint-specific MintMultiPlasmaTechEditorWorkspaceVm. On the
		// statistics line below, the view is named MultiPlasma while its view model is named
		// MultiplePlasma.
		Locator.CurrentMutable.Register(() => new MultiPlasmaTechEditorWorkspaceView(), typeof(IViewFor<MintMultiPlasmaTechEditorWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new MultiPlasmaConsumableManagementWorkspaceView(), typeof(IViewFor<MultiPlasmaConsumableManagementWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new MultiPlasmaConsumableStatisticsWorkspaceView(), typeof(IViewFor<MultiplePlasmaConsumableStatisticsWorkspaceVm>));
		Locator.CurrentMutable.Register(() => new PlasmaTechTabView(), typeof(IViewFor<PlasmaTechTabVm>));

		// One non-generic view class backs two repository view models.
		// UniqueEntityRepositoryVm<Consumable> and UniqueEntityRepositoryVm<ConsumableGroup> are
		// distinct Type objects, so each closed type needs its own line, and a repository of any
		// other entity type gets no view from these.
		Locator.CurrentMutable.Register(() => new UniqueEntityRepositoryView(), typeof(IViewFor<UniqueEntityRepositoryVm<Consumable>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityRepositoryView(), typeof(IViewFor<UniqueEntityRepositoryVm<ConsumableGroup>>));

		// UniqueEntityEntryView is shared by eight closed UniqueEntityEntryVm types and by
		// ConsumableGroupAliasEntryVm. Each resolve builds a separate instance, so the one view
		// class has to work with each of these model types.
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<Consumable>>));
		// ConsumableGroupAliasEntryVm is keyed by its own type, so it needs this line even though
		// it shares the generic entry view.
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<ConsumableGroupAliasEntryVm>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<PlasmaProcess>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<Gas>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<MaterialGauge>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<CutSettingTable>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<CutSetting>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<ThcEdgeDetectSettingTable>>));
		Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<ThcEdgeDetectSetting>>));
		// Materials, consumable groups, cut setting tables and edge detect setting tables use
		// dedicated entry views. CutSettingTableEntryVm and ThcEdgeDetectSettingTableEntryVm are
		// keyed apart from UniqueEntityEntryVm<CutSettingTable> and
		// UniqueEntityEntryVm<ThcEdgeDetectSettingTable> above, so each model gets the view
		// registered for its own type.
		Locator.CurrentMutable.Register(() => new MaterialEntryView(), typeof(IViewFor<MaterialEntryVm>));
		Locator.CurrentMutable.Register(() => new ConsumableGroupEntryView(), typeof(IViewFor<ConsumableGroupEntryVm>));
		Locator.CurrentMutable.Register(() => new CutSettingTableEntryView(), typeof(IViewFor<CutSettingTableEntryVm>));
		Locator.CurrentMutable.Register(() => new ThcEdgeDetectSettingTableEntryView(), typeof(IViewFor<ThcEdgeDetectSettingTableEntryVm>));
	}
}
