namespace Solsarel.Cnc.Cam.PostProcessor
{
	using System;
	using System.Linq;
	using Solsarel.Core.Units;
	using static Cnc.Cam.PostProcessor.PostConstants;

	/// <summary>
	/// The solsarel post processor
	/// </summary>
	/// <remarks>
	/// Assumes that our "default" lathe coordinate system is identical to the scriber coordinate system. Y is forward, Z is along the length of the part
	/// </remarks>
	public class Jd2PostProcessor : PostProcessorBase
	{
		// The mint file version
		public const string VERSION_STR = "1.0";
		/// <summary>
		/// The HAL work coordinate system.  
		/// </summary>
		private const int WORK_COORD = 54;
		private const double LINEAR_TOLERANCE = 1e-2; // inch
		private const double ANGULAR_TOLERANCE = 0.5; // deg
		private const int FEED_DECIMALS = 6;
		private const double ATT_FEED = 100.0;

		// Preferred coding style: pull these axes/strings into class variables
		private const string THC_ON_STR = "M130 (THC On)";
		private const string THC_OFF_STR = "M131 (THC Off)";
		private const string TORCH_OFF_STR = "M105 (Torch Off)";
		private const string TORCH_ON_STR = "M103 (Torch On)";
		// HAL Cut feed
		private const string HAL_CUT_FEED_STR = "#<_hal[cut-feed]>";
		// HAL Cut height  // hal[thc-delta]
		private const string HAL_CUT_HEIGHT_STR = "[ #<_hal[cut-height]> + #<pdz> ]";
		// HAL Pierce height
		private const string HAL_PIERCE_HEIGHT_STR = "#<_hal[pierce-height]>";
		// HAL Rapid height
		private const string HAL_RAPID_HEIGHT_STR = "#<_hal[rapid-height]>";
		private const string HAL_ATT_RAPID_HEIGHT_STR = "#<_hal[att-raph]>";
		private const string HAL_ATT_OP_HEIGHT_STR = "#<_hal[att-oph]>";
		private const string HAL_ATT_PLUNGE_FEED_STR = "#<_hal[att-pfeed]>";
		private const string HAL_ATT_FEED_STR = "#<_hal[att-feed]>";
		// No HAL Strings
		private const string THC_ON_STR_NOHAL = "M130 (THC On)";
		private const string THC_OFF_STR_NOHAL = "M131 (THC Off)";
		private const string TORCH_OFF_STR_NOHAL = "M105 (Torch Off)";
		private const string TORCH_ON_STR_NOHAL = "M103 (Torch On)";
		private const string CUT_FEED_STR_NOHAL = "#1";
		private const string CUT_HEIGHT_STR_NOHAL = "#2";
		private const string PIERCE_HEIGHT_STR_NOHAL = "#3";
		private const string RAPID_HEIGHT_STR_NOHAL = "#4";
		private const string NOHAL_PREAMBLE =
"#1= {0} (CUT FEED)\r\n#2= {1} (CUT HEIGHT)\r\n#3= {2} (PIERCE HEIGHT)\r\n#4= {3} (RAPID HEIGHT)\r\n";

		/// <summary>
		/// Torch on is set
		/// </summary>
		private bool torchStatus_ = false;
		/// <summary>
		/// THC on is set
		/// </summary>
		private bool thcStatus_ = false;
		/// <summary>
		/// Set this false in release
		/// </summary>
		private bool debug_ = false;
		private bool scriberStatus_ = false;
		private bool markerStatus_ = false;

		/// <summary>
		/// Shared modal state
		/// </summary>
		private PostModalState modalState_;
		// 0 = in plasma, else scribe or marker
		private int attNumber_ = -1;

		/// <summary>
		/// Prev. position information
		/// </summary>
		private PostPosition prevPosition_ = new PostPosition();
		/// <summary>
		/// current position information
		/// </summary>
		private PostPosition currPosition_ = new PostPosition();
		private int pierceCounter_ = 1;

