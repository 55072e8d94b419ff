/*
 * Tracks modal G-code state and turns it into output lines that hold only what changed. Each modal
 * word lives in a ModalValueState, which compares Current with the value kept at the last
 * Synchronize. A caller sets modes and feed, then passes each target through AssignPosition, which
 * rounds it per axis and records MoveDelta. Synchronize then writes the changed words, the moved
 * axes and the feed, and stores the new values as previous. The Force methods make the next
 * Synchronize repeat a word even when its value is unchanged.
 */
using DynamicData;
using Solsarel.Tech.Plasma;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Cam.PostProcessor
{
    /// <summary>
    /// Pairs a value with its last synchronized copy. HasChanged stays true until Synchronize,
    /// either because Current differs from Previous under Equals or because ForceChanged was
    /// called.
    /// </summary>
    public class ModalValueState<T>
    {
        public T Current { get; set; }
        public T Previous { get; private set; }

        bool forceChanged_;
        public bool HasChanged
        {
            get { return (!Current.Equals(Previous) || forceChanged_); }
        }

        public void Synchronize()
        {
            Previous = Current;
            forceChanged_ = false;
        }

        public void ForceChanged()
        {
            forceChanged_ = true;
        }
    }

    public class PostModalState
    {
        public PostConstants.AxisMask ValidAxes { get; private set; }

        public PostPrecision LinearPrecision { get; private set; }
        public PostPrecision AngularPrecision { get; private set; }
        public PostPrecision FeedPrecision { get; private set; }

        /// <summary>
        /// After Synchronize, Previous and Current refer to the same PostPosition object until
        /// AssignPosition stores a new one. Member changes made through Current therefore also
        /// appear in Previous.
        /// </summary>
        ModalValueState<PostPosition> position_ = new ModalValueState<PostPosition>();
        public PostPosition Position
        {
            get { return position_.Current; }
            set { position_.Current = value; }
        }
        /// <summary>
        /// Difference between the last two assigned positions. It drives axis output in Synchronize
        /// and is reset to zeros once the axes are written.
        /// </summary>
        public PostPosition MoveDelta { get; private set; }

        ModalValueState<PostConstants.PostAbsMode> absMode_ = new ModalValueState<PostConstants.PostAbsMode>();
        public PostConstants.PostAbsMode AbsMode
        {
            get { return absMode_.Current; }
            set { absMode_.Current = value; }
        }

        ModalValueState<PostConstants.PostMotionType> motionType_ = new ModalValueState<PostConstants.PostMotionType>();
        public PostConstants.PostMotionType MotionType
        {
            get { return motionType_.Current; }
            set { motionType_.Current = value; }
        }

        ModalValueState<PostConstants.PostFeedMode> feedMode_ = new ModalValueState<PostConstants.PostFeedMode>();
        public PostConstants.PostFeedMode FeedMode
        {
            get { return feedMode_.Current; }
            set { feedMode_.Current = value; }
        }

        ModalValueState<int> workCoord_ = new ModalValueState<int>();
        public int WorkCoord
        {
            get { return workCoord_.Current; }
            set { workCoord_.Current = value; }
        }

        ModalValueState<double> feed_ = new ModalValueState<double>();
        public double Feed
        {
            get { return feed_.Current; }
            // Rounded on assignment, so with two feed decimals 1234.567 is stored as 1234.57, and
            // values that round alike do not count as a change.
            set { feed_.Current = Math.Round(value, FeedPrecision.Decimals); }
        }

        ModalValueState<string> feedToken_ = new ModalValueState<string>();
        public string FeedToken
        {
            get { return feedToken_.Current; }
            set { feedToken_.Current = value; }
        }

        /// <summary>
        /// Feed that FeedToken stands for; outside G93 the written feed is Feed divided by this
        /// value.
        /// </summary>
        ModalValueState<double> tokenReferenceFeed_ = new ModalValueState<double>();
        public double TokenReferenceFeed
        {
            get { return tokenReferenceFeed_.Current; }
            set { tokenReferenceFeed_.Current = value; }
        }

        public bool HasMotion
        {
            get { return (HasXyzMotion || HasAbcMotion); }
        }

        public bool HasXyzMotion
        {
            get { return !PostConstants.FuzzyEqual(0, MoveDelta.XyzPosition.Magnitude, LinearPrecision.Tolerance); }
        }

        public bool HasAbcMotion
        {
            get { return !PostConstants.FuzzyEqual(0, MoveDelta.AbcPosition.Magnitude, AngularPrecision.Tolerance); }
        }

        /// <summary>
        /// AppendPosition tests deltas against Precision rather than Tolerance, so this property
        /// applies that same threshold to predict whether the rotary delta alone will be written.
        /// </summary>
        public bool AbcWillOutputOnSync
        {
            get { return !PostConstants.FuzzyEqual(0, MoveDelta.AbcPosition.Magnitude, AngularPrecision.Precision); }
        }

        public bool UseTokens { get; set; }
        List<AxisToken> tokenizedAxes_ = new List<AxisToken>();

        public PostModalState(PostConstants.AxisMask validAxes,
            int linearDecimals, double linearTolerance,
            int angularDecimals, double angularTolerance,
            int feedDecimals)
        {
            ValidAxes = validAxes;

            // Valid axes start at double.MinValue and invalid ones at 0, so the first position
            // assigned on any valid axis counts as a move. Synchronizing here makes Previous match
            // this start.
            position_.Current = new PostPosition(new Vector3(
                ValidAxes.HasFlag(PostConstants.AxisMask.X) ? double.MinValue : 0,
                ValidAxes.HasFlag(PostConstants.AxisMask.Y) ? double.MinValue : 0,
                ValidAxes.HasFlag(PostConstants.AxisMask.Z) ? double.MinValue : 0),
                new Vector3(
                ValidAxes.HasFlag(PostConstants.AxisMask.A) ? double.MinValue : 0,
                ValidAxes.HasFlag(PostConstants.AxisMask.B) ? double.MinValue : 0,
                ValidAxes.HasFlag(PostConstants.AxisMask.C) ? double.MinValue : 0),
                new Vector3());

            position_.Synchronize();

            MoveDelta = new PostPosition();

            LinearPrecision = new PostPrecision(linearDecimals, linearTolerance);
            AngularPrecision = new PostPrecision(angularDecimals, angularTolerance);
            // Feed tolerance follows the decimals: 2 decimals give 0.01.
            FeedPrecision = new PostPrecision(feedDecimals, Math.Pow(10, -feedDecimals));
        }

        public void ForceFeedModeOutput()
        {
            feedMode_.ForceChanged();
        }

        public void ForceMotionTypeOutput()
        {
            motionType_.ForceChanged();
        }

        /// <summary>
        /// Call this to tweak the machine pos, so that the pos isn't considered 'same position' 
        /// and outputs a line anyway.
        /// </summary>
        /// <param name="forceZ"></param>
        public void ForcePositionOutput(bool forceZ)
        {
            // Pulls stored X and Y back by the linear tolerance, along with Z when forceZ is set
            // and each valid rotary axis by the angular tolerance. The next AssignPosition to the
            // same target then sees a gap, which still has to pass the Precision and Tolerance
            // checks there.
            position_.Current.XyzPosition.X -= LinearPrecision.Tolerance;
            position_.Current.XyzPosition.Y -= LinearPrecision.Tolerance;

            if (forceZ)
            {
                position_.Current.XyzPosition.Z -= LinearPrecision.Tolerance;
            }

            if (ValidAxes.HasFlag(PostConstants.AxisMask.A))
            {
                position_.Current.AbcPosition.X -= AngularPrecision.Tolerance;
            }
            if (ValidAxes.HasFlag(PostConstants.AxisMask.B))
            {
                position_.Current.AbcPosition.Y -= AngularPrecision.Tolerance;
            }
            if (ValidAxes.HasFlag(PostConstants.AxisMask.C))
            {
                position_.Current.AbcPosition.Z -= AngularPrecision.Tolerance;
            }
        }

        /// <summary>
        /// Keeps one token per axis: a second call for the same axis replaces the token instead of
        /// adding an entry.
        /// </summary>
        public void AssignAxisToken(PostConstants.AxisMask axis, string token)
        {
            AxisToken found = tokenizedAxes_.FirstOrDefault(x => (x.Axis == axis));
            if (found == null)
            {
                tokenizedAxes_.Add(new AxisToken(axis, token));
            }
            else
            {
                found.Token = token;
            }
        }

        /// <summary>
        /// Returns the raw path distance of an accepted move. It returns 0 when the rounded target
        /// lies within tolerance of the stored position, or when the last synchronized position is
        /// not valid. With three decimals, a stored X of 10.000 and a target of 10.0004 keep X at
        /// 10.000 and return 0. A rejected call leaves Current and MoveDelta untouched.
        /// </summary>
        public virtual double AssignPosition(PostPosition pos, Vector3 rotAxis)
        {
            PostPosition localPos = position_.Current;

            // get the actual position, maintaining state
            PostPosition evalPos = new PostPosition(
                new Vector3(EvaluatePositionModal(PostConstants.AxisMask.X, pos.XyzPosition.X, localPos.XyzPosition.X, LinearPrecision),
                            EvaluatePositionModal(PostConstants.AxisMask.Y, pos.XyzPosition.Y, localPos.XyzPosition.Y, LinearPrecision),
                            EvaluatePositionModal(PostConstants.AxisMask.Z, pos.XyzPosition.Z, localPos.XyzPosition.Z, LinearPrecision)),
                new Vector3(EvaluatePositionModal(PostConstants.AxisMask.A, pos.AbcPosition.X, localPos.AbcPosition.X, AngularPrecision),
                            EvaluatePositionModal(PostConstants.AxisMask.B, pos.AbcPosition.Y, localPos.AbcPosition.Y, AngularPrecision),
                            EvaluatePositionModal(PostConstants.AxisMask.C, pos.AbcPosition.Z, localPos.AbcPosition.Z, AngularPrecision)),
                pos.RawPathPosition);
                        
            // The delta is taken against the current position, not the last synchronized one, so
            // two assignments before one Synchronize leave only the second step in MoveDelta.
            PostPosition deltaPos = (evalPos - localPos);
            double lenMove = 0;

            if (!PostConstants.FuzzyEqual(deltaPos.XyzPosition.Magnitude, 0, LinearPrecision.Tolerance)
             || !PostConstants.FuzzyEqual(deltaPos.AbcPosition.Magnitude, 0, AngularPrecision.Tolerance))
            {
                position_.Current = evalPos;
                MoveDelta = deltaPos;

                if (position_.Previous.IsValid())
                {
                    lenMove = deltaPos.RawPathPosition.Magnitude;
                }
            }

            return lenMove;
        }

        /// <summary>
        /// Converts degrees to radians before multiplying: 90 degrees at radius 10 gives about
        /// 15.708.
        /// </summary>
        public double GetArcLength(double delta_ang, double radius)
        {
            return ((delta_ang) * (Math.PI / 180) * radius);
        }

        /// <summary>
        /// Word order is fixed: distance mode, work offset as G plus the number (54 gives G54),
        /// feed mode, motion type, axes X to C, then feed. Returns an empty string when nothing
        /// changed.
        /// </summary>
        public virtual string Synchronize()
        {
            string line = string.Empty;

            // A changed axis token alone is enough to write axes, even without motion.
            bool hasXyza = (HasMotion || (tokenizedAxes_.FirstOrDefault(x => x.HasChanged) != null));

            if (absMode_.HasChanged)
            {
                line = AppendToLine(line, AbsMode.ToString());
            }

            if (workCoord_.HasChanged)
            {
                line = AppendToLine(line, "G" + WorkCoord.ToString());
            }

            if (feedMode_.HasChanged)
            {
                line = AppendToLine(line, FeedMode.ToString());
            }

            if (motionType_.HasChanged)
            {
                line = AppendToLine(line, MotionType.ToString());
            }

            if (hasXyza)
            {
                line = AppendPosition(line, PostConstants.AxisMask.X, Position.XyzPosition.X, MoveDelta.XyzPosition.X, LinearPrecision);
                line = AppendPosition(line, PostConstants.AxisMask.Y, Position.XyzPosition.Y, MoveDelta.XyzPosition.Y, LinearPrecision);
                line = AppendPosition(line, PostConstants.AxisMask.Z, Position.XyzPosition.Z, MoveDelta.XyzPosition.Z, LinearPrecision);

                line = AppendPosition(line, PostConstants.AxisMask.A, Position.AbcPosition.X, MoveDelta.AbcPosition.X, AngularPrecision);
                line = AppendPosition(line, PostConstants.AxisMask.B, Position.AbcPosition.Y, MoveDelta.AbcPosition.Y, AngularPrecision);
                line = AppendPosition(line, PostConstants.AxisMask.C, Position.AbcPosition.Z, MoveDelta.AbcPosition.Z, AngularPrecision);

                position_.Synchronize();
                foreach (AxisToken tok in tokenizedAxes_) { tok.Synchronize(); }
                // Resetting MoveDelta means a following call without a new AssignPosition writes
                // no axes.
                MoveDelta = new PostPosition();
            }

            // Feed words are skipped for G00 and for calls without axis output. The feed states
            // are only synchronized here, so a feed set during rapids still counts as changed on
            // the next feed move.
            if ((MotionType != PostConstants.PostMotionType.G00) && hasXyza)
            {
                // In G93 the feed is written on every line with axis output, whether it changed or
                // not.
                if (feed_.HasChanged || feedToken_.HasChanged || (FeedMode == PostConstants.PostFeedMode.G93))
                {
                    if (FeedMode == PostConstants.PostFeedMode.G93)
                    {
                        line = AppendToLine(line, "F[" + FeedToken + " * " + Feed.ToString(FeedPrecision.FormatString) + "]");
                    }
                    else
                    {
                        // With Feed 1500 and TokenReferenceFeed 2000 at two decimals, the ratio is
                        // 0.75 and is written as F[token * 0.75]. A ratio within tolerance of 1
                        // writes the bare token. A zero reference gives an infinite or NaN ratio
                        // rather than an exception.
                        double feedRatio = (Feed / TokenReferenceFeed);
                        if (PostConstants.FuzzyEqual(feedRatio, 1, FeedPrecision.Tolerance))
                        {
                            line = AppendToLine(line, "F" + FeedToken);
                        }
                        else
                        {
                            line = AppendToLine(line, "F[" + FeedToken + " * " + feedRatio.ToString(FeedPrecision.FormatString) + "]");
                        }
                    }
                }

                feed_.Synchronize();
                feedToken_.Synchronize();
                tokenReferenceFeed_.Synchronize();
            }

            // Mode words are synchronized on every call, even when no axes were written, so a mode
            // word appears once and is not repeated.
            absMode_.Synchronize();
            workCoord_.Synchronize();
            motionType_.Synchronize();
            feedMode_.Synchronize();

            return line;
        }

        private string AppendToLine(string line, string value)
        {
            // Adds a separating space only when the line already has text.
            return (line += ((String.IsNullOrEmpty(line) ? "" : " ") + value));
        }

        /// <summary>
        /// Skips invalid axes, and axes whose delta is within Precision unless their token changed.
        /// G91 writes the delta, for example X-2.500, and ignores the token. Otherwise a tokenized
        /// axis is written as X[token + 10.000] and a plain one as X10.000.
        /// </summary>
        private string AppendPosition(string line, PostConstants.AxisMask axis, double newPos, double deltaPos, PostPrecision precision)
        {
            AxisToken tok = tokenizedAxes_.FirstOrDefault(x => (x.Axis == axis));
            if (!ValidAxes.HasFlag(axis) || (PostConstants.FuzzyEqual(0, deltaPos, precision.Precision) && ((tok == null) || !tok.HasChanged)))
            {
                return line;
            }

            if (AbsMode == PostConstants.PostAbsMode.G91)
            {
                return AppendToLine(line, axis.ToString() + deltaPos.ToString(precision.FormatString));
            }

            if (tok != null)
            {
                return AppendToLine(line, axis.ToString() + "[" + tok.Token + " + " + newPos.ToString(precision.FormatString) + "]");
            }
            else
            {
                return AppendToLine(line, axis.ToString() + newPos.ToString(precision.FormatString));
            }
        }

        /// <summary>
        /// Invalid axes always read 0. A change larger than Precision is rounded and accepted;
        /// otherwise the old value stays, so jitter below one output step does not build up. With
        /// three decimals, 10.0004 keeps 10.000, while 10.0016 becomes 10.002.
        /// </summary>
        private double EvaluatePositionModal(PostConstants.AxisMask axis, double newPos, double oldPos, PostPrecision precision)
        {
            if (!ValidAxes.HasFlag(axis)) { return 0; }
            return (Math.Abs(newPos - oldPos) > precision.Precision) ? Math.Round(newPos, precision.Decimals) : oldPos;
        }
    }
}
