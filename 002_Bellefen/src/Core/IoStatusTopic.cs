/*
 * Holds the I/O part of the machine status (estop, lube, coolant, tool offset, tool slots and the
 * tool table) and merges protobuf updates into it. UpdateFromPb applies only the fields the
 * message carries and compares each one with the stored value. Changes are grouped into five
 * flags: Lube and LubeLevel share one, Flood and Mist share another, and the offset, prepped
 * pocket and spindle tool share a third. After all fields are written it sets Ready and raises
 * EstopChanged, LubeStatusChanged, CoolantStatusChanged, ToolStatusChanged and ToolTableChanged in
 * that order, each at most once per update.
 */
using System;
using Bellefen.ProtocolBuffers;
using DynamicData;
using Bellefen.Service;

namespace Bellefen.Core
{
    public class IoStatusTopic : StatusTopicBase
    {
        public event EventHandler EstopChanged;

        public event EventHandler LubeStatusChanged;

        public event EventHandler ToolStatusChanged;

        public event EventHandler ToolTableChanged;

        public event EventHandler CoolantStatusChanged;

        public override string Type => "io";

        #region Properties

        /// <summary>
        /// Tool Offset
        /// </summary>
        public Position ToolOffset { get; internal set; } = new Position(0, 0, 0, 0, 0, 0, 0, 0, 0);

        public bool Estop { get; internal set; }

        public bool Flood { get; internal set; }

        public bool Lube { get; internal set; }

        public bool LubeLevel { get; internal set; }

        public bool Mist { get; internal set; }

        /// <summary>
        /// Each read builds a new observable view over toolTable_.
        /// </summary>
        public IObservableList<ToolData> ToolTable => toolTable_.AsObservableList();

        /// <summary>
        /// A row's position equals the Index of the tool entry in the message. Rows not named in a
        /// message keep their earlier data.
        /// </summary>
        private readonly SourceList<ToolData> toolTable_ = new SourceList<ToolData>();

        public int PocketPrepped { get; internal set; }

        public int ToolInSpindle { get; internal set; }

        #endregion // Properties

        internal void UpdateFromPb(EmcStatusIo pbio)
        {
            bool estopChanged = false;
            bool lubeChanged = false;
            bool coolantChanged = false;
            bool toolChanged = false;
            bool toolTableChanged = false;
            if (pbio.ShouldSerializeEstop())
            {
                if (Estop != pbio.Estop)
                {
                    Estop = pbio.Estop;
                    estopChanged = true;
                }

            }
            if (pbio.ShouldSerializeLube())
            {
                if (Lube != pbio.Lube)
                {
                    Lube = pbio.Lube;
                    lubeChanged = true;
                }

            }
            if (pbio.ShouldSerializeLubeLevel())
            {
                if (LubeLevel != pbio.LubeLevel)
                {
                    LubeLevel = pbio.LubeLevel;
                    lubeChanged = true;
                }

            }
            if (pbio.ShouldSerializeFlood())
            {
                if (Flood != pbio.Flood)
                {
                    Flood = pbio.Flood;
                    coolantChanged = true;
                }

            }
            if (pbio.ShouldSerializeMist())
            {
                if (Mist != pbio.Mist)
                {
                    Mist = pbio.Mist;
                    coolantChanged = true;
                }

            }

            // The offset is updated in place, and the bool returned by its UpdateFromPb decides
            // whether it counts as a tool change. A null offset leaves it untouched.
            if (pbio.ToolOffset != null)
            {
                if (ToolOffset.UpdateFromPb(pbio.ToolOffset))
                {
                    toolChanged = true;
                }
            }
            if (pbio.ShouldSerializePocketPrepped())
            {
                if (PocketPrepped != pbio.PocketPrepped)
                {
                    PocketPrepped = pbio.PocketPrepped;
                    toolChanged = true;
                }
            }
            if (pbio.ShouldSerializeToolInSpindle())
            {
                if (ToolInSpindle != pbio.ToolInSpindle)
                {
                    ToolInSpindle = pbio.ToolInSpindle;
                    toolChanged = true;
                }
            }
            // A null or empty tool table leaves the rows unchanged. A non-empty one always raises
            // ToolTableChanged, even if no row differs.
            if (pbio.ToolTables != null && pbio.ToolTables.Count > 0)
            {
                toolTable_.Edit((innercache) =>
                {
                    for (int i = 0; i < pbio.ToolTables.Count; i++)
                    {
                        // The list is padded with new ToolData rows up to index, then that row is
                        // updated in place. With 2 rows and index 4, rows 2 to 4 are added with
                        // Index set to the loop position i, then row 4 is updated. Unlike the
                        // interpreter codes, index 0 is used.
                        int index = pbio.ToolTables[i].Index;
                        // index can jump!
                        for (var j = innercache.Count; j <= index; j++)
                            innercache.Add(new ToolData { Index = i });
                        innercache[index].UpdateFromPb(pbio.ToolTables[i]);
                    }
                });
                toolTableChanged = true;
            }

            // Ready is set before any event fires, so handlers already see the topic as ready.
            Ready = true;

            if (estopChanged)
            {
                EstopChanged?.Invoke(this, null);
            }

            if (lubeChanged)
            {
                LubeStatusChanged?.Invoke(this, null);
            }

            if (coolantChanged)
            {
                CoolantStatusChanged?.Invoke(this, null);
            }

            if (toolChanged)
            {
                ToolStatusChanged?.Invoke(this, null);
            }
            if (toolTableChanged)
            {
                ToolTableChanged?.Invoke(this, null);
            }
        }
    }
}