		/// <summary>
		/// Called when [start].
		/// </summary>
		/// <param name="context">The context.</param>
		public override void OnStart(PostContext context)
		{
			// x by y by z should HOPEFULLY pop the non-abc axis out
			Matrix3 machRot = new Matrix3();
			machRot.AssignColumn(0, context.MachineRotaryAxis.GetNormalized());
			machRot.AssignColumn(1, context.MachineUpVector.GetNormalized());
			machRot.AssignColumn(2, context.MachineRotaryAxis.Cross(context.MachineUpVector).GetNormalized());

			//z by x by y should HOPEFULLY pop the non-abc axis out
			Vector3 partAxis = context.PartRotaryAxis.GetNormalized();
			Vector3 partUp = context.PartUp.GetNormalized();
			Matrix3 partRot = new Matrix3();
			partRot.AssignRow(0, partAxis);
			partRot.AssignRow(1, partUp);
			partRot.AssignRow(2, partAxis.Cross(partUp).GetNormalized());
			// The part frame has its rows as the tube axis, tube up and their cross product; the
			// machine frame has its columns in the same order. The product maps part coordinates
			// into machine coordinates.
			context.MachineTransformation = machRot * partRot;

			if (debug_)
			{
				// If the output of this is printed in anything but an axis aligned 
				// machine, something is probably wrong
				WriteValueInComments("MachineAxis", context.MachineRotaryAxis);
				WriteValueInComments("MachineUp", context.MachineUpVector);
				WriteValueInComments("TubeAxis", partAxis);
				WriteValueInComments("TubeUp", partUp);
				WriteValueInComments("Tube TRIAD Matrix", partRot);
				WriteValueInComments("Machine TRIAD Matrix", machRot);
				WriteValueInComments("Machine Transformation Matrix", context.MachineTransformation);
			}

			// Linear and angular values whose change is below 0.01 in or 0.5 deg are not written
			// again.
			modalState_ = new PostModalState(context.ValidAxisMask, context.LinearFormat.BasePrecision, LINEAR_TOLERANCE, context.AngularFormat.BasePrecision, ANGULAR_TOLERANCE, FEED_DECIMALS);
			modalState_.UseTokens = true;

			WriteHeader();
			// UseTokens is set to true just above, so the numbered-variable preamble is not
			// written here.
			if (!modalState_.UseTokens)
			{
				WriteLine(string.Format(NOHAL_PREAMBLE, ATT_FEED, .060, 0.150, 1.0));
			}
			WriteEol();
			// Safe start
			WriteLine("G54 G90 G40 G20 G17 G94");
			WriteLine("G53 G00 Z0.0");

			// Dump out a few variables to make it easier for LWTV verification
			modalState_.WorkCoord = WORK_COORD;
			modalState_.AbsMode = PostAbsMode.G90;
			modalState_.FeedMode = PostFeedMode.G94;
			// Intentionally different feed token than feed (untoken'ed) because we want G94 to dump out and trigger ATT WCS calc
			modalState_.FeedToken = modalState_.UseTokens ? HAL_CUT_FEED_STR : CUT_FEED_STR_NOHAL;
			modalState_.Synchronize();
			double toolPath = 0.005;
			double orientation = 0.005;
			WritePathBlendingParams(toolPath, orientation);
		}

		/// <summary>
		/// Called when [end].
		/// </summary>
		/// <param name="context">The context.</param>
		public override void OnFinish(PostContext context)
		{
			WriteLine("G53 G00 Z0.0");
			WriteLine("M2 (Program end)");
		}

		/// <summary>
		/// Called when a new operation (cut, scribe, etc.) is started
		/// </summary>
		/// <param name="context">The context</param>
		public override void OnStartOperation(PostContext context)
		{
			// Plasma/scribe/marker head state
			ToolType toolName = context.CurrentTool;

			WriteLine("");
			WriteComment(string.Format("Tool name: {0}", toolName));

			if (context.CurrentTool == ToolType.Plasma)
			{
				modalState_.TokenReferenceFeed = 1.0;
			}
			else
			{
				modalState_.TokenReferenceFeed = 1.0; // inches leave as inches
			}

			AttachmentChange(toolName);
		}

		/// <summary>
		/// Called when an operation ends
		/// </summary>
		/// <param name="context">The context.</param>
		public override void OnEndOperation(PostContext context)
		{
			TorchOff();
			AttachmentOff(context.CurrentTool);
		}

