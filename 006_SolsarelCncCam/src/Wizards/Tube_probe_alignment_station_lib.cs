/*
 * Fits straight lines to the horizontal and Z errors probed at stations along a tube, then uses
 * those lines to predict the error and the correcting move at a stabilizer placed a fixed offset
 * from each probe station. FromStations takes the per-station results and runs FitLine once per
 * error axis. It returns an immutable TubeProbeStationAlignment holding a headline estimate,
 * per-station stabilizer predictions and the worst residuals. BuildLocationRows is independent of
 * the fit and turns the same station list into formatted display rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Cam.Wizards
{
	/// <summary>
	/// One probed station: its position along the tube, the horizontal and Z errors measured there,
	/// and the residual of its rotary fit.
	/// </summary>
	internal sealed class TubeProbeStationResult
	{
		public TubeProbeStationResult(int index, double station, double horizontalError, double zError, double rotaryFitResidual)
		{
			Index = index;
			Station = station;
			HorizontalError = horizontalError;
			ZError = zError;
			RotaryFitResidual = rotaryFitResidual;
		}

		public int Index { get; }
		public double Station { get; }
		public double HorizontalError { get; }
		public double ZError { get; }
		public double RotaryFitResidual { get; }
	}

	internal sealed class TubeProbeStabilizerResult
	{
		public TubeProbeStabilizerResult(int index, double probeStation, double stabilizerStation, double horizontalError, double zError)
		{
			Index = index;
			ProbeStation = probeStation;
			StabilizerStation = stabilizerStation;
			HorizontalError = horizontalError;
			ZError = zError;
		}

		public int Index { get; }
		public double ProbeStation { get; }
		public double StabilizerStation { get; }
		public double HorizontalError { get; }
		public double ZError { get; }
		/// <summary>
		/// The move is the negated predicted error, so applying it cancels the error; an error of
		/// +0.002 gives a move of -0.002.
		/// </summary>
		public double HorizontalMove => -HorizontalError;
		public double ZMove => -ZError;
	}

	internal sealed class TubeProbeStationAlignment
	{
		private TubeProbeStationAlignment(bool hasLineFit, bool hasStabilizerEstimate, double stabilizerStation,
			double horizontalErrorAtStabilizer, double zErrorAtStabilizer, double horizontalMove, double zMove,
			double maxLineResidual, double maxRotaryFitResidual, IReadOnlyList<TubeProbeStabilizerResult> stabilizerResults)
		{
			HasLineFit = hasLineFit;
			HasStabilizerEstimate = hasStabilizerEstimate;
			StabilizerStation = stabilizerStation;
			HorizontalErrorAtStabilizer = horizontalErrorAtStabilizer;
			ZErrorAtStabilizer = zErrorAtStabilizer;
			HorizontalMove = horizontalMove;
			ZMove = zMove;
			MaxLineResidual = maxLineResidual;
			MaxRotaryFitResidual = maxRotaryFitResidual;
			// A null list becomes an empty array, so callers can always enumerate
			// StabilizerResults.
			StabilizerResults = stabilizerResults ?? Array.Empty<TubeProbeStabilizerResult>();
		}

		public bool HasLineFit { get; }
		public bool HasStabilizerEstimate { get; }
		public double StabilizerStation { get; }
		public double HorizontalErrorAtStabilizer { get; }
		public double ZErrorAtStabilizer { get; }
		public double HorizontalMove { get; }
		public double ZMove { get; }
		public double MaxLineResidual { get; }
		public double MaxRotaryFitResidual { get; }
		public IReadOnlyList<TubeProbeStabilizerResult> StabilizerResults { get; }

		/// <summary>
		/// Needs at least two stations at different positions; with fewer, or when every station
		/// shares one position, it returns the Empty result instead of a fit.
		/// </summary>
		public static TubeProbeStationAlignment FromStations(IReadOnlyList<TubeProbeStationResult> stations, double stabilizerOffsetFromProbe)
		{
			if (stations == null || stations.Count < 2)
				return Empty(stations);

			var horizontalFit = FitLine(stations, x => x.HorizontalError);
			var zFit = FitLine(stations, x => x.ZError);
			// Both axes must fit, so one failed fit discards the other as well.
			if (!horizontalFit.HasFit || !zFit.HasFit)
				return Empty(stations);

			var stabilizerResults = stations.Select(station =>
			{
				// Each stabilizer position is the probe position shifted by the offset, and the
				// errors there are read off the fitted lines rather than measured.
				double stabilizerStation = station.Station + stabilizerOffsetFromProbe;
				return new TubeProbeStabilizerResult(station.Index, station.Station, stabilizerStation,
					horizontalFit.Evaluate(stabilizerStation), zFit.Evaluate(stabilizerStation));
			}).ToList();

			// The headline estimate comes from the last entry in list order, which is not
			// necessarily the largest station value.
			var stabilizer = stabilizerResults[stabilizerResults.Count - 1];
			double maxResidual = 0;
			foreach (var station in stations)
			{
				double hResidual = station.HorizontalError - horizontalFit.Evaluate(station.Station);
				double zResidual = station.ZError - zFit.Evaluate(station.Station);
				// The residual combines both axes as a distance; deviations of 0.003 and 0.004
				// give 0.005. Because maxResidual starts at 0, the result is never negative.
				double residual = Math.Sqrt(hResidual * hResidual + zResidual * zResidual);
				if (residual > maxResidual)
					maxResidual = residual;
			}

			return new TubeProbeStationAlignment(
				hasLineFit: true,
				hasStabilizerEstimate: Math.Abs(stabilizerOffsetFromProbe) > 0,
				stabilizerStation: stabilizer.StabilizerStation,
				horizontalErrorAtStabilizer: stabilizer.HorizontalError,
				zErrorAtStabilizer: stabilizer.ZError,
				horizontalMove: stabilizer.HorizontalMove,
				zMove: stabilizer.ZMove,
				maxLineResidual: maxResidual,
				maxRotaryFitResidual: stations.Max(x => x.RotaryFitResidual),
				stabilizerResults: stabilizerResults);
		}

		/// <summary>
		/// A null list gives no rows. Labels are one-based ("L1" for index 0), and numbers use
		/// invariant culture with four decimals. Errors carry an explicit sign: +0.0020, -0.0020,
		/// or 0.0000 for zero.
		/// </summary>
		public static IEnumerable<WizardInsightLocationResultVm> BuildLocationRows(
			IReadOnlyList<TubeProbeStationResult> stations, string horizontalAxisWord, string unit)
		{
			if (stations == null)
				return Enumerable.Empty<WizardInsightLocationResultVm>();

			return stations.Select(station => new WizardInsightLocationResultVm(
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "L{0}", station.Index + 1),
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", station.Station),
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1:+0.0000;-0.0000;0.0000}", horizontalAxisWord, station.HorizontalError),
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:+0.0000;-0.0000;0.0000}", station.ZError),
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", station.RotaryFitResidual)));
		}

		/// <summary>
		/// The rotary residual survives even without a line fit; DefaultIfEmpty(0) keeps Max from
		/// throwing on an empty list.
		/// </summary>
		private static TubeProbeStationAlignment Empty(IReadOnlyList<TubeProbeStationResult> stations)
		{
			return new TubeProbeStationAlignment(
				hasLineFit: false,
				hasStabilizerEstimate: false,
				stabilizerStation: 0,
				horizontalErrorAtStabilizer: 0,
				zErrorAtStabilizer: 0,
				horizontalMove: 0,
				zMove: 0,
				maxLineResidual: 0,
				maxRotaryFitResidual: stations == null ? 0 : stations.Select(x => x.RotaryFitResidual).DefaultIfEmpty(0).Max(),
				stabilizerResults: Array.Empty<TubeProbeStabilizerResult>());
		}

		/// <summary>
		/// Ordinary least squares: slope = Σ(x−x̄)(y−ȳ) / Σ(x−x̄)², intercept = ȳ − slope·x̄. For
		/// stations 0 and 10 with errors 0.001 and 0.003, x̄=5, ȳ=0.002, denominator 50, numerator
		/// 0.01, slope 0.0002 and intercept 0.001.
		/// </summary>
		private static LineFit FitLine(IReadOnlyList<TubeProbeStationResult> stations, Func<TubeProbeStationResult, double> selector)
		{
			double meanX = stations.Average(x => x.Station);
			double meanY = stations.Average(selector);
			double denominator = stations.Sum(x => (x.Station - meanX) * (x.Station - meanX));
			// The denominator is zero only when all stations sit at one position, where no slope
			// can be found.
			if (denominator == 0)
				return LineFit.Empty;

			double slope = stations.Sum(x => (x.Station - meanX) * (selector(x) - meanY)) / denominator;
			double intercept = meanY - slope * meanX;
			return new LineFit(intercept, slope);
		}

		private sealed class LineFit
		{
			public LineFit(double intercept, double slope) : this(intercept, slope, true)
			{
			}

			private LineFit(double intercept, double slope, bool hasFit)
			{
				Intercept = intercept;
				Slope = slope;
				HasFit = hasFit;
			}

			/// <summary>
			/// Sentinel for a failed fit; its Evaluate returns 0 everywhere, so callers check
			/// HasFit first.
			/// </summary>
			public static readonly LineFit Empty = new LineFit(0, 0, false);

			public double Intercept { get; }
			public double Slope { get; }
			public bool HasFit { get; }
			public double Evaluate(double station) => Intercept + Slope * station;
		}
	}
}
