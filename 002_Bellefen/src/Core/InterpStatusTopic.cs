/*
 * Holds the interpreter part of the machine status and merges incremental protobuf updates into
 * it. UpdateFromPb copies each scalar field the message carries and grows the G-code and M-code
 * lists to reach every reported slot index. It tracks three change flags as it goes. Only after
 * all fields are written does it set Ready and raise StateChanged, MachineCodesChanged and
 * ProgramUnitsChanged, in that order, so a handler sees the whole update. GCodes and MCodes are
 * read-only DynamicData views over the two private source lists.
 */
using Bellefen.ProtocolBuffers;
using System;
using DynamicData;
using Bellefen.Service;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Bellefen.Core
{
    public class InterpStatusTopic : StatusTopicBase
    {
        /// <summary>
        /// Raised only when the mapped ProgramUnits value differs from the stored one.
        /// </summary>
        public event EventHandler ProgramUnitsChanged;

        /// <summary>
        /// Covers Command, State and ErrorCode together; it is raised at most once per update,
        /// however many of the three changed.
        /// </summary>
        public event EventHandler StateChanged;

        public event EventHandler MachineCodesChanged;

        public InterpStatusTopic()
        {
        }

        public override string Type => "interp";

        #region Properties

        /// <summary>
        /// MDI Command sent
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Interpreter State
        /// </summary>
        public InterpState State { get; internal set; }

        /// <summary>
        /// Interpreter Error Code
        /// </summary>
        public InterpExitCode ErrorCode { get; internal set; }

        /// <summary>
        /// Program Units
        /// </summary>
        public LinearUnits ProgramUnits { get; internal set; }

        /// <summary>
        /// Each read calls AsObservableList again and returns a new view over gcodes_, with the
        /// same contents.
        /// </summary>
        public IObservableList<GCode> GCodes => gcodes_.AsObservableList();

        public IObservableList<MCode> MCodes => mcodes_.AsObservableList();

        /// <summary>
        /// A slot's position in the list equals the Index carried in the message. Slots that were
        /// padded in but never written hold GCode(-1).
        /// </summary>
        private readonly SourceList<GCode> gcodes_ = new SourceList<GCode>();
        private readonly SourceList<MCode> mcodes_ = new SourceList<MCode>();

        #endregion // Properties

        #region internal methods

        /// <summary>
        /// Update the interpreter information
        /// </summary>
        /// <param name="pbint"></param>
        internal void UpdateFromPb(EmcStatusInterp pbint)
        {

            bool stateChanged = false;

            bool unitsChanged;
            bool machinecodesChanged;

            // updated MDI command
            if (pbint.ShouldSerializeCommand())
            {
                // Unlike State and ErrorCode below, Command marks a state change whenever the
                // field is present, even if the text equals the previous one.
                Command = pbint.Command;
                stateChanged = true;
            }
            if (pbint.ShouldSerializeInterpState())
            {
                // The protobuf enum is mapped to the local enum first, so the comparison and the
                // stored value are both in local terms.
                InterpState newstate = InterpEnumMaps.MapFromPbEnum(pbint.InterpState);
                if (State != newstate)
                {
                    State = newstate;
                    stateChanged = true;
                }
            }
            if (pbint.ShouldSerializeInterpreterErrcode())
            {
                InterpExitCode newErrors = InterpEnumMaps.MapFromPbEnum(pbint.InterpreterErrcode);
                if (newErrors != ErrorCode)
                {
                    ErrorCode = newErrors;
                    stateChanged = true;
                }
            }

            unitsChanged = false;
            if (pbint.ShouldSerializeProgramUnits())
            {
                LinearUnits programUnits = UnitEnumMaps.MapFromPbEnum(pbint.ProgramUnits);
                if (programUnits != ProgramUnits)
                {
                    ProgramUnits = programUnits;
                    unitsChanged = true;
                }
            }

            machinecodesChanged = false;
            // An empty Gcodes list leaves the codes untouched. A non-empty one flags a change even
            // if every value matches what is already stored.
            if (pbint.Gcodes.Count > 0)
            {
                machinecodesChanged = true;
                gcodes_.Edit((innercache) =>
                {
                    for (var i = 0; i < pbint.Gcodes.Count; i++)
                    {
                        int index = pbint.Gcodes[i].Index;
                        // Entries with index 0 are skipped, so slot 0 never receives a real value
                        // and keeps its GCode(-1) placeholder.
                        if (index == 0)
                            continue;
                        // index can jump!
                        for (var j = innercache.Count; j <= index; j++)
                            innercache.Add(new GCode(-1));
                        // Before this assignment the list is padded with GCode(-1) up to and
                        // including index. With 3 entries and index 6, slots 3 to 6 are added,
                        // then slot 6 is replaced.
                        innercache[index] = new GCode(pbint.Gcodes[i].Value);
                    }
                });
            }
            if (pbint.Mcodes.Count > 0)
            {
                machinecodesChanged = true;
                mcodes_.Edit((innercache) =>
                {
                    for (var i = 0; i < pbint.Mcodes.Count; i++)
                    {
                        int index = pbint.Mcodes[i].Index;
                        // M-code entries at index 0 or 9 are skipped. The rest get the same
                        // padding as G-codes, using MCode(-1) placeholders.
                        if (index == 0 || index == 9)
                            continue;
                        // index can jump!
                        for (var j = innercache.Count; j <= index; j++)
                            innercache.Add(new MCode(-1));
                        innercache[index] = new MCode(pbint.Mcodes[i].Value);
                    }
                });
            }

            // Set on every call, even one whose message carried no fields.
            Ready = true;

            // Events fire only after every property and list is updated, so handlers read a
            // consistent snapshot.
            if (stateChanged)
            {
                StateChanged?.Invoke(this, null);
            }
            if (machinecodesChanged)
            {
                MachineCodesChanged?.Invoke(this, null);
            }
            if (unitsChanged)
            {
                ProgramUnitsChanged?.Invoke(this, null);
            }
        }
        #endregion // internal methods
    }
}