		/// <summary>
		/// Rapid to position
		/// </summary>
		public override void OnRapid(PostContext context, PathSegment rapidSegment)
		{
			// Plasma/scribe/marker head state
			ToolType toolName = context.CurrentTool;

			modalState_.MotionType = PostMotionType.G00;
			modalState_.FeedMode = PostFeedMode.G94;
			
			// Calculate where the next position is
			UpdatePositions(context, rapidSegment.End);

			// Set the rapid height as the current position point until we are able to pierce
			PostWriteLine("M150 P7 Q1"); // set o7XY (aka pierce started)
			PostPosition rapid = new PostPosition(currPosition_);
			// The tool keeps its current height while it moves across; the pierce or plunge logic
			// below then sets Z.
			rapid.XyzPosition.Z = modalState_.Position.XyzPosition.Z;
			modalState_.AssignPosition(rapid, context.MachineRotaryAxis);
			PostWriteLine(modalState_.Synchronize());

			// Dump all rapid motions
			PostWriteLine("M151 P7 Q1");
			if (context.CurrentTool == ToolType.Plasma)
			{
				WritePierceLogic(context, currPosition_);
			}
			else if (toolName == ToolType.Scriber || toolName == ToolType.Marker)
			{
				WriteAttachementPlungeLogic(context, currPosition_);
			}
			else
			{
				// This part of this if() below is to deal with pierce height settling down.
				// With the new pierce logic, we can retract semi-kinda-close and not have settling
				double height = modalState_.UseTokens ? 0.0 : (context.CurrentTool == ToolType.Plasma) ? rapidSegment.PlasmaConsumableSelectionState.ActiveCutSetting.CutHeight : -0.1;

				// Move down to cut height
				PostPosition pos = new PostPosition(modalState_.Position);
				pos.XyzPosition.Z += height;
				modalState_.AssignPosition(pos, context.MachineRotaryAxis);
				PostWriteLine(modalState_.Synchronize());
			}
		}

		/// <summary>
		/// Move to position.  Dump G0 if that's what's being commanded
		/// </summary>
		public override void OnMove(PostContext context, PathSegment linearPathSegment)
		{
			double feedFactor = GetFeedRateFactor();
			modalState_.MotionType = PostMotionType.G01; // no G0 in cutting, so this should be correct
			// Calculate where the next position is
			UpdatePositions(context, linearPathSegment.End);

			//Look at the difference between X/Y movement, in inches
			double posdiff = modalState_.AssignPosition(currPosition_, context.MachineRotaryAxis);

			bool needsTorchThcOff = false;
			// A feed factor other than 1 turns THC off for this move; GetFeedRateFactor always
			// returns 1, so this never happens yet.
			if (System.Math.Abs(1.0 - feedFactor) > modalState_.FeedPrecision.Precision)
			{
				needsTorchThcOff = true;
			}

			// Handle torch off and token changes
			HandleTHCLogic(context.CurrentTool, linearPathSegment.MotionType, needsTorchThcOff);

			// Handle feed tokenization
			if (context.CurrentTool == ToolType.Plasma)
			{
				modalState_.FeedToken = HAL_CUT_FEED_STR;
			}
			else
			{
				// Considered an ATT feed
				modalState_.FeedToken = HAL_ATT_FEED_STR;
			}

			if (modalState_.HasMotion)
			{
				// A move that turns the rotary axis is written with inverse-time feed; other moves
				// use units per minute.
				if (!modalState_.AbcWillOutputOnSync) // could be turned off, etc.
				{
					modalState_.FeedMode = PostFeedMode.G94;
					if (context.CurrentTool != ToolType.Plasma)
					{
						// Set up the fact that the attachment is using a different feed than the plasma
						modalState_.Feed = ATT_FEED * feedFactor;
					}
				}
				else
				{
					// In G93 the feed is 1 over the move length. Example: a move of 0.5 gives F2,
					// so the move takes one time unit.
					double inverseTime = 1.0; // No time issues with 1
					modalState_.FeedMode = PostFeedMode.G93;
					// A zero-length move divides by zero and gives an infinite feed.
					modalState_.Feed = (inverseTime / posdiff) * feedFactor;
				}
			}

			// Move to the commanded location
			PostWriteLine(modalState_.Synchronize());
		}

		/// <summary>
		/// Calculates the speed changes to deal with path blending
		/// </summary>
		private double GetFeedRateFactor()
		{
			return 1.0;
		}

