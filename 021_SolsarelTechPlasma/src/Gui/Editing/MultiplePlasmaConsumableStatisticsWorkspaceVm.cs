/*
 * Builds a text summary of consumable use for one plasma unit over a date range. The unit list
 * follows the manager's repositories by name and is updated on the dispatcher. GenerateSummary
 * stores the result of BuildSummary in QuerySummaryText, and it can run only while a unit is
 * selected. BuildSummary reads every log file in the directory, keeps the entries of the selected
 * repository that started inside the range, and totals them per alias Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using DynamicData;
using Newtonsoft.Json;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Sums the consumable usage logs (.jdclog) of a directory for one plasma unit over a date range:
    /// pierces and arc time per consumable set.
    /// </summary>
    public class MultiplePlasmaConsumableStatisticsWorkspaceVm : VmBase
    {
        private readonly MultiplePlasmaTechRepositoryManager manager_;
        private readonly string logDirectory_;
        private ReadOnlyObservableCollection<string> availablePlasmaUnits_;
        private string selectedPlasmaUnit_;
        /// <summary>
        /// Both dates start at today, so a first summary covers only the entries started today.
        /// </summary>
        private DateTime? startDate_ = DateTime.Today;
        private DateTime? endDate_ = DateTime.Today;
        private string querySummaryText_;

        public string PlasmaStatisticsTitle => Translator.Translate("Consumable Statistics");
        public string AvailablePlasmaUnitsTitle => Translator.Translate("Plasma Unit");
        public string StartDateTitle => Translator.Translate("Start Date");
        public string EndDateTitle => Translator.Translate("End Date");
        public string SummaryTitle => Translator.Translate("Summary");
        public string GatherDataTitle => Translator.Translate("Generate Summary");

        public ReadOnlyObservableCollection<string> AvailablePlasmaUnits => availablePlasmaUnits_;

        public string SelectedPlasmaUnit
        {
            get => selectedPlasmaUnit_;
            set => this.RaiseAndSetIfChanged(ref selectedPlasmaUnit_, value);
        }

        public DateTime? StartDate
        {
            get => startDate_;
            set => this.RaiseAndSetIfChanged(ref startDate_, value);
        }

        public DateTime? EndDate
        {
            get => endDate_;
            set => this.RaiseAndSetIfChanged(ref endDate_, value);
        }

        public string QuerySummaryText
        {
            get => querySummaryText_;
            private set => this.RaiseAndSetIfChanged(ref querySummaryText_, value);
        }

        public ReactiveCommand<Unit, Unit> GenerateSummary { get; }

        public MultiplePlasmaConsumableStatisticsWorkspaceVm(PlasmaTechEditingVmCommonServices vmScope,
            MultiplePlasmaTechRepositoryManager manager, string logDirectory)
            : base(vmScope?.SchedulerProvider, vmScope?.Translator)
        {
            manager_ = manager ?? throw new ArgumentNullException(nameof(manager));
            logDirectory_ = logDirectory ?? throw new ArgumentNullException(nameof(logDirectory));
            Title = Translator.Translate("Consumable Statistics");

            // Each repository contributes its description name in the manager's order, so two
            // repositories with the same name show up as two equal entries.
            manager_.AvailableTechRepositories.Connect()
                .Transform(repo => repo.Description.Name)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Bind(out availablePlasmaUnits_)
                .Subscribe();

            // The can-execute signal turns true once a unit is selected and false again if the
            // selection is cleared.
            GenerateSummary = ReactiveCommand.Create(() => { QuerySummaryText = BuildSummary(); },
                this.WhenAnyValue(x => x.SelectedPlasmaUnit).Select(unit => unit != null).ObserveOn(SchedulerProvider.Dispatcher));
        }

        /// <summary>
        /// Entries of the selected unit that started from the start date through the end date
        /// (whole days; an open end is unbounded), one line per consumable set.
        /// </summary>
        public string BuildSummary()
        {
            // Units are matched by name, so with duplicate names the first repository in the
            // manager's list is summarised; a null or unknown selection returns an empty string.
            var repo = manager_.AvailableTechRepositories.Items.FirstOrDefault(x => x.Description.Name == SelectedPlasmaUnit);
            if (repo == null) return string.Empty;

            var repoId = repo.Description.Id;
            // The start is inclusive at midnight and the end becomes the next midnight, exclusive:
            // start day D and end day D+2 give [D 00:00, D+3 00:00). A cleared date leaves that
            // side open.
            var from = StartDate?.Date ?? DateTime.MinValue;
            var to = EndDate?.Date.AddDays(1) ?? DateTime.MaxValue;
            // Keyed by alias Id, so the output lines come out in ascending Id order.
            var totals = new SortedDictionary<int, ConsumableLogAccumulator>();

            // A missing directory gives an empty summary, not an error.
            if (Directory.Exists(logDirectory_))
            {
                // Only the first extension of the consumable log descriptor is searched.
                var extension = PlasmaTechGlobalProperties.PlasmaConsumableUsageLogFileExtensionDescriptor.Extensions.First();
                foreach (var file in Directory.GetFiles(logDirectory_, "*" + extension))
                {
                    var log = JsonConvert.DeserializeObject<ConsumableUsageLogData>(File.ReadAllText(file));
                    // Timestamps are turned to local time before the comparison because the bounds
                    // are local calendar days.
                    foreach (var entry in log.Entries.Where(e => e.RepositoryId == repoId && e.StartTimestamp.ToLocalTime() >= from && e.StartTimestamp.ToLocalTime() < to))
                    {
                        if (!totals.TryGetValue(entry.AliasId, out var acc))
                        {
                            acc = totals[entry.AliasId] = new ConsumableLogAccumulator();
                        }
                        // Each entry counts as one pierce, and its arc time is end minus start cut
                        // to whole milliseconds: an entry from 10.0 s to 12.5 s adds one pierce
                        // and 2500 ms.
                        acc.PierceCount++;
                        acc.CutTimeMs += (long)(entry.EndTimestamp - entry.StartTimestamp).TotalMilliseconds;
                    }
                }
            }

            // Names come from the first consumable controller whose alias repository belongs to
            // this repository; with no such controller, or an Id it lacks, the line shows the
            // number.
            var aliases = manager_.ConsumableControllers.Items.FirstOrDefault(x => x.AliasRepository.ParentRepositoryId == repoId)?.AliasRepository.Aliases;
            var sb = new StringBuilder();
            foreach (var total in totals)
            {
                var name = aliases?.GetById(total.Key)?.Name ?? total.Key.ToString();
                sb.AppendLine($"{name}: {Translator.Translate("Pierce Count:")} {total.Value.PierceCount}, {Translator.Translate("Arc Timer:")} {PlasmaTechGlobalProperties.GetTimerStringFromMilliseconds(total.Value.CutTimeMs)}");
            }
            return sb.ToString();
        }
    }
}
