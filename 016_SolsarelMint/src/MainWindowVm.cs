/*
 * Backs the main window. The constructor takes shared services from the root scope's local service
 * scope and builds the child view models the window shows. The key and focus methods forward
 * window input to the keyboard jogging controller. While active, the view model watches the
 * workspace manager's active tab and logs each change of title, with how long the previous
 * workspace stayed active. It also re-announces ActiveWorkspaceVm, which is computed and would
 * otherwise raise no change.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using Serilog;

namespace Solsarel.Mint {
	public class MainWindowVm : VmBase {
		private static readonly Serilog.ILogger log_ = Log.ForContext<MainWindowVm>();

		public MenuGroupVm MainMenuVm { get; private set; }

		/// <summary>
		/// This is read through the workspace manager on each access. Its only change notification
		/// comes from the activation subscription in the constructor.
		/// </summary>
		public VmBase? ActiveWorkspaceVm => this.WorkspaceManager.ActiveTabVm?.ViewModel;

		public Solsarel.Cnc.Workspaces.MultipleWorkspaceManagerVm WorkspaceManager { get; private set; }

		public NcProgramFlyoutVm NcProgramFlyoutVm { get; }

		public Solsarel.Cnc.Machine.Notifications.Gui.NotificationPopupVm NotificationPopupVm { get; }

		public MainWindowVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, Scopes.RootScope rootScope) : base(schedulerProvider, translator) {
			this.rootScope_ = rootScope ?? throw new ArgumentNullException(nameof(rootScope));

			this.keyJogController_ = rootScope_.LocalServiceScope.GetScopeObject<KeyboardController>();

			this.Title = "MINT";

			MainMenuVm = new MenuGroupVm(this.SchedulerProvider, this.Translator, rootScope_.GlobalMenus.MainMenu, rootScope_.GlobalMenus.MenuVmFactory);
			this.WorkspaceManager=rootScope_.LocalServiceScope.GetScopeObject<Solsarel.Cnc.Workspaces.MultipleWorkspaceManagerVm>();
			this.NcProgramFlyoutVm = rootScope_.LocalServiceScope.GetScopeObject<NcProgramFlyoutVm>();
			this.NotificationPopupVm = new Solsarel.Cnc.Machine.Notifications.Gui.NotificationPopupVm(
				this.SchedulerProvider,
				this.Translator,
				rootScope_.LocalServiceScope.GetScopeObject<INotificationService>());
			this.KeyboardShortcutToastVm = new Solsarel.Mint.Shortcuts.KeyboardShortcutToastVm(
				this.SchedulerProvider,
				this.Translator,
				keyJogController_);
			BackgroundTasksVm = new Solsarel.Core.Tasks.Gui.BackgroundTasksVm(
				this.SchedulerProvider,
				this.Translator,
				rootScope_.LocalServiceScope.GetScopeObject<DynamicData.IObservableList<Solsarel.Core.Tasks.BackgroundTask>>());

			// The dispatcher scheduler makes the logging and the property-changed notification run
			// there, whatever thread changed the active tab. The subscription ends when the view
			// model is deactivated.
			this.WhenActivated(disposables => {
				this.WhenAnyValue(x => x.WorkspaceManager.ActiveTabVm)
					.ObserveOn(this.SchedulerProvider.Dispatcher)
					.Subscribe(tab => {
						this.LogWorkspaceChanged(tab);
						this.RaisePropertyChanged(nameof(this.ActiveWorkspaceVm));
					})
					.DisposeWith(disposables);
			});
		}

		public Solsarel.Mint.Shortcuts.KeyboardShortcutToastVm KeyboardShortcutToastVm { get; }

		public Solsarel.Core.Tasks.Gui.BackgroundTasksVm BackgroundTasksVm { get; }

		private void LogWorkspaceChanged(TabVm? tab) {
			string activeTitle = tab?.Title
				?? tab?.ViewModel?.Title
				?? "<none>";

			if (activeTitle == lastWorkspaceTitle_) {
				return;
			}

			long now = workspaceStopwatch_.ElapsedMilliseconds;
			// A stored time of 0 means nothing has been logged yet, so the first change reports 0.
			// Otherwise the elapsed time is the difference: a previous change at 1200 ms and now
			// 4700 ms reports 3500.
			long elapsedSincePrevious = lastWorkspaceChangedAtMs_ == 0
				? 0
				: now - lastWorkspaceChangedAtMs_;

			log_.Information(
				"Workspace active changed From={PreviousWorkspace} To={ActiveWorkspace} PreviousActiveElapsedMs={ElapsedMs}",
				lastWorkspaceTitle_ ?? "<none>",
				activeTitle,
				elapsedSincePrevious
			);

			this.lastWorkspaceTitle_ = activeTitle;
			this.lastWorkspaceChangedAtMs_ = now;
		}

		/// <summary>
		/// Does nothing while the controller's jog keys are locked. Right and left Ctrl, Shift and
		/// Alt are all passed as the left key's code, so the controller sees one code per modifier.
		/// e.Handled takes whatever the controller returns.
		/// </summary>
		public void KeyDownPreview(KeyEventArgs e) {
			if (keyJogController_ is not null && !keyJogController_.JogKeysLocked) {
				if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) {
					e.Handled = keyJogController_.KeyPressed((int)Key.LeftCtrl);
				} else if (e.Key == Key.RightShift || e.Key == Key.LeftShift) {
					e.Handled = keyJogController_.KeyPressed((int)Key.LeftShift);
				} else if (e.Key == Key.RightAlt || e.Key == Key.LeftAlt) {
					e.Handled = keyJogController_.KeyPressed((int)Key.LeftAlt);
				} else {
					e.Handled = keyJogController_.KeyPressed((int)e.Key);
				}
			}
		}

		/// <summary>
		/// Sends a LockKeysCommand only when the focus flag actually changes, so repeated calls
		/// with the same value send nothing. Each command carries the same private token object.
		/// </summary>
		public void SetKeyboardInputFocused(bool focused) {
			if (keyJogController_ is null || focused == keyboardInputFocused_) {
				return;
			}

			keyboardInputFocused_ = focused;
			keyJogController_.Execute(new LockKeysCommand(keyboardInputFocusLock_, focused));
		}

		/// <summary>
		/// Mirrors KeyDownPreview for releases, using the same left-key folding, so a press and its
		/// release carry the same code.
		/// </summary>
		public void KeyUp(KeyEventArgs e) {
			if (keyJogController_ is not null && !keyJogController_.JogKeysLocked) {
				if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) {
					e.Handled = keyJogController_.KeyReleased((int)Key.LeftCtrl);
				} else if (e.Key == Key.RightShift || e.Key == Key.LeftShift) {
					e.Handled = keyJogController_.KeyReleased((int)Key.LeftShift);
				} else if (e.Key == Key.RightAlt || e.Key == Key.LeftAlt) {
					e.Handled = keyJogController_.KeyReleased((int)Key.LeftAlt);
				} else {
					e.Handled = keyJogController_.KeyReleased((int)e.Key);
				}
			}
		}

		/// <summary>
		/// Stops every jog the controller is running.
		/// </summary>
		public void Deactivated() {
			if (keyJogController_ is not null) {
				keyJogController_.AbortAllJogging();
			}
		}

		private readonly Scopes.RootScope rootScope_;
		private readonly KeyboardController keyJogController_;
		private bool keyboardInputFocused_;
		/// <summary>
		/// A distinct object instance passed with every LockKeysCommand; its class has no members.
		/// </summary>
		private readonly KeyboardFocusLock keyboardInputFocusLock_ = new KeyboardFocusLock();
		private string? lastWorkspaceTitle_;
		private long lastWorkspaceChangedAtMs_;
		/// <summary>
		/// Started when the view model is built; the elapsed times in the workspace log are
		/// measured against it.
		/// </summary>
		private readonly Stopwatch workspaceStopwatch_ = Stopwatch.StartNew();

		private sealed class KeyboardFocusLock {
		}
	}
}