		/// <summary>
		/// Write the path blending parameters
		/// NOT TO BE USED prior to 0.50 of the software!!!!!
		/// </summary>
		/// <param name="p">Nominal path blending tolerance</param>
		/// <param name="q">Allows corners to be rounded off more</param>
		private void WritePathBlendingParams(double p, double q)
		{
			WriteLine(string.Format("G64 P{0:F3} Q{1:F3}", p, q));
		}

		/// <summary>
		/// Writes the header.
		/// </summary>
		private void WriteHeader()
		{
			WriteHeaderValue("Post", "MINT");
			WriteHeaderValue("Post Version", VERSION_STR);
			WriteHeaderValue("Date", DateTime.Now.ToShortDateString());
			WriteHeaderValue("Units", "inch");
		}

		/// <summary>
		/// Writes the tube info.
		/// </summary>
		private void WriteTubeInfo()
		{
		}

		/// <summary>
		/// Writes the end.
		/// </summary>
		/// <param name="currentPoint">The current point.</param>
		private void WriteEnd(PathPoint currentPoint)
		{
		}

		/// <summary>
		/// Deals with all pierce logic.
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="pos">The position to plunge /move to</param>
		private void WritePierceLogic(PostContext context, PostPosition pos)
		{
			WriteEol();
			WriteComment(string.Format("Pierce {0}", pierceCounter_));
			pierceCounter_++;

			modalState_.FeedMode = PostFeedMode.G94;
			modalState_.MotionType = PostMotionType.G00;
			modalState_.AssignPosition(pos, context.MachineRotaryAxis);
			if (modalState_.UseTokens)
			{
				modalState_.AssignAxisToken(AxisMask.Z, HAL_RAPID_HEIGHT_STR);
			}
			else
			{
				modalState_.AssignAxisToken(AxisMask.Z, RAPID_HEIGHT_STR_NOHAL);
			}
			PostWriteLine(modalState_.Synchronize());

			// Start length search to establish pierce height
			string pos2 = "G15 Q1 Z#<_hal[pierce-height]>";
			PostWriteLine(pos2);

			// Calculate Pierce Delta from rapid to xy to pierce height
			// IMPORTANT: Leave the bias term -- it's really the rapid position relative to the 'base' teach position
			// The lower machine, the smaller this number (because the HAL code is calculating tip distances).
			double xyzdistance = Vector3.PointToPlaneDistance(modalState_.Position.XyzPosition, Vector3.UnitZ, new Vector3());
			// #<pdz> is used by the cut-height token, so it must be written before the drop to cut
			// height.
			PostWriteLine("#<pdz>= [ #<_z> - #<_hal[pierce-height]> - " + xyzdistance.ToString("F3") + " ]");

			// Set the cut voltage (qq this is for digitalOn to just move to the output), 
			// if using HAL
			if (modalState_.UseTokens)
			{
				PostWriteLine("M104 P#<_hal[cut-voltage]>");

				// Turn THC High speed on and Torch On - the arc is at pierce height
				TorchOn();


				//Wait for arc to transfer to work (dedicated subroutine)
				PostWriteLine("o<poll_arc> call");
				// Pierce delay
				PostWriteLine("G04 P#<_hal[pierce-delay]>");
			}

			// set feedrate to burn as it drops quickly
			// Match the burn and the plunge feedrate for consistent MRR
			modalState_.FeedMode = PostFeedMode.G94;
			modalState_.MotionType = PostMotionType.G01;

			// Drop to cut height
			if (modalState_.UseTokens)
			{
				modalState_.AssignAxisToken(AxisMask.Z, HAL_CUT_HEIGHT_STR);
			}
			else
			{
				modalState_.AssignAxisToken(AxisMask.Z, CUT_HEIGHT_STR_NOHAL);
			}
			// The plasma cut-feed token is set even when tokens are off; the non-token Z values
			// only apply to the Z axis.
			modalState_.FeedToken = HAL_CUT_FEED_STR;
			modalState_.Feed = 1.0;

			// Move to the commanded location
			PostWriteLine(modalState_.Synchronize());
		}

