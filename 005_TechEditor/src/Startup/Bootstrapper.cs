/*
 * Builds the editor's whole object graph by hand at startup. It first registers views with Splat's
 * locator, then creates the JSON serializer, translator, scheduler and dialog services and one
 * multi-document workspace for PlasmaTechRepository. New, open, save and close command handlers
 * are built around that workspace, followed by the editing view models and the File menu. Finally
 * it assigns a MainWindow to Application.Current.MainWindow without showing it. The workspace,
 * scheduler provider, translator and save handler are each single instances passed to several
 * consumers, so they all act on the same state. Start writes Application.Current, so it needs a
 * running Application; App calls it from OnStartup.
 */
using Solsarel.Core;
using Solsarel.Core.Clipboard.Gui.WPF;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Factory;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Core.Gui.WPF;
using Solsarel.Core.Gui.WPF.Dialog;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Core.Workspace;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using Solsarel.Tech.Plasma.Gui.Editing.WPF;
using Newtonsoft.Json;
using ReactiveUI;
using Splat;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace TechEditor.Startup
{
	/// <summary>
	/// Keeps no fields: the objects Start builds stay reachable through the MainWindow and the view
	/// models and menu entries passed to it.
	/// </summary>
	internal class Bootstrapper
	{
		public void Start()
		{
			// Runs before any view or view model is created, so the locator already holds every
			// IViewFor mapping when MainWindow and its child hosts start binding.
			RegisterViews();

			// Include writes properties even when they hold default values, so saved files list
			// every field; Indented spreads the JSON over several lines.
			var serializer = new JsonObjectSerializer(new JsonSerializerSettings()
			{
				DefaultValueHandling = DefaultValueHandling.Include,
				Formatting = Formatting.Indented
			});

			// This one translator instance goes to the dialog service, the editing common
			// services, the menu view model and the main window view model.
			var translator = new NoTranslationTranslator(new CultureInfo("en-us"));
			// Shared by the workspace, the editing common services, the menu view model and the
			// main window view model.
			var schedulerProvider = new WpfRuntimeSchedulers();
			// Given to both the repository factory and the editing common services.
			var unitDetailProvider = new DefaultUnitDetailProvider();
			var dialogService = new WpfDialogService(translator);

			// Factories
			var fileSerializableObjectFactory = new PlasmaTechRepositoryFactory(unitDetailProvider, serializer);
			// Only the save handler receives this; the new and open handlers use the repository
			// factory instead, which gets the same JSON serializer.
			var fileSerializer = new PlasmaTechRepositorySerializer(serializer);

			// Workspace
			var techWorkspace = new MultiDocumentWorkspace<PlasmaTechRepository>(schedulerProvider);

			// File Command Handlers
			var newFileCommandHandler = new MultiDocumentNewFileCommandHandler<PlasmaTechRepository>(
				techWorkspace,
				fileSerializableObjectFactory);

			// Unlike the new-file handler, this one also takes the dialog service.
			var openFileCommandHandler = new MultiDocumentOpenFileCommandHandler<PlasmaTechRepository>(
				techWorkspace,
				fileSerializableObjectFactory,
				dialogService);

			// This single save handler backs the close handler and both save menu entries, so
			// saving from the menu, the toolbar and on close all go through one object.
			var saveFileCommandHandler = new WorkspaceSaveFileHandler<PlasmaTechRepository>(
				techWorkspace,
				dialogService,
				fileSerializer);

			// Receives the save handler built above, which is why the save handler must be created
			// first.
			var closeFileCommandHandler = new MultiDocumentCloseFileCommandHandler<PlasmaTechRepository>(
				techWorkspace,
				dialogService,
				saveFileCommandHandler);

			var editingVmFactory = new PlasmaTechEditingVmFactory();
			// Registration uses the assembly that defines PlasmaTechRepositoryDescription and runs
			// before the factory is handed to the common services below.
			editingVmFactory.RegisterGenericTypes(Assembly.GetAssembly(typeof(PlasmaTechRepositoryDescription)));

			// ViewModels
			var workspaceVm = new MultiPlasmaTechEditorWorkspaceVm(
				new PlasmaTechEditingVmCommonServices(
					schedulerProvider,
					translator,
					new WpfClipboardService(),
					unitDetailProvider,
					editingVmFactory),
				techWorkspace,
				closeFileCommandHandler);

			// Menu
			var fileMenu = new Menu()
			{
				Tooltip = "File",
				Title = "File",
				IconKey = "File",
				Enabled = true
			};

			// The fileMain group holds the three file entries: New, Open and Save.
			var fileMenuGroup = new MenuGroup("fileMain");
			fileMenu.AddMenuGroup(fileMenuGroup);

			// Each entry wraps its command handler; only Title is set here.
			fileMenuGroup.AddMenuItem(new NewFileMenuEntry<PlasmaTechRepository>(newFileCommandHandler)
			{
				Title = "New Plasma Repository",
			});

			fileMenuGroup.AddMenuItem(new OpenFileMenuEntry<PlasmaTechRepository>(openFileCommandHandler)
			{
				Title = "Open Plasma Repository",
			});

			// Save entries also receive the workspace, while the New and Open entries do not.
			fileMenuGroup.AddMenuItem(new SaveFileMenuEntry<PlasmaTechRepository>(saveFileCommandHandler, techWorkspace)
			{
				Title = "Save Plasma Repository",
			});

			// Main Toolbar
			var mainMenuGroup = new MenuGroup("Main");
			// A Menu is added as an item, so the Main group contains the File menu, whose fileMain
			// group holds New, Open and Save.
			mainMenuGroup.AddMenuItem(fileMenu);

			// A second save entry on the same handler and workspace; it sets only Tooltip, not
			// Title.
			mainMenuGroup.AddMenuItem(new SaveFileMenuEntry<PlasmaTechRepository>(saveFileCommandHandler, techWorkspace)
			{
				Tooltip = "Save"
			});

			// The Main group becomes the root of the menu view model tree that is handed to the
			// main window view model.
			var mainMenuVm = new MenuGroupVm(
				schedulerProvider,
				translator,
				mainMenuGroup,
				new MenuEntryVmFactory());

			var mainWindowVm = new MainWindowVm(
				schedulerProvider,
				translator,
				workspaceVm,
				mainMenuVm);

			// The main window is created here but not shown; the application shows it
			// once other startup details have been handled.
			var mainWindow = new MainWindow(mainWindowVm);
			// App.OnStartup calls Show on this window right after Start returns.
			Application.Current.MainWindow = mainWindow;
		}

		/// <summary>
		/// Each Register call maps one exact view-model type to a factory lambda, so a new view
		/// instance is created on every resolve.
		/// </summary>
		private void RegisterViews()
		{
			// Generic controls
			Locator.CurrentMutable.Register(() => new RadioButtonGroupView(), typeof(IViewFor<RadioButtonGroupVm>));
			Locator.CurrentMutable.Register(() => new RadioButtonView(), typeof(IViewFor<RadioButtonVm>));
			// Mappings are keyed by the closed type: only TitledValueVm<string> gets this view,
			// and other TitledValueVm<T> types get no view from this line.
			Locator.CurrentMutable.Register(() => new TitledStringInputTextBoxView(), typeof(IViewFor<TitledValueVm<string>>));
			Locator.CurrentMutable.Register(() => new TitledDoubleInputTextBoxView(), typeof(IViewFor<TitledDoubleTextBoxVm>));

			// Menu
			Locator.CurrentMutable.Register(() => new MenuCommandView(), typeof(IViewFor<MenuCommandVm>));
			Locator.CurrentMutable.Register(() => new MenuSubCommandView(), typeof(IViewFor<MenuSubCommandVm>));
			Locator.CurrentMutable.Register(() => new MenuView(), typeof(IViewFor<MenuVm>));
			Locator.CurrentMutable.Register(() => new MenuGroupView(), typeof(IViewFor<MenuGroupVm>));

			// Tech Plasma
			Locator.CurrentMutable.Register(() => new PlasmaTechRepositoryView(), typeof(IViewFor<PlasmaTechRepositoryVm>));
			Locator.CurrentMutable.Register(() => new PlasmaTechRepositoryDescriptionView(), typeof(IViewFor<PlasmaTechRepositoryDescriptionVm>));
			Locator.CurrentMutable.Register(() => new MultiPlasmaTechEditorWorkspaceView(), typeof(IViewFor<MultiPlasmaTechEditorWorkspaceVm>));
			Locator.CurrentMutable.Register(() => new PlasmaTechTabView(), typeof(IViewFor<PlasmaTechTabVm>));
			// The same view class is registered once for each closed generic type, because the
			// locator looks up IViewFor<UniqueEntityRepositoryVm<Consumable>> and
			// IViewFor<UniqueEntityRepositoryVm<ConsumableGroup>> as different keys.
			Locator.CurrentMutable.Register(() => new UniqueEntityRepositoryView(), typeof(IViewFor<UniqueEntityRepositoryVm<Consumable>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityRepositoryView(), typeof(IViewFor<UniqueEntityRepositoryVm<ConsumableGroup>>));
			// UniqueEntityEntryView serves nine closed UniqueEntityEntryVm types, and each one
			// needs its own line.
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<Consumable>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<ConsumableGroupAlias>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<PlasmaProcess>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<Gas>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<MaterialGauge>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<CutSettingTable>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<CutSetting>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<ThcEdgeDetectSettingTable>>));
			Locator.CurrentMutable.Register(() => new UniqueEntityEntryView(), typeof(IViewFor<UniqueEntityEntryVm<ThcEdgeDetectSetting>>));
			// These entry types have their own dedicated views rather than the shared
			// UniqueEntityEntryView.
			Locator.CurrentMutable.Register(() => new MaterialEntryView(), typeof(IViewFor<MaterialEntryVm>));
			Locator.CurrentMutable.Register(() => new ConsumableGroupEntryView(), typeof(IViewFor<ConsumableGroupEntryVm>));
			Locator.CurrentMutable.Register(() => new ConsumableGroupAliasEntryView(), typeof(IViewFor<ConsumableGroupAliasEntryVm>));
			Locator.CurrentMutable.Register(() => new CutSettingTableEntryView(), typeof(IViewFor<CutSettingTableEntryVm>));
			Locator.CurrentMutable.Register(() => new ThcEdgeDetectSettingTableEntryView(), typeof(IViewFor<ThcEdgeDetectSettingTableEntryVm>));
		}
	}
}
