/*
 * Base for post processors. Derived classes override the empty hooks for start, operations,
 * rapids, moves, arcs and finish. They write G-code text through the protected helpers into one
 * StringBuilder, which GetProgramContentsAsString returns. Text only accumulates; nothing in this
 * class clears it.
 */
using DynamicData;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using ReactiveUI;
using System;
using System.Text;

namespace Solsarel.Cnc.Cam.PostProcessor
{
    public class PostProcessorBase
    {
        StringBuilder postSb_ = new StringBuilder();
        readonly double RAD_TO_DEG = (180.0 / Math.PI);

        /// <summary>
        /// Every hook does nothing unless overridden, so a derived class handles only the events it
        /// needs.
        /// </summary>
        public virtual void OnInit(PostContext context)
        { }

        public virtual void OnStart(PostContext context)
        { }

        public virtual void OnRapid(PostContext context, PathSegment rapidSegment)
        { }

        public virtual void OnArc(PostContext context, ArcPathSegment arcSegment)
        { }

        public virtual void OnMove(PostContext context, PathSegment linearSegment)
        { }

        public virtual void OnFinish(PostContext context)
        { }

        public virtual void OnStartOperation(PostContext context)
        { }

        public virtual void OnEndOperation(PostContext context)
        { }

        /// <summary>
        /// Writes one parenthesized comment with six decimals, for example (Up: X0.000000 Y0.000000
        /// Z1.000000).
        /// </summary>
        protected void WriteValueInComments(string name, Vector3 vector)
        {
            string pf = "F6";
            WriteCommentLine(string.Format("{0}: X{1} Y{2} Z{3}", name, vector.X.ToString(pf), vector.Y.ToString(pf), vector.Z.ToString(pf)));
        }

        /// <summary>
        /// Writes a title comment, then one tab-separated comment line per matrix row, indexed row
        /// first.
        /// </summary>
        protected void WriteValueInComments(string name, Matrix3 matrix)
        {
            string pf = "F6";
            WriteCommentLine(string.Format("Matrix {0}", name));
            for (int i = 0; i < 3; i++)
            {
                WriteCommentLine(string.Format("{0}\t{1}\t{2}",
                                matrix[i,0].ToString(pf),
                                matrix[i,1].ToString(pf),
                                matrix[i,2].ToString(pf)));
            }
        }

        /// <summary>
        /// Appends name=value with nothing around it.
        /// </summary>
        protected void WriteHeaderValue(string name, string value)
        {
            postSb_.AppendLine(name + "=" + value);
        }

        /// <summary>
        /// WriteComment and WriteCommentLine produce the same parenthesized line.
        /// </summary>
        protected void WriteComment(string comment)
        {
            postSb_.AppendLine("(" + comment + ")");
        }

        protected void WriteCommentLine(string comment)
        {
            postSb_.AppendLine("(" + comment + ")");
        }

        protected void WriteLine(string line)
        {
            postSb_.AppendLine(line);
        }

        protected void WriteEol()
        {
            postSb_.AppendLine();
        }

        /// <summary>
        /// Pi radians give 180 degrees.
        /// </summary>
        protected double RadToDeg(double rad)
        {
            return (rad * RAD_TO_DEG);
        }

        public string GetProgramContentsAsString()
        {
            return postSb_.ToString();
        }
    }
}