		private void WriteAttachementPlungeLogic(PostContext context, PostPosition pos)
		{

			modalState_.FeedMode = PostFeedMode.G94;
			modalState_.MotionType = PostMotionType.G00;
			modalState_.AssignPosition(pos, context.MachineRotaryAxis);
			if (modalState_.UseTokens)
			{
				modalState_.AssignAxisToken(AxisMask.Z, HAL_ATT_RAPID_HEIGHT_STR);
			}
			else
			{
				modalState_.AssignAxisToken(AxisMask.Z, RAPID_HEIGHT_STR_NOHAL);
			}
			PostWriteLine(modalState_.Synchronize());

			// set feedrate to burn as it drops quickly
			// Match the burn and the plunge feedrate for consistent MRR

			modalState_.FeedMode = PostFeedMode.G94;
			modalState_.MotionType = PostMotionType.G01;
			if (modalState_.UseTokens)
			{
				modalState_.AssignAxisToken(AxisMask.Z, HAL_ATT_OP_HEIGHT_STR);
			}
			else
			{
				modalState_.AssignAxisToken(AxisMask.Z, CUT_HEIGHT_STR_NOHAL);
			}
			modalState_.FeedToken = HAL_ATT_PLUNGE_FEED_STR;
			modalState_.Feed = ATT_FEED;

			// Move to the commanded location
			PostWriteLine(modalState_.Synchronize());
		}

		/// <summary>
		/// Changes between scriber/marker/plasma as necessary
		/// </summary>
		/// <param name="toolName">The tool to change from and to</param>
		private void AttachmentChange(ToolType toolName)
		{
			// Plasma and other tools fall through as 0; scriber and marker each have their own
			// output number.
			int newAttNumber = 0;
			switch (toolName)
			{
				// We want one to be odd and the other to be even becase we can't use more than one
				// valve per output.
				case ToolType.Scriber:
					newAttNumber = 5;
					break;
				case ToolType.Marker:
					newAttNumber = 6;
					break;
			}

			// Only a new tool writes the switch command; in that case position, feed mode and
			// motion type are forced out on the next move.
			if (newAttNumber != attNumber_)
			{
				// New attachment number -- output it
				attNumber_ = newAttNumber;
				WriteLine(string.Format("M106 P{0} (Switch to {1})", attNumber_, toolName));

				// Forces motion to be present on next move
				modalState_.ForcePositionOutput(false);
				modalState_.ForceFeedModeOutput();
				modalState_.ForceMotionTypeOutput();
			}

			// The scriber and marker flags stop On being written twice while the tool is already
			// on.
			if (toolName == ToolType.Scriber && !scriberStatus_)
			{
				WriteLine(string.Format("M150 P{0} Q1({1} On)", attNumber_, toolName)); // Enable Axis control (SCRIBE/MARKER Applicator Gate)
				scriberStatus_ = true;
			}
			else if (toolName == ToolType.Marker && !markerStatus_)
			{
				markerStatus_ = true;
				WriteLine(string.Format("M150 P{0} Q1({1} On)", attNumber_, toolName));
			}
		}

		/// <summary>
		/// Shuts off all attachments, disabling dual control if necessary
		/// </summary>
		private void AttachmentOff(ToolType currentTool)
		{
			// Plasma (0) has no attachment output to turn off.
			if (attNumber_ != 0)
			{
				WriteLine(string.Format("M151 P{0} Q1 ({1} Off)", attNumber_, currentTool));
				// Turn the pin off and set the status to false so the logic can force
				// the command to mark on next use, if need be
				if (scriberStatus_ && currentTool == ToolType.Scriber)
				{
					scriberStatus_ = false;
				}
				if (markerStatus_ && currentTool == ToolType.Marker)
				{
					markerStatus_ = false;
				}
			}
		}

