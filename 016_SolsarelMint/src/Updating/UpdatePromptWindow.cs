/*
 * Prompts the user about an available update and records their choice. UpdatePromptVm exposes
 * translated texts, the version string and three commands, and each command raises CloseRequested
 * with one UpdatePromptDecision. UpdatePromptWindow binds these on activation and subscribes to
 * CloseRequested. On that event it stores the decision in SelectedDecision, sets DialogResult to
 * true and closes. If the window is closed any other way, SelectedDecision keeps its RemindLater
 * default.
 */
using System;
using System.Windows;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Mint.Updating;

public class UpdatePromptVm : Core.Gui.VmBase
{
    /// <summary>
    /// A null version is replaced by an empty string in the constructor, so VersionText never
    /// returns null.
    /// </summary>
    private readonly string version_;

    /// <summary>
    /// This is the only output of the three commands. With no subscriber, the null-conditional
    /// invoke makes a command do nothing.
    /// </summary>
    public event Action<UpdatePromptDecision> CloseRequested;

    public string WindowTitle => Translator.Translate("Software Update Available");

    public string Heading => Translator.Translate("An update is ready for MINT.");

    public string VersionLabel => Translator.Translate("Version");

    public string VersionText => version_;

    public string Details => Translator.Translate("A newer release has been found and is ready to download.");

    public string DownloadNowTitle => Translator.Translate("Download Now");

    public string RemindLaterTitle => Translator.Translate("Ask Me Later");

    public string IgnoreVersionTitle => Translator.Translate("Ignore This Version");

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DownloadNowCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemindLaterCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> IgnoreVersionCommand { get; }

    public UpdatePromptVm(Core.Reactive.ISchedulerProvider schedulerProvider, Core.Translation.ITranslationProvider translator, string version)
        : base(schedulerProvider, translator)
    {
        version_ = version ?? string.Empty;

        // The commands only raise the event with their decision; they install, postpone or ignore
        // nothing themselves.
        DownloadNowCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(UpdatePromptDecision.InstallNow));
        RemindLaterCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(UpdatePromptDecision.RemindLater));
        IgnoreVersionCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(UpdatePromptDecision.IgnoreVersion));
    }
}

public partial class UpdatePromptWindow : Window, IViewFor<UpdatePromptVm>
{
    /// <summary>
    /// Backs ViewModel as a WPF dependency property that starts as null. The property wrappers
    /// below read and write it through GetValue and SetValue.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(UpdatePromptVm),
        typeof(UpdatePromptWindow),
        new PropertyMetadata(null));

    /// <summary>
    /// This value remains when the window closes without any command running, for example through
    /// the title bar's close button.
    /// </summary>
    public UpdatePromptDecision SelectedDecision { get; private set; } = UpdatePromptDecision.RemindLater;

    public UpdatePromptVm ViewModel
    {
        get => GetValue(ViewModelProperty) as UpdatePromptVm;
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // A value that is not an UpdatePromptVm sets ViewModel to null through the as cast.
        set => ViewModel = value as UpdatePromptVm;
    }

    public UpdatePromptWindow(UpdatePromptVm viewModel)
    {
        // The view model is assigned before InitializeComponent and activation, so the activation
        // block finds it already set when it binds and subscribes.
        ViewModel = viewModel;
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.WindowTitle, view => view.Title)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Heading, view => view.txtHeading.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.VersionLabel, view => view.txtVersionLabel.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.VersionText, view => view.txtVersion.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Details, view => view.txtDetails.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.DownloadNowTitle, view => view.btnDownloadNow.Content)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.RemindLaterTitle, view => view.btnRemindLater.Content)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IgnoreVersionTitle, view => view.btnIgnoreVersion.Content)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.DownloadNowCommand, view => view.btnDownloadNow)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.RemindLaterCommand, view => view.btnRemindLater)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.IgnoreVersionCommand, view => view.btnIgnoreVersion)
                .DisposeWith(disposables);

            // Setting DialogResult only works for a window shown with ShowDialog, and setting it
            // ends that dialog. SelectedDecision is stored first, so the caller sees the decision
            // when ShowDialog returns true.
            Action<UpdatePromptDecision> closeHandler = decision =>
            {
                SelectedDecision = decision;
                DialogResult = true;
                Close();
            };
            // The handler is attached on each activation and detached when the disposables are
            // disposed, so repeated activations do not stack handlers.
            ViewModel.CloseRequested += closeHandler;

            Disposable.Create(() => ViewModel.CloseRequested -= closeHandler)
                .DisposeWith(disposables);
        });
    }
}
