/*
 * Holds the content of a wizard's result panel as ReactiveUI properties and observable
 * collections. These cover title, status, summary, an optional plot, two metric lists,
 * per-location rows and guidance text. SetContent replaces everything in one call and then raises
 * the computed Has* flags that views bind to. The other classes are immutable rows and points
 * whose constructors turn null strings into empty strings.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
	public class WizardInsightVm : ReactiveObject
	{
		private string title_ = string.Empty;
		private string statusText_ = string.Empty;
		private string summaryText_ = string.Empty;
		private WizardInsightPlotVm plot_;

		public string Title
		{
			get => title_;
			private set => this.RaiseAndSetIfChanged(ref title_, value);
		}

		public string StatusText
		{
			get => statusText_;
			private set => this.RaiseAndSetIfChanged(ref statusText_, value);
		}

		public string SummaryText
		{
			get => summaryText_;
			private set
			{
				this.RaiseAndSetIfChanged(ref summaryText_, value);
				// HasSummaryText is computed, so it must be raised by hand; it is raised even when
				// the summary is unchanged.
				this.RaisePropertyChanged(nameof(HasSummaryText));
			}
		}

		public bool HasSummaryText => !string.IsNullOrWhiteSpace(SummaryText);

		public WizardInsightPlotVm Plot
		{
			get => plot_;
			private set
			{
				this.RaiseAndSetIfChanged(ref plot_, value);
				// HasPlot depends on Plot and is raised with it for the same reason.
				this.RaisePropertyChanged(nameof(HasPlot));
			}
		}

		public bool HasPlot => Plot != null;

		public ObservableCollection<WizardInsightMetricVm> PrimaryMetrics { get; }
			= new ObservableCollection<WizardInsightMetricVm>();

		public ObservableCollection<WizardInsightMetricVm> DetailMetrics { get; }
			= new ObservableCollection<WizardInsightMetricVm>();

		public ObservableCollection<WizardInsightLocationResultVm> LocationResults { get; }
			= new ObservableCollection<WizardInsightLocationResultVm>();

		/// <summary>
		/// These flags read collection counts, and collection changes do not raise them. SetContent
		/// raises them after refilling; editing the collections elsewhere leaves bindings stale.
		/// </summary>
		public bool HasPrimaryMetrics => PrimaryMetrics.Count > 0;
		public bool HasDetailMetrics => DetailMetrics.Count > 0;
		public bool HasLocationResults => LocationResults.Count > 0;

		public ObservableCollection<string> GuidanceItems { get; }
			= new ObservableCollection<string>();

		public bool HasGuidanceItems => GuidanceItems.Count > 0;

		public void SetContent(string title, string statusText, string summaryText,
			IEnumerable<WizardInsightMetricVm> primaryMetrics,
			IEnumerable<WizardInsightMetricVm> detailMetrics,
			IEnumerable<string> guidanceItems,
			WizardInsightPlotVm plot = null,
			IEnumerable<WizardInsightLocationResultVm> locationResults = null)
		{
			// Nulls become empty strings, so bound text never sees null.
			Title = title ?? string.Empty;
			StatusText = statusText ?? string.Empty;
			SummaryText = summaryText ?? string.Empty;
			Plot = plot;

			Replace(PrimaryMetrics, primaryMetrics);
			Replace(DetailMetrics, detailMetrics);
			Replace(LocationResults, locationResults);
			// Blank or whitespace-only guidance entries are dropped before display.
			Replace(GuidanceItems, guidanceItems?.Where(x => !string.IsNullOrWhiteSpace(x)));

			this.RaisePropertyChanged(nameof(HasPrimaryMetrics));
			this.RaisePropertyChanged(nameof(HasDetailMetrics));
			this.RaisePropertyChanged(nameof(HasLocationResults));
			this.RaisePropertyChanged(nameof(HasGuidanceItems));
		}

		/// <summary>
		/// The collection is cleared first, so null values leave it empty. Each Add raises its own
		/// collection-changed event.
		/// </summary>
		private static void Replace<T>(ObservableCollection<T> collection, IEnumerable<T> values)
		{
			collection.Clear();
			if (values == null)
				return;

			foreach (T value in values)
				collection.Add(value);
		}
	}

	/// <summary>
	/// An immutable snapshot for plotting; the points are copied into a new list, so later changes
	/// to the source sequence do not affect it.
	/// </summary>
	public class WizardInsightPlotVm
	{
		public WizardInsightPlotVm(WizardInsightPlotKind kind, double nominalWidth, double nominalHeight,
			string horizontalAxisWord, string unit, IEnumerable<WizardInsightPlotPointVm> points,
			bool hasMoveHint, double moveHorizontal, double moveZ)
		{
			Kind = kind;
			NominalWidth = nominalWidth;
			NominalHeight = nominalHeight;
			HorizontalAxisWord = horizontalAxisWord ?? string.Empty;
			Unit = unit ?? string.Empty;
			Points = (points ?? Enumerable.Empty<WizardInsightPlotPointVm>()).ToList();
			// MoveHorizontal and MoveZ are paired with HasMoveHint, which says whether a move is
			// shown at all.
			HasMoveHint = hasMoveHint;
			MoveHorizontal = moveHorizontal;
			MoveZ = moveZ;
		}

		public WizardInsightPlotKind Kind { get; }
		public double NominalWidth { get; }
		public double NominalHeight { get; }
		public string HorizontalAxisWord { get; }
		public string Unit { get; }
		public IReadOnlyList<WizardInsightPlotPointVm> Points { get; }
		public bool HasMoveHint { get; }
		public double MoveHorizontal { get; }
		public double MoveZ { get; }
	}

	public class WizardInsightPlotPointVm
	{
		public WizardInsightPlotPointVm(string label, double horizontal, double z)
		{
			Label = label ?? string.Empty;
			Horizontal = horizontal;
			Z = z;
		}

		public string Label { get; }
		public double Horizontal { get; }
		public double Z { get; }
	}

	public class WizardInsightMetricVm
	{
		public string Label { get; }
		public string Value { get; }

		public WizardInsightMetricVm(string label, string value)
		{
			Label = label ?? string.Empty;
			Value = value ?? string.Empty;
		}
	}

	public class WizardInsightLocationResultVm
	{
		public WizardInsightLocationResultVm(string location, string tubePosition, string horizontalError,
			string zError, string fitResidual)
		{
			Location = location ?? string.Empty;
			TubePosition = tubePosition ?? string.Empty;
			HorizontalError = horizontalError ?? string.Empty;
			ZError = zError ?? string.Empty;
			FitResidual = fitResidual ?? string.Empty;
		}

		public string Location { get; }
		public string TubePosition { get; }
		public string HorizontalError { get; }
		public string ZError { get; }
		public string FitResidual { get; }
	}
}
