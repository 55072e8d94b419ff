using System;
using System.IO;
using System.Linq;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Cnc.Interp;
using Xunit;

namespace Solsarel.Tests.Cam
{
    public class WizardTests : IDisposable
    {
        private readonly CamRig rig_ = new CamRig();

        public void Dispose() => rig_.Dispose();

        [Fact]
        public void SingleProbe_ProbesTheWorkOffsetAxis_AndShowsItsNewValue()
        {
            var vm = new SingleProbeWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.KeyLocker,
                rig_.Probes, rig_.WorkOffsets, rig_.Workspace, rig_.Auto, rig_.Parameters, false);
            string path = rig_.Generate(vm, () => vm.RunProbe);
            Console.WriteLine(File.ReadAllText(path));
            rig_.Parameters.SetParameterRange(new[] { new NcParameter(5223, 12.5) });
            rig_.OpenAndCommit(path);
            Assert.Equal("G54 Z 12.500 mm", vm.ProbeResultText);
        }
    }
}
