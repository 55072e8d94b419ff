/*
 * Lists the change log entries in display order, newest first; each new list creates fresh entry
 * objects.
 */
using System.Collections.Generic;

namespace Solsarel.Mint.Updating.ChangeLogs
{
    public class ChangeLogList
    {
        /// <summary>
        /// To show another release, add its entry here; the position in this list is the position
        /// on screen.
        /// </summary>
        public List<IChangeLogEntry> Entries =
            new List<IChangeLogEntry>()
            {
                new ChangeLogV5_5_0(),
                new ChangeLogV5_4_0(),
                new ChangeLogV5_3_1(),
                new ChangeLogV5_3_0(),
                new ChangeLogV5_2_1(),
                new ChangeLogV5_2_0(),
                new ChangeLogV5_1_2(),
                new ChangeLogV5_1_1(),
                new ChangeLogV5_1_0(),
                new ChangeLogV5_0_0()
            };
    }
}