		/// <summary>
		/// Updates both the previous and current position information
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="endPointRaw">End point data</param>
		private void UpdatePositions(PostContext context, PathPoint endPointRaw)
		{
			// Keeps the old position object and assigns new values into currPosition_, which is
			// the same object, so prevPosition_ changes with it.
			prevPosition_ = currPosition_;
			// Convert the vectors to the machine local <-- MM to IN
			Vector3 machPoint = context.MachineTransformation * endPointRaw.Point.Scale(0.03937007874015748);
			// Get the normalized point, including rotation in the tube triad
			Vector3 machNormal = context.MachineTransformation * endPointRaw.Normal.GetNormalized();
			// The angle between the surface normal and the machine up (gravity) vector, from 0 to pi; the
			// cross-product test below sets its sign.
			double desiredTheta = Math.Acos(machNormal.Dot(context.MachineUpVector) / (machNormal.Magnitude * context.MachineUpVector.Magnitude));
			// Check to see if it's actually 0 rather than 2PI, this fuzzy check is for LWTV-Mint due to floating point errors.
			if (PostConstants.FuzzyEqual(desiredTheta, (2 * Math.PI), 1e-3))
			{
				desiredTheta = 0.0;
			}
			// If the Gtheta vector is in the direction of  -1 The above will 
			// result in a positive 180 as we effectively take the norm of The 
			// direction(s) of gravity vector and the normal 
			if (context.MachineUpVector.Cross(machNormal).Dot(context.MachineRotaryAxis) < 0)
			{
				desiredTheta = -desiredTheta;
			}

			// Check to see if we're switching stations to select the proper radian value to check the previous position
			double currAxisTheta_prev; // unwind updated rotary axis as specified above
			// Compared by reference, so only the very UnitX instance selects the A axis; every
			// other axis vector is written to B.
			if (object.ReferenceEquals(context.MachineRotaryAxis, Vector3.UnitX))
			{
				currAxisTheta_prev = (prevPosition_.AbcPosition.X) * (Math.PI / 180);
			}
			else
			{
				currAxisTheta_prev = (prevPosition_.AbcPosition.Y) * (Math.PI / 180);
			}

			double currAxisTheta = desiredTheta;

			if (context.MachineRotaryIsInverted)
			{
				currAxisTheta = -desiredTheta;
			}
			else
			{
				currAxisTheta = desiredTheta;
			}

			if (PostConstants.FuzzyEqual(currAxisTheta, currAxisTheta_prev, 1e-3) == false)
			{
				// Wraps the angle difference into the range [-pi, pi) and adds it to the previous
				// angle, so the axis turns the short way. Example: previous 350 deg, new -10 deg
				// gives a difference of -360, which wraps to 0, so the axis stays at 350.
				double val = ModuloManual((currAxisTheta - currAxisTheta_prev + Math.PI), (2.0 * Math.PI)) - Math.PI;
				currAxisTheta = currAxisTheta_prev + val;
			}

			// thanks wikipedia: http://en.wikipedia.org/wiki/Rotation_matrix
			double c = Math.Cos(desiredTheta);
			double dc = 1.0 - c;
			double s = Math.Sin(desiredTheta);

			Matrix3 machRot = new Matrix3();
			double x = context.MachineRotaryAxis.X;
			double y = context.MachineRotaryAxis.Y;
			double z = context.MachineRotaryAxis.Z;
			machRot.AssignColumn(0, new Vector3(
				x * x * dc + c,
				x * y * dc - z * s,
				x * z * dc + y * s));
			machRot.AssignColumn(1, new Vector3(
				x * y * dc + z * s,
				y * y * dc + c,
				y * z * dc - x * s));
			machRot.AssignColumn(2, new Vector3(
				x * z * dc - y * s,
				y * z * dc + x * s,
				z * z * dc + c));

			if (object.ReferenceEquals(context.MachineRotaryAxis, Vector3.UnitX))
			{
				currPosition_.AbcPosition = new Vector3(RadToDeg(currAxisTheta), 0.0, 0.0);
			}
			else
			{
				currPosition_.AbcPosition = new Vector3(0.0, RadToDeg(currAxisTheta), 0.0);
			}

			// The point is rotated by the tube angle about the rotary axis, so XYZ is given in the
			// frame that turns with the tube.
			currPosition_.XyzPosition = machRot * machPoint;
			if (endPointRaw != null)
			{
				currPosition_.RawPathPosition = endPointRaw.Point.Scale(0.03937007874015748);
			}

			if (debug_)
			{
				WriteValueInComments("Active Rotation Matrix", machRot);
				WriteValueInComments("Machine Point", machPoint);
				WriteValueInComments("Machine Normal", machNormal);
				WriteValueInComments("Tube Point", endPointRaw.Point.Scale(0.03937007874015748));
				WriteValueInComments("Tube Normal", endPointRaw.Normal.GetNormalized());
				WriteValueInComments("Local Point", endPointRaw.Point.Scale(0.03937007874015748));
				WriteValueInComments("Local Normal", endPointRaw.Normal.GetNormalized());

				WriteComment(string.Format("Work Coor: X{0} Y{1} Z{2} A{3} B{4}",
					currPosition_.XyzPosition.X,
					currPosition_.XyzPosition.Y,
					currPosition_.XyzPosition.Z,
					currPosition_.AbcPosition.X,
					currPosition_.AbcPosition.Y));
			}
		}

