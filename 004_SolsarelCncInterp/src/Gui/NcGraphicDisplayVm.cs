/*
 * Prepares the active document of a program workspace for rendering. It keeps the blocks that
 * produced motion, an index from line number to block for mapping code-line selections to a
 * graphic selection, and the selected line so the selection can be reapplied after a rebuild.
 * Render layers (one for rapids, one per attachment) come from shared NcRenderSettings, with
 * display names and tool render profiles looked up through a metadata resolver that has fallbacks.
 * While activated, each change of the active document rebuilds the render lists and sets the error
 * message. ShowTraverses mirrors the rapid layer's visibility both ways. NcLoadProgress carries
 * load-progress values.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Interp.Gui
{
    public class NcGraphicDisplayVm
        : VmBase
    {
        #region Fields

        readonly INcProgramWorkspace ncWorkspace_;
        readonly NcRenderSettings renderSettings_;
        readonly INcRenderMetadataResolver renderMetadataResolver_;
        /// <summary>
        /// The document whose blocks are currently in MotionBlocks. BuildRenderLists compares
        /// against it by reference to skip rebuilding the same instance.
        /// </summary>
        NcProgram renderedDocument_;

        const string SIM_ERR_PREFIX = "Rendering Error: ";
        /// <summary>
        /// 1/25.4, about 0.03937. It is the initial tool model scale and the fallback for
        /// non-positive values.
        /// </summary>
        const double MM_TO_INCH = 1d / 25.4d;

        #endregion

        #region Constructors

        public NcGraphicDisplayVm(ISchedulerProvider schedulerProvider,
                                  ITranslationProvider translator,
                                  INcProgramWorkspace ncWorkspace,
                                  bool rotaryInverted,
                                  NcRenderSettings renderSettings = null,
                                  INcRenderMetadataResolver renderMetadataResolver = null)
            : base(schedulerProvider, translator)
        {
            if (ncWorkspace == null)
                throw new ArgumentNullException(nameof(ncWorkspace));

            ncWorkspace_ = ncWorkspace;
            // Missing settings or resolver are replaced by fresh defaults, so later code never
            // null-checks these fields.
            renderSettings_ = renderSettings ?? new NcRenderSettings();
            renderMetadataResolver_ = renderMetadataResolver ?? new DefaultNcRenderMetadataResolver();
            RotaryInverted = rotaryInverted;
            // Reads the rapid layer's visibility straight into the field and creates the layer if
            // it is missing. Using the field avoids the ShowTraverses setter writing the value
            // back.
            showTraverses_ = GetRenderLayer(NcRenderLayerKeys.Rapid, "Rapids", NcRenderSettings.GetDefaultRapidColor()).IsVisible;          
            this.WhenActivated(disposables =>
            {
                this
                    .WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(x =>
                    { 
                        BuildRenderLists(x);
                        // The translated prefix is followed by the document's raw error message. A
                        // null document or a None code clears the text.
                        if (x != null && x.InterpCode != NcInterpCode.None)
                            InterpErrorMsg = Translator.Translate(SIM_ERR_PREFIX) + x.InterpErrorMessage;
                        else
                            InterpErrorMsg = string.Empty; 
                    }
                          )
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A program whose run type is not Main is drawn from its RestartSourceProgram. If it has
        /// none, the method returns and leaves the previous render in place. A null document clears
        /// blocks, index and both selections. The same instance with blocks already built is
        /// skipped. Otherwise the motion blocks are filtered, indexed and published, and the stored
        /// line selection is applied again.
        /// </summary>
        void BuildRenderLists(NcProgram activeDocument)
        {
            if (activeDocument != null && activeDocument.RunType != NcProgramRunType.Main)
            {
                if (activeDocument.RestartSourceProgram == null)
                    return;

                activeDocument = activeDocument.RestartSourceProgram;
            }

            if (activeDocument == null)
            {
                motionBlocksByLineNumber_ = new Dictionary<int, NcCodeBlock>();
                renderedDocument_ = null;
                MotionBlocks = null;
                UserBlockSelection = null;
                UserSelection = null;
                return;
            }

            // The motionBlocks_ check lets a document whose earlier build yielded null blocks be
            // tried again on the next change.
            if (object.ReferenceEquals(activeDocument, renderedDocument_) && motionBlocks_ != null)
                return;

            // Null anywhere in the chain leaves blocks null. BuildBlockIndex then returns an empty
            // index and MotionBlocks becomes null.
            var blocks = activeDocument.InterpMainFile?.File?.Blocks?.Where(x => x.BlockHadMotion)?.ToList();
            motionBlocksByLineNumber_ = BuildBlockIndex(blocks);
            renderedDocument_ = activeDocument;
            MotionBlocks = blocks;

            // Reapplies the last requested line, so a selection survives a document change when
            // the new program has a motion block on that line.
            SelectEntityFromBlockIndex(selectedBlockIndex_);
        }

        public void SelectEntityFromBlockIndex(int index)
        {
            selectedBlockIndex_ = index;
            if (index > 0 && motionBlocksByLineNumber_.TryGetValue(index, out var block))
            {
                var firstFeed = block.MotionHistory.FirstOrDefault();
                UserBlockSelection = new NcSelection(block, firstFeed, firstFeed?.StartPosition ?? default, 0d);
            }
            else
                UserBlockSelection = null;
        }

        /// <summary>
        /// Null blocks are skipped. When several blocks share a line number, the first one wins, so
        /// Add never throws on duplicates.
        /// </summary>
        private static Dictionary<int, NcCodeBlock> BuildBlockIndex(IEnumerable<NcCodeBlock> blocks)
        {
            var index = new Dictionary<int, NcCodeBlock>();
            if (blocks == null)
                return index;

            foreach (var block in blocks)
            {
                if (block == null || index.ContainsKey(block.LineNumber))
                    continue;

                index.Add(block.LineNumber, block);
            }

            return index;
        }

        /// <summary>
        /// Straight traverses use the rapid layer. Every other feed uses the layer for its
        /// attachment number, and a null feed uses attachment 0.
        /// </summary>
        public NcRenderLayerSettings GetRenderLayer(NcFeed feed)
        {
            if (feed is NcStraightTraverse)
                return GetRenderLayer(NcRenderLayerKeys.Rapid, "Rapids", NcRenderSettings.GetDefaultRapidColor());

            return GetAttachmentRenderLayer(feed?.AttachmentNumber ?? 0);
        }

        /// <summary>
        /// Asking for a layer creates it in the shared settings if it does not exist yet, using the
        /// resolved name and the palette colour.
        /// </summary>
        public NcRenderLayerSettings GetAttachmentRenderLayer(int attachmentNumber)
        {
            return GetRenderLayer(NcRenderLayerKeys.Attachment(attachmentNumber),
                                  ResolveAttachmentDisplayName(attachmentNumber),
                                  NcRenderSettings.GetDefaultAttachmentColor(attachmentNumber));
        }

        /// <summary>
        /// Places the rapid layer (-1) ahead of all others (0). Ties are then ordered by key with
        /// the default string comparer, so "attachment-10" sorts before "attachment-2".
        /// </summary>
        private static int GetRenderLayerSortKey(NcRenderLayerSettings layer)
        {
            if (layer?.Key == NcRenderLayerKeys.Rapid)
                return -1;

            return 0;
        }

        /// <summary>
        /// GetOrCreateLayer returns an existing layer unchanged. Only a non-blank, different
        /// display name is written back, so names follow the resolver while the stored colour and
        /// visibility are kept.
        /// </summary>
        private NcRenderLayerSettings GetRenderLayer(string key, string displayName, int colorArgb)
        {
            var layer = renderSettings_.GetOrCreateLayer(key, displayName, colorArgb);
            if (!string.IsNullOrWhiteSpace(displayName) && layer.DisplayName != displayName)
                layer.DisplayName = displayName;

            return layer;
        }

        /// <summary>
        /// A blank resolver result falls back to an untranslated "Attachment N".
        /// </summary>
        private string ResolveAttachmentDisplayName(int attachmentNumber)
        {
            var resolvedDisplayName = renderMetadataResolver_.GetDisplayName(NcRenderObjectType.Attachment, attachmentNumber);
            if (!string.IsNullOrWhiteSpace(resolvedDisplayName))
                return resolvedDisplayName;

            return $"Attachment {attachmentNumber}";
        }

        private string ResolveToolModelPath(int attachmentNumber, int toolNumber)
        {
            return ResolveToolRenderProfile(attachmentNumber, toolNumber).ModelPath;
        }

        /// <summary>
        /// A null profile from the resolver becomes NcToolRenderProfile.Default, so ModelPath is
        /// read from a non-null object.
        /// </summary>
        private NcToolRenderProfile ResolveToolRenderProfile(int attachmentNumber, int toolNumber)
        {
            var profile = renderMetadataResolver_.GetToolRenderProfile(attachmentNumber, toolNumber);
            return profile ?? NcToolRenderProfile.Default;
        }

        /// <summary>
        /// Call after the layer settings change outside this object. It re-reads rapid visibility
        /// without writing it back, raises the dependent properties, and bumps RenderLayerVersion
        /// so views bound to the version redraw.
        /// </summary>
        public void RefreshRenderLayers()
        {
            showTraverses_ = GetRenderLayer(NcRenderLayerKeys.Rapid, "Rapids", NcRenderSettings.GetDefaultRapidColor()).IsVisible;
            this.RaisePropertyChanged(nameof(ShowTraverses));
            this.RaisePropertyChanged(nameof(RenderLayers));
            this.RaisePropertyChanged(nameof(ActiveToolColorArgb));
            RenderLayerVersion++;
        }

        #endregion

        #region Properties
        List<NcCodeBlock> motionBlocks_;

        /// <summary>
        /// -1 means no line selected, and it is kept so BuildRenderLists can reapply it.
        /// </summary>
        private int selectedBlockIndex_ = -1;
        /// <summary>
        /// Maps LineNumber to the first motion block on that line. Starts empty so lookups before
        /// the first build simply miss.
        /// </summary>
        private Dictionary<int, NcCodeBlock> motionBlocksByLineNumber_ = new Dictionary<int, NcCodeBlock>();
        public List<NcCodeBlock> MotionBlocks 
        { 
            get => motionBlocks_; 
            private set => this.RaiseAndSetIfChanged(ref motionBlocks_, value); 
        }

        NcSelection userSelection_;
        public NcSelection UserSelection { get => userSelection_; set => this.RaiseAndSetIfChanged(ref userSelection_, value); }

        NcSelection userBlockSelection_;
        public NcSelection UserBlockSelection { get => userBlockSelection_; set => this.RaiseAndSetIfChanged(ref userBlockSelection_, value); }

        private bool showTraverses_ = true;
        public bool ShowTraverses
        {
            get => showTraverses_;
            set
            {
                this.RaiseAndSetIfChanged(ref showTraverses_, value);
                // Written to the rapid layer even when the value did not change, keeping the
                // persisted setting in step with the property.
                GetRenderLayer(NcRenderLayerKeys.Rapid, "Rapids", NcRenderSettings.GetDefaultRapidColor()).IsVisible = value;
            }
        }

        string interpErrorMsg_;
        public string InterpErrorMsg 
        { 
            get => interpErrorMsg_; 
            private set => this.RaiseAndSetIfChanged(ref interpErrorMsg_, value); 
        }

        /// <summary>
        /// Built anew on every read: only rapid and attachment layers, rapids first, then by key.
        /// </summary>
        public IEnumerable<NcRenderLayerSettings> RenderLayers
        {
            get
            {
                return renderSettings_.Layers
                                      .Where(NcRenderSettings.IsRenderLayerVisibleInUi)
                                      .OrderBy(GetRenderLayerSortKey)
                                      .ThenBy(x => x.Key);
            }
        }

        int renderLayerVersion_;
        public int RenderLayerVersion { get => renderLayerVersion_; private set => this.RaiseAndSetIfChanged(ref renderLayerVersion_, value); }

        Position activeToolPosition_ = new Position();
        public Position ActiveToolPosition { get => activeToolPosition_; set => this.RaiseAndSetIfChanged(ref activeToolPosition_, value); }

        bool hasXrTiltAxes_;
        public bool HasXrTiltAxes { get => hasXrTiltAxes_; set => this.RaiseAndSetIfChanged(ref hasXrTiltAxes_, value); }

        bool tiltKinematicsEnabled_;
        public bool TiltKinematicsEnabled { get => tiltKinematicsEnabled_; set => this.RaiseAndSetIfChanged(ref tiltKinematicsEnabled_, value); }

        NcTiltKinematicsProfile tiltKinematicsProfile_;
        public NcTiltKinematicsProfile TiltKinematicsProfile { get => tiltKinematicsProfile_; set => this.RaiseAndSetIfChanged(ref tiltKinematicsProfile_, value); }

        double machineToRenderLinearScale_ = 1.0;
        public double MachineToRenderLinearScale { get => machineToRenderLinearScale_; set => this.RaiseAndSetIfChanged(ref machineToRenderLinearScale_, value); }

        private bool rotaryInverted_;
        public bool RotaryInverted { get => rotaryInverted_; set => this.RaiseAndSetIfChanged(ref rotaryInverted_, value); }

        int activeAttachmentNumber_;
        public int ActiveAttachmentNumber
        {
            get => activeAttachmentNumber_;
            // The model path, render profile and colour all depend on the attachment, so all three
            // are raised.
            set
            {
                this.RaiseAndSetIfChanged(ref activeAttachmentNumber_, value);
                this.RaisePropertyChanged(nameof(ActiveToolModelPath));
                this.RaisePropertyChanged(nameof(ActiveToolRenderProfile));
                this.RaisePropertyChanged(nameof(ActiveToolColorArgb));
            }
        }

        int activeToolNumber_;
        public int ActiveToolNumber
        {
            get => activeToolNumber_;
            // The colour depends only on the attachment, so a tool change raises just the model
            // path and the render profile.
            set
            {
                this.RaiseAndSetIfChanged(ref activeToolNumber_, value);
                this.RaisePropertyChanged(nameof(ActiveToolModelPath));
                this.RaisePropertyChanged(nameof(ActiveToolRenderProfile));
            }
        }

        public string ActiveToolModelPath
        {
            get => ResolveToolModelPath(ActiveAttachmentNumber, ActiveToolNumber);
        }

        public NcToolRenderProfile ActiveToolRenderProfile
        {
            get => ResolveToolRenderProfile(ActiveAttachmentNumber, ActiveToolNumber);
        }

        /// <summary>
        /// Reading this can add a layer for the active attachment to the shared settings through
        /// GetOrCreateLayer.
        /// </summary>
        public int ActiveToolColorArgb
        {
            get => GetAttachmentRenderLayer(ActiveAttachmentNumber).ColorArgb;
        }

        double toolModelScale_ = MM_TO_INCH;
        public double ToolModelScale
        {
            get => toolModelScale_;
            // Zero or negative values become MM_TO_INCH; for example, setting 0 stores about
            // 0.03937.
            set => this.RaiseAndSetIfChanged(ref toolModelScale_, value <= 0 ? MM_TO_INCH : value);
        }

        #endregion
    }

    /// <summary>
    /// Overall percentage, plus the current file and line against that file's line count.
    /// </summary>
    public class NcLoadProgress
    {
        public double TotalProgressPercentage { get; }
        public string ActiveFile { get; }
        public int ActiveLine { get; }
        public int TotalFileLines { get; }	
    }
}
