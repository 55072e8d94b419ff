namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A command block from the nc source code
    /// A block will normally have one command and many arguments
    /// </summary>
    public class NcCommandBlock : NcCodeBlock
    {
        /// <summary>
        /// Sentinels that mark a word as absent; a word whose value equals the sentinel therefore
        /// reads as missing.
        /// </summary>
        private const double DEFAULT_DOUBLE = double.MinValue;
        private const uint DEFAULT_UINT = uint.MaxValue;
        private const int DEFAULT_INT = int.MinValue;

        /// <summary>
        /// Flags of the interpreter phases already run for this block.
        /// </summary>
        public NcInterpPhase PhaseCrumbs { get; set; }

        /// <summary>
        /// Returns true and sets the flag only the first time a phase is asked for, so a phase is
        /// done at most once per block even if the block is visited again.
        /// </summary>
        public bool DoPhaseOnce(NcInterpPhase phase)
        {
            if (!this.PhaseCrumbs.HasFlag(phase))
            {
                this.PhaseCrumbs |= phase;
                return true;
            }

            return false;
        }

        private List<NcParameter> changedParameters_;

        public List<NcParameter> ChangedParameters => changedParameters_;

        /// <summary>
        /// Keeps only the latest change per variable: an earlier entry with the same number or name
        /// is removed and the new one goes to the end. For example setting #5 to 1 then to 2 leaves
        /// one entry, #5 = 2.
        /// </summary>
        public void AddChangedParameter(NcParameter param)
        {
            if (changedParameters_ == null)
            {
                changedParameters_ = new List<NcParameter>();
            }

            var cp = changedParameters_.FirstOrDefault(x => x.ParameterAddressMatches(param));
            if (cp != null)
            {
                changedParameters_.Remove(cp);
            }

            changedParameters_.Add(param);
        }

        /// <summary>
        /// Extra numeric arguments; null and empty both count as having none.
        /// </summary>
        public List<double> Params { get; set; }

        public bool HasParams => this.Params != null && this.Params.Count > 0;

        private NcInterpOCode oCode_;

        public NcInterpOCode OCode { get => oCode_; set => oCode_ = value; }

        /// <summary>
        /// An O code equal to zero counts as no O word.
        /// </summary>
        public bool HasO => this.oCode_ != 0;

        public NcInterpCallType CallType { get; set; }

        private string oName_;

        public string OName { get => oName_; set => oName_ = value; }

        /// <summary>
        /// A name of only white space counts as missing.
        /// </summary>
        public bool HasOName => !string.IsNullOrWhiteSpace(oName_);

        /// <summary>
        /// N codes 0 - 99999+
        /// </summary>
        private uint nNumber_ = DEFAULT_UINT;

        /// <summary>
        /// The default uint.MaxValue marks no N word, so that exact value cannot be stored as a
        /// sequence number.
        /// </summary>
        public uint NNumber { get => nNumber_; set => nNumber_ = value; }

        public bool HasN => nNumber_ != DEFAULT_UINT;

        /// <summary>
        /// An R word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double radiusValue_ = DEFAULT_DOUBLE;

        public double RadiusValue { get => radiusValue_; set => radiusValue_ = value; }

        public bool HasRadius => radiusValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A W word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double thetaValue_ = DEFAULT_DOUBLE;

        public double ThetaValue { get => thetaValue_; set => thetaValue_ = value; }

        public bool HasTheta => thetaValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// An A word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double aValue_ = DEFAULT_DOUBLE;

        public double AValue { get => aValue_; set => aValue_ = value; }

        public bool HasA => aValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A B word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double bValue_ = DEFAULT_DOUBLE;

        public double BValue { get => bValue_; set => bValue_ = value; }

        public bool HasB => bValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A C word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double cValue_ = DEFAULT_DOUBLE;

        public double CValue { get => cValue_; set => cValue_ = value; }

        public bool HasC => cValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A D word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double dValue_ = DEFAULT_DOUBLE;

        public double DValue { get => dValue_; set => dValue_ = value; }

        public bool HasD => dValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A E word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double eValue_ = DEFAULT_DOUBLE;

        public double EValue { get => eValue_; set => eValue_ = value; }

        public bool HasE => eValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A F word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double fValue_ = DEFAULT_DOUBLE;

        public double FValue { get => fValue_; set => fValue_ = value; }

        public bool HasF => fValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A H word, or missing (see <see cref="DEFAULT_INT"/>).
        /// </summary>
        private int hValue_ = DEFAULT_INT;

        /// <summary>
        /// H, L and T are integer words; they use int.MinValue as their missing marker, not the
        /// double one.
        /// </summary>
        public int HValue { get => hValue_; set => hValue_ = value; }

        public bool HasH => hValue_ != DEFAULT_INT;

        /// <summary>
        /// A I word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double iValue_ = DEFAULT_DOUBLE;

        public double IValue { get => iValue_; set => iValue_ = value; }

        public bool HasI => iValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A J word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double jValue_ = DEFAULT_DOUBLE;

        public double JValue { get => jValue_; set => jValue_ = value; }

        public bool HasJ => jValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A K word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double kValue_ = DEFAULT_DOUBLE;

        public double KValue { get => kValue_; set => kValue_ = value; }

        public bool HasK => kValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A L word, or missing (see <see cref="DEFAULT_INT"/>).
        /// </summary>
        private int lValue_ = DEFAULT_INT;

        public int LValue { get => lValue_; set => lValue_ = value; }

        public bool HasL => lValue_ != DEFAULT_INT;

        /// <summary>
        /// A P word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double pValue_ = DEFAULT_DOUBLE;

        public double PValue { get => pValue_; set => pValue_ = value; }

        public bool HasP => pValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A Q word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double qValue_ = DEFAULT_DOUBLE;

        public double QValue { get => qValue_; set => qValue_ = value; }

        public bool HasQ => qValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A R word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double rValue_ = DEFAULT_DOUBLE;

        public double RValue { get => rValue_; set => rValue_ = value; }

        public bool HasR => rValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A S word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double sValue_ = DEFAULT_DOUBLE;

        public double SValue { get => sValue_; set => sValue_ = value; }

        public bool HasS => sValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A T word, or missing (see <see cref="DEFAULT_INT"/>).
        /// </summary>
        private int tValue_ = DEFAULT_INT;

        public int TValue { get => tValue_; set => tValue_ = value; }

        public bool HasT => tValue_ != DEFAULT_INT;

        /// <summary>
        /// A U word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double uValue_ = DEFAULT_DOUBLE;

        public double UValue { get => uValue_; set => uValue_ = value; }

        public bool HasU => uValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A V word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double vValue_ = DEFAULT_DOUBLE;

        public double VValue { get => vValue_; set => vValue_ = value; }

        public bool HasV => vValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A W word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double wValue_ = DEFAULT_DOUBLE;

        public double WValue { get => wValue_; set => wValue_ = value; }

        public bool HasW => wValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// An X word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double xValue_ = DEFAULT_DOUBLE;

        public double XValue { get => xValue_; set => xValue_ = value; }

        public bool HasX => xValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// An Y word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double yValue_ = DEFAULT_DOUBLE;

        public double YValue { get => yValue_; set => yValue_ = value; }

        public bool HasY => yValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// A Z word, or missing (see <see cref="DEFAULT_DOUBLE"/>).
        /// </summary>
        private double zValue_ = DEFAULT_DOUBLE;

        public double ZValue { get => zValue_; set => zValue_ = value; }

        public bool HasZ => zValue_ != DEFAULT_DOUBLE;

        /// <summary>
        /// One slot per G modal group, sixteen in all; Undefined marks a group this block left
        /// unset.
        /// </summary>
        private GCode[] modalGroupsG_ = new GCode[] { GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined, GCode.Undefined };

        public GCode[] ModalGroupsG => this.modalGroupsG_;

        private GCode commandedMotion_ = GCode.Undefined;

        /// <summary>
        /// Last-seen traverse or feed command (G0/G1, G2–G3, G33/38, G5, G5.1/5.2), for partial-axis lines and G80 optional Y/Z.
        /// Modal G4/G80 are not stored here.
        /// </summary>
        public GCode CommandedMotion { get => commandedMotion_; set => commandedMotion_ = value; }

        public bool HasCommandedMotion => commandedMotion_ != GCode.Undefined;

        /// <summary>
        /// One slot per M modal group, eleven in all; -1 marks a group this block left unset, so M
        /// codes are held as whole numbers.
        /// </summary>
        private int[] modalGroupsM_ = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        public int[] ModalGroupsM => this.modalGroupsM_;

        /// <summary>
        /// Count of M words on the line, kept apart from the group slots.
        /// </summary>
        public int MCount { get; set; }

        public NcCommandBlock()
        {
            this.BlockType = NcBlockType.Command;
        }

        /// <summary>
        /// Appends only the parts present on the block, each on its own line after the base text;
        /// the group lines list only set slots, in group order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            if (this.HasN)
            {
                sb.Append($"| Sequence (N): {this.NNumber}");
            }

            if (this.HasO)
            {
                sb.Append($"\r\n| O-Code: {this.OCode} O-Name: {this.OName}");
            }

            bool next = false;
            if (this.ChangedParameters != null)
            {
                foreach (var item in this.ChangedParameters)
                {
                    if (!next)
                    {
                        next = true;
                        sb.Append($"\r\n| Updated Parameters:");
                    }

                    // Numbered variables print as #n and named ones as #<name>.
                    if (item.Name == null)
                    {
                        sb.Append($" #{item.Address}");
                    }
                    else
                    {
                        sb.Append(" #<" + item.Name + ">");
                    }
                    sb.Append($" = {item.Value}");
                }
            }

            next = false;
            for (int i = 0; i < ModalGroupsG.Length; i++)
            {
                if (ModalGroupsG[i] != GCode.Undefined)
                {
                    if (!next)
                    {
                        next = true;
                        sb.Append($"\r\n| G Words:");
                    }

                    sb.Append($" {ModalGroupsG[i]}");
                }
            }

            next = false;
            for (int i = 0; i < ModalGroupsM.Length; i++)
            {
                if (ModalGroupsM[i] != -1)
                {
                    if (!next)
                    {
                        next = true;
                        sb.Append($"\r\n| M Words:");
                    }

                    sb.Append($" M{ModalGroupsM[i]}");
                }
            }

            if (this.HasRadius)
            {
                sb.Append($"\r\n| Radius: {this.RadiusValue}");
            }

            if (this.HasTheta)
            {
                sb.Append($"\r\n| Theta: {this.ThetaValue}");
            }

            if (this.HasD)
            {
                sb.Append($"\r\n| D: {this.DValue}");
            }

            if (this.HasE)
            {
                sb.Append($"\r\n| E: {this.EValue}");
            }

            if (this.HasF)
            {
                sb.Append($"\r\n| F: {this.FValue}");
            }

            if (this.HasH)
            {
                sb.Append($"\r\n| H: {this.HValue}");
            }

            if (this.HasP)
            {
                sb.Append($"\r\n| P: {this.PValue}");
            }

            if (this.HasQ)
            {
                sb.Append($"\r\n| Q: {this.QValue}");
            }

            if (this.HasL)
            {
                sb.Append($"\r\n| L: {this.LValue}");
            }

            if (this.HasR)
            {
                sb.Append($"\r\n| R: {this.RValue}");
            }

            if (this.HasS)
            {
                sb.Append($"\r\n| S: {this.SValue}");
            }

            if (this.HasT)
            {
                sb.Append($"\r\n| T: {this.TValue}");
            }

            if (this.HasU)
            {
                sb.Append($"\r\n| U: {this.UValue}");
            }

            if (this.HasV)
            {
                sb.Append($"\r\n| V: {this.VValue}");
            }

            if (this.HasW)
            {
                sb.Append($"\r\n| W: {this.WValue}");
            }

            if (this.HasX)
            {
                sb.Append($"\r\n| X: {this.XValue}");
            }

            if (this.HasY)
            {
                sb.Append($"\r\n| Y: {this.YValue}");
            }

            if (this.HasZ)
            {
                sb.Append($"\r\n| Z: {this.ZValue}");
            }

            if (this.HasA)
            {
                sb.Append($"\r\n| A: {this.AValue}");
            }

            if (this.HasB)
            {
                sb.Append($"\r\n| B: {this.BValue}");
            }

            if (this.HasC)
            {
                sb.Append($"\r\n| C: {this.CValue}");
            }

            if (this.HasI)
            {
                sb.Append($"\r\n| I: {this.IValue}");
            }

            if (this.HasJ)
            {
                sb.Append($"\r\n| J: {this.JValue}");
            }

            if (this.HasK)
            {
                sb.Append($"\r\n| K: {this.KValue}");
            }

            return sb.ToString();
        }
    }
}