		/// <summary>
		/// Handles what the torch does...specific to plasma
		/// </summary>
		/// <param name="toolName">What tool are we using</param>
		/// <param name="motionType">What is the motion type</param>
		/// <param name="forceThcOff">Force the THC off?</param>
		private void HandleTHCLogic(ToolType toolName, MotionType motionType, bool forceThcOff)
		{
			// Only plasma uses the torch; other tools just make sure THC is off.
			if (toolName == ToolType.Plasma)
			{
				switch (motionType)
				{
					case MotionType.LeadIn:
						TorchOn();
						ThcOff();
						break;
					case MotionType.Feed:
						TorchOn();
						if (forceThcOff)
						{
							ThcOff();
						}
						else
						{
							ThcOn();
						}
						break;
					// On an overcut the torch stays on and only THC is turned off.
					case MotionType.Overcut:
						ThcOff();
						break;
					case MotionType.LeadOut:
						TorchOff();
						ThcOff();
						break;
					default:
						TorchOff();
						ThcOff();
						break;
				}
			}
			else if (toolName == ToolType.Scriber)
			{
				ThcOff();
			}
			else if (toolName == ToolType.Marker)
			{
				ThcOff();
			}
			else
			{
				ThcOff();
			}
		}

		/// <summary>
		/// Turns the THC off...not from HAL
		/// </summary>
		/// <returns>True if it's on, false if it isn't</returns>
		private bool ThcOff()
		{
			// The Off line is written only when THC is on, so repeated calls write nothing.
			if (thcStatus_)
			{
				string output = modalState_.UseTokens ? THC_OFF_STR : THC_OFF_STR_NOHAL;
				PostWriteLine(output);
			}
			thcStatus_ = false;
			return thcStatus_;
		}

		/// <summary>
		/// Turns the THC on...not from HAL
		/// </summary>
		/// <returns>True if it's on, false if it isn't</returns>
		private bool ThcOn()
		{
			if (!thcStatus_)
			{
				string output = modalState_.UseTokens ? THC_ON_STR : THC_ON_STR_NOHAL;
				PostWriteLine(output);
			}
			thcStatus_ = true;
			return thcStatus_;
		}

		/// <summary>
		/// Turns the torch off...not from HAL
		/// </summary>
		/// <returns>True if it's on, false if it isn't</returns>
		private bool TorchOff()
		{
			if (torchStatus_)
			{
				string output = modalState_.UseTokens ? TORCH_OFF_STR : TORCH_OFF_STR_NOHAL;
				PostWriteLine(output);
			}
			torchStatus_ = false;
			return torchStatus_;
		}

		/// <summary>
		/// Turns the torch on...not from HAL
		/// </summary>
		/// <returns>True if it's on, false if it isn't</returns>
		private bool TorchOn()
		{
			// Writes Torch On only when the state changes; the state flag is kept whatever
			// UseTokens is set to.
			if (!torchStatus_)
			{
				string output = modalState_.UseTokens ? TORCH_ON_STR : TORCH_ON_STR_NOHAL;
				PostWriteLine(output);
			}
			torchStatus_ = true;
			return torchStatus_;
		}

		private void PostWriteLine(string line)
		{
			// A Synchronize call with nothing changed gives an empty or blank string, and such
			// lines are not written.
			if (String.IsNullOrWhiteSpace(line))
			{
				return;
			}

			WriteLine(line);
		}

		protected static double ModuloManual(Double val, Double mod)
		{
			// Uses floor, so the result has the sign of mod. For example (-1, 2pi) gives about
			// 5.28, not -1 as % would.
			return val - Math.Floor(val / mod) * mod;
		}
	}
}
