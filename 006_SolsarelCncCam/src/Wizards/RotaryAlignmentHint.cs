/*
 * Estimates how far a part sits off a rotary axis from center deviations measured at 0, 90, 180
 * and 270 degrees. The deviations are fitted once for each rotation direction, and the direction
 * with the lower residual is kept. The fitted offset is negated into a suggested move. A move is
 * flagged only when the offset exceeds the tolerance and the fit stays within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Cam.Wizards
{
	internal sealed class RotaryAlignmentHint
	{
		private sealed class AlignmentFit
		{
			public AlignmentFit(double horizontalOffset, double zOffset, double residual)
			{
				HorizontalOffset = horizontalOffset;
				ZOffset = zOffset;
				Residual = residual;
			}

			public double HorizontalOffset { get; }
			public double ZOffset { get; }
			public double Residual { get; }
		}

		private RotaryAlignmentHint(string horizontalAxisWord, double horizontalMove, double zMove, double residual, double magnitude, bool hasMoveHint)
		{
			HorizontalAxisWord = horizontalAxisWord;
			HorizontalMove = horizontalMove;
			ZMove = zMove;
			Residual = residual;
			Magnitude = magnitude;
			HasMoveHint = hasMoveHint;
		}

		public string HorizontalAxisWord { get; }
		public double HorizontalMove { get; }
		public double ZMove { get; }
		public double Residual { get; }
		public double Magnitude { get; }
		public bool HasMoveHint { get; }

		public static RotaryAlignmentHint FromCenterDeviations(
			string horizontalAxisWord,
			IReadOnlyList<double> horizontalDeviations,
			IReadOnlyList<double> zDeviations,
			double tolerance)
		{
			// Null lists or fewer than four entries give an all-zero hint with no move. Only the
			// first four entries are ever read, since `Fit` loops over the four angles, so any
			// extra entries are ignored.
			if (horizontalDeviations == null || zDeviations == null || horizontalDeviations.Count < 4 || zDeviations.Count < 4)
			{
				return Empty(horizontalAxisWord);
			}

			AlignmentFit forwardFit = Fit(horizontalDeviations, zDeviations, new[] { 0.0, 90.0, 180.0, 270.0 }, false);
			AlignmentFit reverseFit = Fit(horizontalDeviations, zDeviations, new[] { 0.0, 90.0, 180.0, 270.0 }, true);
			// On a tie the forward fit wins.
			AlignmentFit bestFit = forwardFit.Residual <= reverseFit.Residual ? forwardFit : reverseFit;
			// The length of the fitted offset; offsets of 0.03 and 0.04 give 0.05.
			double magnitude = Math.Sqrt((bestFit.HorizontalOffset * bestFit.HorizontalOffset) + (bestFit.ZOffset * bestFit.ZOffset));
			// With tolerance 0.01, a magnitude of 0.05 and residual 0.002 yield a hint. A residual
			// of 0.02 suppresses it, because the measurements do not agree with a single fixed
			// offset.
			bool hasMoveHint = magnitude > tolerance && bestFit.Residual <= tolerance;
			return new RotaryAlignmentHint(
				horizontalAxisWord,
				-bestFit.HorizontalOffset,
				-bestFit.ZOffset,
				bestFit.Residual,
				magnitude,
				hasMoveHint);
		}

		private static RotaryAlignmentHint Empty(string horizontalAxisWord)
		{
			return new RotaryAlignmentHint(horizontalAxisWord, 0.0, 0.0, 0.0, 0.0, false);
		}

		/// <summary>
		/// Each deviation is rotated back by its angle, negated for clockwise, into one common
		/// frame, and the mean there estimates a fixed offset. At 90 degrees forward, for example,
		/// local horizontal becomes z and local z becomes minus horizontal.
		/// </summary>
		private static AlignmentFit Fit(
			IReadOnlyList<double> horizontalDeviations,
			IReadOnlyList<double> zDeviations,
			IReadOnlyList<double> angles,
			bool clockwise)
		{
			List<double> localHorizontal = new(angles.Count);
			List<double> localZ = new(angles.Count);
			for (int index = 0; index < angles.Count; index++)
			{
				double radians = angles[index] * Math.PI / 180.0;
				if (clockwise)
				{
					radians = -radians;
				}

				double cos = Math.Cos(radians);
				double sin = Math.Sin(radians);
				double horizontal = horizontalDeviations[index];
				double z = zDeviations[index];
				localHorizontal.Add((cos * horizontal) + (sin * z));
				localZ.Add((-sin * horizontal) + (cos * z));
			}

			double centerHorizontal = localHorizontal.Average();
			double centerZ = localZ.Average();
			double residual = 0.0;
			for (int index = 0; index < angles.Count; index++)
			{
				double radians = angles[index] * Math.PI / 180.0;
				if (clockwise)
				{
					radians = -radians;
				}

				double cos = Math.Cos(radians);
				double sin = Math.Sin(radians);
				// Rotates the mean offset forward to this angle, the inverse of the rotation
				// above, to predict what should have been measured.
				double projectedHorizontal = (cos * centerHorizontal) - (sin * centerZ);
				double projectedZ = (sin * centerHorizontal) + (cos * centerZ);
				double originalHorizontal = horizontalDeviations[index] - projectedHorizontal;
				double originalZ = zDeviations[index] - projectedZ;
				double currentResidual = Math.Sqrt((originalHorizontal * originalHorizontal) + (originalZ * originalZ));
				// The residual is the largest single deviation from the prediction, not an
				// average, so one bad measurement is enough to suppress the hint.
				if (currentResidual > residual)
				{
					residual = currentResidual;
				}
			}

			return new AlignmentFit(centerHorizontal, centerZ, residual);
		}
	}
}
