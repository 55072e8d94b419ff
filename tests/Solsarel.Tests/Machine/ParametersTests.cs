/*
 * Tests BellefenNcParameterFileManager registered as a listener on RemoteSync. A push writes the
 * parameter manager's values to params.var in the controller folder. A pull reads an edited copy
 * of that file back into the numbered parameters.
 */
using System;
using System.IO;
using Bellefen.Core;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Cnc.Machine.Parameters;
using Solsarel.Core.Files;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class ParametersTests
    {
        [Fact]
        public void ParameterFile_SyncedToTheControllerAndBack()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(TaskMode.Manual);
            rig.RemoteSync.AddListener(new BellefenNcParameterFileManager(rig.Parameters, rig.Parameters, Path.Combine(rig.Folder, "local", "params.var")));
            // The parameters are given out of order; the pushed file lists them sorted by number,
            // each separated by a tab with six decimals.
            rig.Parameters.Execute(new NcParameterCommand(new[] { new NcParameter(5222, 1.5), new NcParameter(5221, 12.5) }));

            // Result blocks until the push finishes or the 10-second limit passes.
            var pushed = SyncRemoteCommandRunner.ExecuteAsync(rig.RemoteSync, SyncRemoteDirection.Push, TimeSpan.FromSeconds(10)).Result;

            Assert.True(pushed.Succeeded, pushed.ToString());
            var controllerFile = Path.Combine(rig.Folder, "controller", "params.var");
            Assert.Equal("5221\t12.500000\n5222\t1.500000\n", File.ReadAllText(controllerFile));

            // The edited file holds a changed value, a new parameter written without decimals and
            // a malformed line; the pull still succeeds and reads both values.
            File.WriteAllText(controllerFile, "5221\t-4.000000\n5230\t2\nbad line\n");
            // The write time is moved one minute ahead, so the controller file is newer than the
            // copy the push left behind.
            File.SetLastWriteTimeUtc(controllerFile, DateTime.UtcNow.AddMinutes(1));
            var pulled = SyncRemoteCommandRunner.ExecuteAsync(rig.RemoteSync, SyncRemoteDirection.Pull, TimeSpan.FromSeconds(10)).Result;

            Assert.True(pulled.Succeeded, pulled.ToString());
            Assert.Equal(-4.0, rig.Parameters.NumberedParameters.Lookup(5221).Value.Value);
            Assert.Equal(2.0, rig.Parameters.NumberedParameters.Lookup(5230).Value.Value);
        }
    }
}
