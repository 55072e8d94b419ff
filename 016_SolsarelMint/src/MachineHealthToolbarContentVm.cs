/*
 * View model for the machine health toolbar content that shows the overall state and a details
 * text and exposes a command to open the status view; Update recomputes both texts from a health
 * snapshot.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Guards;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint;

public sealed class MachineHealthToolbarContentVm : VmBase
{
	/// <summary>
	/// The initial texts show a fault until the first snapshot arrives.
	/// </summary>
	private string stateText_ = "Fault";
	private string details_ = "Machine health inputs are not synchronized";

	public string StateText
	{
		get => stateText_;
		private set => this.RaiseAndSetIfChanged(ref stateText_, value);
	}
	public string Details
	{
		get => details_;
		private set => this.RaiseAndSetIfChanged(ref details_, value);
	}

	public ICommand OpenStatusCommand { get; }

	public MachineHealthToolbarContentVm(
		ISchedulerProvider schedulerProvider,
		ITranslationProvider translator,
		Action openStatus) : base(schedulerProvider, translator)
	{
		var open = openStatus ?? (() => { });
		OpenStatusCommand = ReactiveCommand.Create(open);
	}

	public void Update(MachineHealthSnapshot snapshot)
	{
		StateText = snapshot.OverallState.ToString();
		// With no active issues the text depends on the state: Ready gives the no-conditions
		// message, and Warn or Fault give the generic fault message. Otherwise each issue title
		// goes on its own line.
		Details = snapshot.ActiveIssues.Count == 0
			? snapshot.OverallState == MachineHealthState.Ready
				? "No active hardware conditions"
				: "Machine health fault"
			: string.Join(Environment.NewLine, snapshot.ActiveIssues.Select(issue => issue.Title));
	}
}
