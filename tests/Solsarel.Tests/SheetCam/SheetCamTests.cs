/*
 * Covers the CAM integration: exporting registered cut-setting tables as one tool file per table,
 * and recognising programs from its post processor. The export runs through the real menu entry
 * and command handler over a multi-document workspace and an attachment controller. Offsets come
 * from empty providers defined at the bottom, and TestDialogs records message titles and returns a
 * temp folder as the destination. The recognition tests feed raw program lines to the preconverter
 * or straight to the metadata provider, then inspect the post name, version, update flags and
 * plasma entry reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Numeric;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using Solsarel.SheetCam;
using Solsarel.Tech.Plasma;
using Solsarel.Tests.TechPlasma;
using Xunit;
using static Solsarel.Tests.TechPlasma.TechPlasmaFixture;

namespace Solsarel.Tests.SheetCam
{
    public class SheetCamTests
    {
        [Fact]
        public void ExportWritesOneToolFilePerTableWithTheScriberAfterThePlasmaTools()
        {
            // The added table reuses the fixture table's material, gases and process; both
            // resulting files land in the same subfolder.
            var repo = CreateRepository();
            var first = repo.CutSettingTables.Entities.Items.Single();
            var mm = repo.LengthUnits.Entities.Items.Single(u => u.Abbreviation == "mm");
            // Pierce height below cut height: the export raises it to cut height + 0.01.
            repo.CutSettingTables.AddOrUpdate(new CutSettingTable(-1, 1, "MS 80A", mm, first.Material, first.PlasmaGas, first.ShieldGas, first.PlasmaProcess,
                new InMemoryUniqueEntityRepository<ConsumableGroup>(), new InMemoryUniqueEntityRepository<CutSetting>(new[] {
                    new CutSetting(1, 1, 6, 1, 1.0, 0.4, 1.5, 2000, 118, 1.2, 10, 5, 80, "90", "40") })));
            var workspace = new MultiDocumentWorkspace<PlasmaTechRepository>(new TestSchedulers());
            var offset = new UnitizedPosition(DefaultUnitDetailProvider.Inch, DefaultUnitDetailProvider.Degree, new Position());
            var attachments = new AttachmentController(DefaultUnitDetailProvider.Inch, new NoToolOffsets(), new NoOffsets<WorkOffset>(), null, new[] {
                new AttachmentParams(1, "Scriber", offset, 0.2, 0.3, 1, 0.1, 10, 5),
                new AttachmentParams(2, "Laser Pointer", offset, 0, 0, 1, 0, 10, 5) });
            var dir = NewTempDir();
            var dialogs = new TestDialogs(dir);

            var menu = new ExportSheetCamToolsMenuEntry(new ExportSheetCamToolsCommandHandler(new TestSchedulers(), dialogs, Units, workspace, attachments));
            // The menu is disabled while the workspace holds no repository and enabled once one is
            // added.
            Assert.False(menu.Enabled);
            workspace.Add(repo);
            Assert.True(menu.Enabled);

            menu.Execute();

            Assert.Equal("SheetCam Tools Exported Successfully...", Assert.Single(dialogs.Messages));
            var inch = File.ReadAllLines(Path.Combine(dir, "acme_hpr", "ms130a_mildsteel_o2_air_standard_in.tools"));
            // The inch table gives three plasma tools, Tool0 to Tool2, then the scriber as Tool3
            // with its custom section; no further tool section follows, so the laser pointer is
            // not exported, and pathRules closes the file.
            Assert.Equal(new[] { "[Tool0]", "[Tool1]", "[Tool2]", "[Tool3]", "[Tool3/Custom]", "[pathRules]" }, inch.Where(l => l.StartsWith("[")));
            Assert.Contains("Name=Plasma MS 130A,130A,0.25in,MS,Q1", inch);
            Assert.Contains(@"Pierce\ height=3.81", inch);
            Assert.Contains(@"Feed\ rate=2540.00", inch);
            // Lines from the scriber section onward; empty Comment lines are skipped before the
            // type, name and tool number 4 are checked.
            var scriber = inch.SkipWhile(l => l != "[Tool3]").ToArray();
            Assert.Equal(new[] { "Type=MarkerTool", "Name=Scriber", @"Tool\ Number=4" }, scriber.Skip(1).Where(l => l != "Comment=").Take(3));
            Assert.Contains(@"Pause\ at\ end\ of\ cut=0.3", scriber);
            Assert.Contains(@"Feed\ rate=254.00", scriber);
            Assert.Contains(@"Attachment\ Number=1", scriber);
            // The file ends with the global rule line.
            Assert.Equal("GlobalRule=-1", inch.Last());
            var metric = File.ReadAllLines(Path.Combine(dir, "acme_hpr", "ms80a_mildsteel_o2_air_standard_mm.tools"));
            // The metric table yields one plasma tool with its custom section and no marker tool.
            Assert.Equal(new[] { "[Tool0]", "[Tool1]", "[Tool1/Custom]", "[pathRules]" }, metric.Where(l => l.StartsWith("[")));
            // Worked through the raising rule: cut height 1.50, so pierce height is written as
            // 1.51.
            Assert.Contains(@"Pierce\ height=1.51", metric);
            Assert.Contains(@"Cut\ height=1.50", metric);
        }

        [Fact]
        public void SheetCamProgramIsRecognisedWithItsPlasmaEntryAndOtherProgramsAreNot()
        {
            var preconverter = new MachineNcPreconverter(new Rs274InterpFactory(Units, DefaultUnitDetailProvider.Millimeter,
                new Rs274InterpSettings(), new NcParameterInterpSynchronizer(new NcParameterManager())), new[] { new SheetCamNcPostMetaDataProvider() });

            // The header mixes forms, with the material after a colon and thickness and
            // consumables after an equals sign, and all three are picked up.
            var sheetCam = preconverter.CheckAndConvertFile(new[] {
                "(Post processor: Solsarel Plasma.scpost)", "(Post Version = 3.9)", "(Material: Mild Steel)",
                "(Thickness=0.25)", "(Consumables=130A)", "G21 G90", "G0 X0 Y0", "M2" }, true, CancellationToken.None, null).PostMetaData;
            var other = preconverter.CheckAndConvertFile(new[] {
                "(Post processor: Other.post)", "(Material=Mild Steel)", "(Thickness=0.25)", "(Consumables=130A)", "M2" }, true, CancellationToken.None, null).PostMetaData;

            // Post version 3.9 asks for both attachment updates; the material comes back
            // upper-cased while the consumable alias stays as written.
            Assert.Equal("SHEETCAM", sheetCam.PostName);
            Assert.Equal("3.9", sheetCam.Version);
            Assert.True(sheetCam.NeedsAttachmentChangeUpdate && sheetCam.NeedsAttachmentVariableUpdate);
            var entry = Assert.IsType<PlasmaEntryReference>(Assert.Single(sheetCam.MetaData));
            Assert.Equal(("MILD STEEL", 0.25, "130A"), (entry.Material, entry.Thickness, entry.ConsumableGroupAlias));
            // A program from another post processor gets the Unknown name and no plasma entry,
            // even with the same material lines.
            Assert.Equal("Unknown", other.PostName);
            Assert.Empty(other.MetaData);
        }

        [Fact]
        public void VersionFourNeedsNoAttachmentUpdateAndAStrayVersionIsNotKept()
        {
            var provider = new SheetCamNcPostMetaDataProvider();

            // The processor match ignores case; version 4.2 clears both attachment update flags
            // and, lacking material lines, yields no metadata.
            var current = provider.GetProgramMetaData(new[] { "Post Processor=x.SCPOST", "Post Version=4.2" });
            var stray = provider.GetProgramMetaData(new[] { "Post Processor=x.scpost", "Post Version=4.2.1" });

            Assert.False(current.NeedsAttachmentChangeUpdate || current.NeedsAttachmentVariableUpdate);
            Assert.Empty(current.MetaData);
            // A three-part version is discarded, leaving Version null, and the variable update is
            // still requested.
            Assert.Null(stray.Version);
            Assert.True(stray.NeedsAttachmentVariableUpdate);
        }

        /// <summary>
        /// Records each message title for the success check and returns the folder given at
        /// construction from every file dialog.
        /// </summary>
        private sealed class TestDialogs : IDialogService
        {
            private readonly string path_;
            public readonly List<string> Messages = new List<string>();
            public TestDialogs(string path) => path_ = path;
            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
            {
                Messages.Add(descriptor.Title);
                return new DialogResultStandard(DialogResult.Ok);
            }
            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) => new FileDialogResult(DialogResult.Ok, new[] { path_ });
        }

        /// <summary>
        /// Offset provider with X, Y and Z active that returns default offsets, never emits an
        /// active offset and holds an empty cache keyed by a constant 0.
        /// </summary>
        private class NoOffsets<T> : IIndexedOffsetProvider<T>
        {
            public AxisPresenceFlags ActiveAxes => AxisPresenceFlags.X | AxisPresenceFlags.Y | AxisPresenceFlags.Z;
            public IObservable<AxisPresenceFlags> ActiveAxesObs => Observable.Return(ActiveAxes);
            public T GetIndexedOffset(int index) => default;
            public T GetActiveOffset() => default;
            public IObservable<T> ActiveOffsetObs => Observable.Empty<T>();
            public IObservableCache<T, int> Offsets { get; } = new SourceCache<T, int>(_ => 0).AsObservableCache();
        }

        /// <summary>
        /// Tool-offset controller that is always enabled and ignores every command.
        /// </summary>
        private sealed class NoToolOffsets : NoOffsets<ToolOffset>, IToolOffsetController
        {
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => Observable.Return(true);
            public void Execute(MachineToolOffsetCommand command) { }
        }
    }
}
