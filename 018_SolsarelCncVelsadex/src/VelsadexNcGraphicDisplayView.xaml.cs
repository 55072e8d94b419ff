/*
 * Draws interpreted NC motion in a 3D viewport, moves a tool model to the live machine position,
 * and lets a left click pick a drawn segment. ReactiveUI subscriptions made on activation push
 * view-model changes onto the render control's dispatcher. Toolpath entities are built on a worker
 * task and published back on the dispatcher only while their generation number is still current.
 * renderState_ (0 inactive, 1 active, 2 shut down) and sceneInitialized_ gate every render call,
 * so work queued across a deactivation or shutdown does nothing. Picks and selections are matched
 * against a RenderedFeedReference list, built with the entities, that maps each drawn segment back
 * to its block, feed and progress range.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using devDept.Velsadex;
using devDept.Velsadex.Translators;
using devDept.Velsadex.Entities;
using static devDept.Velsadex.Entities.Toolpath;
using devDept.Geometry;
using devDept.Graphics;
using E3d = devDept.Velsadex.Entities;
using Solsarel.Core.Numeric;
using Renderer = devDept.Velsadex.rendererType;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Solsarel.Cnc.Velsadex
{
   public partial class VelsadexNcGraphicDisplayView : VelsadexNcGraphicDisplayViewBase
   {
      /// <summary>
      /// Toolpath-block entity count at or above which RequestToolInvalidate stops repainting on
      /// every tool move and limits repaints to one per LARGE_SCENE_TOOL_INVALIDATE_MS
      /// milliseconds.
      /// </summary>
      private const int LARGE_SCENE_ENTITY_COUNT = 50000;
      private const long LARGE_SCENE_TOOL_INVALIDATE_MS = 500;
      /// <summary>
      /// Alpha that GetToolModelColor forces onto every tool colour, so the tool model is drawn
      /// about half transparent over the toolpath whatever alpha the chosen colour had.
      /// </summary>
      private const int TOOL_MODEL_ALPHA = 128;
      /// <summary>
      /// Sagitta tolerance, in millimetres, passed to the rotary line subdivision;
      /// QueueRenderBlocks multiplies it by the tool model scale, so a scale of 2.0 gives 0.05 ×
      /// 2.0 = 0.1.
      /// </summary>
      private const double ROTARY_SAGITTA_TOLERANCE_MM = 0.05;
      /// <summary>
      /// GetClosestPoint treats the segment and the pick ray as parallel when a*c - b*b falls below
      /// this value, which avoids dividing by a value near zero.
      /// </summary>
      private const double PARALLEL_EPSILON = 1e-8;
      /// <summary>
      /// Maps toolpath space, where entities and references are built, into the displayed machine
      /// frame by rotating about B; machineToToolpath_ is built from -B and carries pick rays back.
      /// Both are identity until the first UpdateToolPosition.
      /// </summary>
      private Transformation toolpathToMachine_ = new Transformation(1.0);
      private Transformation machineToToolpath_ = new Transformation(1.0);

      /// <summary>
      /// One named block and one reference each for the tool model and the toolpath, created on
      /// first use; the entities live in the block and the reference carries the transformation.
      /// </summary>
      private Block toolBlock_;
      private BlockReference toolBlockRef_;
      private Block toolpathBlock_;
      private BlockReference toolpathBlockRef_;

      /// <summary>
      /// Starts as NaN so that the first real B angle compares unequal and UpdateToolPosition
      /// applies the toolpath transformation at least once.
      /// </summary>
      private double renderedPartAngle_ = double.NaN;
      private bool renderedPartInverted_ = false;

      /// <summary>
      /// A point on a candidate line or arc together with its parameter along that entity, 0 at the
      /// start and 1 at the end.
      /// </summary>
      private class ClosestPointWrapper
      {
         public Point3D Point { get; }
         public double Parameter { get; }

         public ClosestPointWrapper(Point3D point, double parameter)
         {
            Point = point;
            Parameter = parameter;
         }
      }

      /// <summary>
      /// One drawn piece of a feed in toolpath space. A subdivided straight feed yields several,
      /// each covering part of the 0..1 progress range through StartParameter and EndParameter;
      /// arcs and GPIO feeds cover 0..1 as a whole.
      /// </summary>
      private class RenderedFeedReference
      {
         public NcCodeBlock Block { get; set; }
         public NcFeed Feed { get; set; }
         public Point3D Start { get; set; }
         public Point3D End { get; set; }
         public double StartParameter { get; set; }
         public double EndParameter { get; set; }
      }

      /// <summary>
      /// Plain copy of one render layer's key, visibility and colour, taken on the dispatcher so
      /// the worker thread in RenderFeeds never reads view-model layer objects.
      /// </summary>
      private class RenderLayerSnapshot
      {
         public string Key { get; set; }
         public bool IsVisible { get; set; }
         public int ColorArgb { get; set; }
      }

      /// <summary>
      /// Output of one worker build; Generation is compared against renderGeneration_ when
      /// publishing, and entities of a stale result are disposed instead of shown.
      /// </summary>
      private class RenderBuildResult
      {
         public int Generation { get; set; }
         public List<NcCodeBlock> Blocks { get; set; }
         public List<Entity> Entities { get; set; }
         public List<RenderedFeedReference> References { get; set; }
      }

      /// <summary>
      /// Bundles the five view-model values that the tool transformation depends on, so
      /// UpdateToolPosition receives one consistent set per sampled update.
      /// </summary>
      private class LiveToolRenderState
      {
         public Position Position { get; set; }
         public bool HasXrTiltAxes { get; set; }
         public bool TiltKinematicsEnabled { get; set; }
         public NcTiltKinematicsProfile TiltKinematicsProfile { get; set; }
         public double MachineToRenderLinearScale { get; set; }
      }

      /// <summary>
      /// Record what LoadToolModel last built, so an unchanged profile and scale only recolour the
      /// tool, and supply the fallback colour and scale when there is no view model.
      /// </summary>
      private string loadedToolModelPath_ = null;
      private NcToolRenderProfile loadedToolRenderProfile_ = null;
      private int loadedToolColorArgb_ = unchecked((int)0xFF555555);
      private double loadedToolModelScale_ = 1.0;
      /// <summary>
      /// Measures the time since the last throttled repaint for large scenes; it starts at
      /// construction, so the first request normally repaints at once.
      /// </summary>
      private readonly Stopwatch toolInvalidateWindow_ = Stopwatch.StartNew();
      private bool toolInvalidateQueued_;
      private bool rotaryInverted_;
      /// <summary>
      /// Bumped for every queued render, on deactivation and on shutdown; any build or dispatcher
      /// callback holding an older number abandons its work.
      /// </summary>
      private int renderGeneration_;
      /// <summary>
      /// 0 means inactive, 1 active, 2 shut down; TryActivateRenderer never leaves 2, and
      /// DeactivateRenderer only moves 1 to 0.
      /// </summary>
      private int renderState_;
      /// <summary>
      /// Set to 1 once the render control has initialised its scene; IsRendererActive needs this as
      /// well as renderState_ being 1.
      /// </summary>
      private int sceneInitialized_;
      /// <summary>
      /// References for the entities currently in the toolpath block, used for picking and for
      /// mapping a model selection to a segment.
      /// </summary>
      private List<RenderedFeedReference> renderedFeedReferences_ = new List<RenderedFeedReference>();
      /// <summary>
      /// The block list last published; QueueRenderBlocks compares by reference, so a new list with
      /// equal content still triggers a rebuild.
      /// </summary>
      private List<NcCodeBlock> renderedBlocks_ = null;

      /// <summary>
      /// The current highlight overlay, or null when nothing is selected; CleanupOldFeeds and
      /// ClearSelection reset it.
      /// </summary>
      private SingleSelectionWrapper singleSelection_ = null;
      private Window renderLayerPopupOwner_;
      private bool renderLayerPopupOwnerHooked_;
      private bool renderLayerPopupClosedByOwnerMouseDown_;
      /// <summary>
      /// Stored as fields so RemoveRenderLayerPopupOwnerHooks can remove the very same delegate
      /// instances it added.
      /// </summary>
      private readonly MouseButtonEventHandler renderLayerPopupOwnerMouseDownHandler_;
      private readonly EventHandler renderLayerPopupOwnerDeactivatedHandler_;
      /// <summary>
      /// Receives BeginRenderShutdown as its callback for this control and its render view.
      /// </summary>
      private readonly VelsadexControlLifetime renderLifetime_;
      /// <summary>
      /// Captured from the render view so worker-task continuations and view-model callbacks can
      /// marshal back to the thread that owns the scene.
      /// </summary>
      private readonly Dispatcher renderDispatcher_;
      private Window navigationOwner_;

      public VelsadexNcGraphicDisplayView()
      {
         // The owner-window handlers are created once here; adding and removing them later relies
         // on these delegates being the same objects.
         renderLayerPopupOwnerMouseDownHandler_ = RenderLayerPopupOwner_PreviewMouseDown;
         renderLayerPopupOwnerDeactivatedHandler_ = RenderLayerPopupOwner_Deactivated;
         InitializeComponent();
         renderDispatcher_ = renderView.Dispatcher;
         btnRenderLayers.Image = CreateLayersIcon();
         renderView.Renderer = Renderer.Native;
         renderView.InitializeScene += RenderView_InitializeScene;
         renderView.PreviewMouseDown += RenderView_PreviewMouseDown;
         renderView.PreviewMouseUp += RenderView_PreviewMouseUp;
         renderView.LostMouseCapture += RenderView_LostMouseCapture;
         renderLifetime_ = new VelsadexControlLifetime(this, renderView, BeginRenderShutdown);

         // Each activation starts the renderer, sets up the scene and subscribes to the view
         // model; all subscriptions and a DeactivateRenderer call are tied to the activation's
         // disposables.
         this.WhenActivated(disposables =>
         {
            // After shutdown the renderer cannot be reactivated, so no subscriptions are made at
            // all.
            if(!TryActivateRenderer())
            {
               return;
            }
            // Read once per activation; every toolpath and tool transformation built afterwards
            // uses this value.
            rotaryInverted_ = ViewModel?.RotaryInverted ?? false;
            ActivateScene();

            // Every UI-affecting callback below is posted at Background priority and re-checks
            // IsRendererActive when it runs, because deactivation can happen between posting and
            // running.
            this.WhenAnyValue(x => x.ViewModel.ActiveToolRenderProfile)
            .Where(profile => profile != null)
            .Subscribe(profile =>
            {
               renderDispatcher_.BeginInvoke(new Action(() =>
               {
                  if(IsRendererActive)
                  {
                     LoadToolModel(profile, ViewModel?.ActiveToolColorArgb ?? loadedToolColorArgb_, ViewModel?.ToolModelScale ?? loadedToolModelScale_);
                  }
               }), DispatcherPriority.Background);
            })
            .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.ActiveToolColorArgb)
            .DistinctUntilChanged()
            .Subscribe(colorArgb =>
            {
               renderDispatcher_.BeginInvoke(new Action(() =>
               {
                  if(IsRendererActive)
                  {
                     ApplyToolColor(colorArgb);
                  }
               }), DispatcherPriority.Background);
            })
            .DisposeWith(disposables);

            // A scale change reloads the whole tool model with the current profile, since the
            // scale is baked into the entities rather than the reference transformation.
            this.WhenAnyValue(x => x.ViewModel.ToolModelScale)
            .DistinctUntilChanged()
            .Subscribe(scale =>
            {
               renderDispatcher_.BeginInvoke(new Action(() =>
               {
                  if(IsRendererActive)
                  {
                     LoadToolModel(ViewModel?.ActiveToolRenderProfile, ViewModel?.ActiveToolColorArgb ?? loadedToolColorArgb_, scale);
                  }
               }), DispatcherPriority.Background);
            })
            .DisposeWith(disposables);

            // QueueRenderBlocks ignores a list that is the same instance already rendered, so
            // repeated notifications for one list do not rebuild.
            this.WhenAnyValue(x => x.ViewModel.MotionBlocks)
            .Subscribe(blocks =>
            {
               QueueRenderBlocks(blocks);
            })
            .DisposeWith(disposables);

            // Skip(1) drops the value delivered on subscription, since activation already queues a
            // render; force is needed because the block list itself has not changed.
            this.WhenAnyValue(x => x.ViewModel.ShowTraverses)
            .Skip(1)
            .Subscribe(_ =>
            {
               QueueRenderBlocks(ViewModel?.MotionBlocks, true);
            })
            .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.RenderLayerVersion)
            .Skip(1)
            .Subscribe(_ =>
            {
               QueueRenderBlocks(ViewModel?.MotionBlocks, true);
            })
            .DisposeWith(disposables);

            // CheckAndDo sets the text directly when already on the text block's thread and
            // otherwise waits for the dispatcher to run it.
            this.WhenAnyValue(x => x.ViewModel.InterpErrorMsg)
            .Subscribe(msg =>
            {
               CheckAndDo(() => txtInterpError.Text = msg, txtInterpError.Dispatcher);
            })
            .DisposeWith(disposables);

            // CombineLatest emits only after all five properties have produced a value; Sample
            // then passes at most the latest state every 125 ms, so fast position streams do not
            // flood the dispatcher.
            this.WhenAnyValue(x => x.ViewModel.ActiveToolPosition)
            .CombineLatest(this.WhenAnyValue(x => x.ViewModel.HasXrTiltAxes), (position, hasXrTiltAxes) => new LiveToolRenderState
            {
               Position = position,
               HasXrTiltAxes = hasXrTiltAxes
            })
            .CombineLatest(this.WhenAnyValue(x => x.ViewModel.TiltKinematicsEnabled), (state, enabled) =>
            {
               state.TiltKinematicsEnabled = enabled;
               return state;
            })
            .CombineLatest(this.WhenAnyValue(x => x.ViewModel.TiltKinematicsProfile), (state, profile) =>
            {
               state.TiltKinematicsProfile = profile;
               return state;
            })
            .CombineLatest(this.WhenAnyValue(x => x.ViewModel.MachineToRenderLinearScale), (state, scale) =>
            {
               state.MachineToRenderLinearScale = scale;
               return state;
            })
            .Sample(TimeSpan.FromMilliseconds(125))
            .Subscribe(state =>
            {
               renderDispatcher_.BeginInvoke(new Action(() =>
               {
                  if(IsRendererActive)
                  {
                     UpdateToolPosition(state);
                  }
               }), DispatcherPriority.Background);
            })
            .DisposeWith(disposables);

            // Toolpath coordinates depend on the tilt kinematics profile, so a profile change
            // forces a full rebuild of the current blocks.
            this.WhenAnyValue(x => x.ViewModel.TiltKinematicsProfile)
            .Skip(1)
            .Subscribe(_ =>
            {
               QueueRenderBlocks(ViewModel?.MotionBlocks, true);
            })
            .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel.UserBlockSelection)
            .ObserveOnDispatcher()
            .Subscribe(ApplyBlockSelection)
            .DisposeWith(disposables);

            // Any exception from the first queueing is caught here, so the DeactivateRenderer
            // disposable below is still registered for this activation.
            try
            {
               QueueRenderBlocks(ViewModel?.MotionBlocks);
            }
            catch
            {
            }

            Disposable.Create(DeactivateRenderer).DisposeWith(disposables);
         });
      }

      /// <summary>
      /// Volatile reads because RenderFeeds calls this through IsCurrentRender on a worker thread
      /// while the dispatcher may change either flag.
      /// </summary>
      private bool IsRendererActive => Volatile.Read(ref renderState_) == 1 && Volatile.Read(ref sceneInitialized_) == 1;

      private void RenderView_InitializeScene(object sender, EventArgs e)
      {
         // Scene initialisation and view activation can come in either order; this marks the scene
         // ready and calls ActivateScene, which does nothing unless activation has already set
         // state 1, so whichever happens second performs the setup.
         if(Volatile.Read(ref renderState_) == 2)
         {
            return;
         }
         Volatile.Write(ref sceneInitialized_, 1);
         ActivateScene();
      }

      private void ActivateScene()
      {
         // Resets navigation, fixes a front orthographic camera, builds the tool model, places it
         // at the current position when a view model exists, and forces a render of the current
         // blocks.
         if(!IsRendererActive)
         {
            return;
         }
         ConfigureMouseNavigation();

         renderView.SetView(viewType.Front);
         renderView.ActiveViewport.Camera.ProjectionMode = projectionType.Orthographic;
         LoadToolModel(ViewModel?.ActiveToolRenderProfile ?? NcToolRenderProfile.Default, ViewModel?.ActiveToolColorArgb ?? loadedToolColorArgb_, ViewModel?.ToolModelScale ?? loadedToolModelScale_);
         if(ViewModel != null)
         {
            UpdateToolPosition(new LiveToolRenderState
            {
               Position = ViewModel.ActiveToolPosition,
               HasXrTiltAxes = ViewModel.HasXrTiltAxes,
               TiltKinematicsEnabled = ViewModel.TiltKinematicsEnabled,
               TiltKinematicsProfile = ViewModel.TiltKinematicsProfile,
               MachineToRenderLinearScale = ViewModel.MachineToRenderLinearScale
            });
         }
         QueueRenderBlocks(ViewModel?.MotionBlocks, true);
      }

      private bool TryActivateRenderer()
      {
         // Compare-and-swap loop: state 2 refuses, state 1 is already active, and 0 is swapped to
         // 1; if another thread changed the state between the read and the swap, the loop reads
         // again.
         while(true)
         {
            int state = Volatile.Read(ref renderState_);
            if(state == 2)
            {
               return false;
            }
            if(state == 1 || Interlocked.CompareExchange(ref renderState_, 1, state) == state)
            {
               return true;
            }
         }
      }

      private void DeactivateRenderer()
      {
         // Navigation is reset first because ResetNavigation does nothing once the renderer is
         // inactive. The move is only from 1 to 0, so a shut-down state 2 stays, and the
         // generation bump makes pending builds discard themselves.
         ResetNavigation();
         if(navigationOwner_ != null)
         {
            navigationOwner_.Deactivated -= NavigationOwner_Deactivated;
         }
         navigationOwner_ = null;
         if(Interlocked.CompareExchange(ref renderState_, 0, 1) == 1)
         {
            Interlocked.Increment(ref renderGeneration_);
         }
      }

      private void BeginRenderShutdown()
      {
         // Like DeactivateRenderer, navigation is reset before the state changes; state 2 is then
         // set unconditionally and all render-view event handlers are removed, so nothing touches
         // the scene again.
         ResetNavigation();
         if(navigationOwner_ != null)
         {
            navigationOwner_.Deactivated -= NavigationOwner_Deactivated;
         }
         navigationOwner_ = null;
         Interlocked.Exchange(ref renderState_, 2);
         renderView.InitializeScene -= RenderView_InitializeScene;
         renderView.PreviewMouseDown -= RenderView_PreviewMouseDown;
         renderView.PreviewMouseUp -= RenderView_PreviewMouseUp;
         renderView.LostMouseCapture -= RenderView_LostMouseCapture;
         Interlocked.Increment(ref renderGeneration_);
         toolInvalidateQueued_ = false;
         popupRenderLayers.IsOpen = false;
         RemoveRenderLayerPopupOwnerHooks();
      }

      private void QueueRenderBlocks(List<NcCodeBlock> blocks, bool force = false)
      {
         // Takes a generation number, then posts to the dispatcher. A null list clears the scene;
         // otherwise layer settings are copied on the dispatcher, RenderFeeds runs on a worker
         // task, and its result is posted back to PublishRenderResult, which checks the generation
         // once more before showing it.
         if(!IsRendererActive)
         {
            return;
         }
         // Unforced calls with the list already shown are ignored; forced calls rebuild the same
         // list after settings such as traverse visibility or layers change.
         if(!force && blocks == renderedBlocks_)
         {
            return;
         }
         // Taken before posting, so a later call always holds a higher number and every earlier
         // build stops at its next generation check.
         int generation = Interlocked.Increment(ref renderGeneration_);
         if(blocks == null)
         {
            renderDispatcher_.BeginInvoke(
               new Action(() =>
               {
                  // Clearing is skipped when nothing is rendered yet, which avoids needless
                  // cleanup when the view model starts with no blocks.
                  if(!IsCurrentRender(generation) || renderedBlocks_ == null)
                  {
                     return;
                  }
                  CleanupOldFeeds();
                  renderedBlocks_ = null;
                  renderedFeedReferences_ = new List<RenderedFeedReference>();
               }),
               DispatcherPriority.Background);
         }
         else
         {
            renderDispatcher_.BeginInvoke(
               new Action(() =>
               {
                  if(!IsCurrentRender(generation))
                  {
                     return;
                  }
                  // Built here on the dispatcher before Task.Run because it reads and touches
                  // view-model layers; the worker only sees the copied snapshot.
                  List<RenderLayerSnapshot> renderLayers = BuildRenderLayerSnapshot(blocks);
                  NcTiltKinematicsProfile tiltKinematicsProfile = ViewModel?.TiltKinematicsProfile;
                  // The subdivision tolerance scales with the tool model scale; for example a
                  // scale of 0.5 gives 0.05 × 0.5 = 0.025.
                  double rotarySagittaTolerance = ROTARY_SAGITTA_TOLERANCE_MM * Math.Max(ViewModel?.ToolModelScale ?? 1.0, double.Epsilon);
                  Task.Run(() => RenderFeeds(generation, blocks, renderLayers, rotarySagittaTolerance, tiltKinematicsProfile))
                     .ContinueWith(
                        t =>
                        {
                           // A null result means RenderFeeds found itself superseded and already
                           // disposed its entities. A result for a renderer that went inactive is
                           // disposed here, since it will never be added to the scene.
                           if(t.Status == TaskStatus.RanToCompletion)
                           {
                              var result = t.Result;
                              if(result == null)
                              {
                                 return;
                              }
                              if(!IsRendererActive)
                              {
                                 DisposeRenderEntities(result.Entities);
                                 return;
                              }
                              renderDispatcher_.BeginInvoke(new Action(() =>
                              {
                                 PublishRenderResult(result);
                              }), DispatcherPriority.Background);
                           }
                           else if(t.IsFaulted)
                           {
                              // Reading Exception marks the task's exception as observed; the
                              // build result is simply dropped.
                              var ex = t.Exception;
                           }
                        }, TaskScheduler.Default);
               }), DispatcherPriority.Background);
         }
      }

      private bool IsCurrentRender(int generation)
      {
         // True only while the renderer is active and no newer render, deactivation or shutdown
         // has bumped the generation since this build started.
         return IsRendererActive && Volatile.Read(ref renderGeneration_) == generation;
      }

      private void PublishRenderResult(RenderBuildResult result)
      {
         // Stale results are disposed rather than shown. Otherwise old entities are disposed, the
         // toolpath block and its non-selectable reference are created once, the new entities are
         // added under the current B transformation, the view is refitted, and the selection is
         // re-applied, preferring the user's exact pick over the block selection.
         if(result == null)
         {
            return;
         }
         if(!IsCurrentRender(result.Generation))
         {
            DisposeRenderEntities(result.Entities);
            return;
         }
         CleanupOldFeeds();

         if(toolpathBlock_ == null)
         {
            toolpathBlock_ = new Block("toolpaths");
            renderView.Blocks.Add(toolpathBlock_);
            toolpathBlockRef_ = new BlockReference("toolpaths")
            {
               Selectable = false
            };
            renderView.Entities.Add(toolpathBlockRef_);
         }

         toolpathBlock_.Entities.AddRange(result.Entities);
         toolpathBlockRef_.Transformation = toolpathToMachine_;
         RefreshToolpathBlock();

         ZoomAndFitScreen();

         // Set only after the entities are in the scene, so QueueRenderBlocks' same-list check
         // never skips a list that has not actually been published.
         renderedBlocks_ = result.Blocks;
         renderedFeedReferences_ = result.References ?? new List<RenderedFeedReference>();
         ApplyBlockSelection(ViewModel?.UserSelection ?? ViewModel?.UserBlockSelection);
      }

      private void ApplyBlockSelection(NcSelection block)
      {
         // A null selection clears the highlight without notifying the view model. An existing
         // highlight is kept when the view model's user selection is already on the same block,
         // since that selection came from a click here.
         if(!IsRendererActive)
         {
            return;
         }
         if(block == null)
         {
            ClearSelection(false);
            return;
         }

         if(singleSelection_ != null)
         {
            // selected block changed: must be from the model
            if(ViewModel.UserSelection?.Block == block.Block)
            {
               return;
            }
            else
            {
               ClearSelection(false);
            }
         }

         // Prefers the piece whose feed matches and whose range contains the progress, falling
         // back to the block's first piece. For pieces [0, 0.5] and [0.5, 1], progress 0.7 finds
         // the second, while 0.5 finds the first because FirstOrDefault returns the earliest
         // match.
         var feedReference = renderedFeedReferences_.FirstOrDefault(x => x.Block == block.Block && x.Feed == block.Feed && block.Progress >= x.StartParameter && block.Progress <= x.EndParameter)
            ?? renderedFeedReferences_.FirstOrDefault(x => x.Block == block.Block);

         if(feedReference != null)
         {
            // Only the user's own pick carries a precise point and progress; a block-level
            // selection is highlighted from the start of the matched piece.
            if(block == ViewModel.UserSelection && block.XyzNearFeed != null)
            {
               AddSelectionOverlay(feedReference, block.XyzNearFeed.GetPoint3d(), block.Progress);
            }
            else
            {
               AddSelectionOverlay(feedReference);
            }
         }
         else
         {
            // No drawn piece exists for this block, for example when its layer is hidden, so the
            // selection is handed to the view model as the user selection without any highlight.
            ViewModel.UserSelection = block;
         }
      }

      private static void DisposeRenderEntities(IEnumerable<Entity> entities)
      {
         // Null lists and null items are skipped; used for stale build results and for entities
         // removed from the toolpath block.
         if(entities == null)
         {
            return;
         }
         foreach(var entity in entities)
         {
            entity?.Dispose();
         }
      }

      private void btnRenderLayers_Click(object sender, System.ComponentModel.HandledEventArgs e)
      {
         // Places the popup 8 pixels right of and below the cursor, converted from screen to
         // render-view coordinates, then toggles it.
         if(!IsRendererActive || ViewModel == null)
         {
            return;
         }
         popupRenderLayers.DataContext = ViewModel;
         var mousePosition = System.Windows.Forms.Cursor.Position;
         var screenPoint = renderView.PointFromScreen(new System.Windows.Point(mousePosition.X, mousePosition.Y));
         popupRenderLayers.HorizontalOffset = screenPoint.X + 8;
         popupRenderLayers.VerticalOffset = screenPoint.Y + 8;

         // When the owner's mouse-down on this button already closed the popup, this click would
         // toggle it straight back open; the flag swallows that one click instead.
         if(renderLayerPopupClosedByOwnerMouseDown_)
         {
            renderLayerPopupClosedByOwnerMouseDown_ = false;
            e.Handled = true;
            return;
         }

         popupRenderLayers.IsOpen = !popupRenderLayers.IsOpen;
         e.Handled = true;
      }

      private void popupRenderLayers_Opened(object sender, EventArgs e)
      {
         // Hooks the owner window once per opening, so clicks anywhere else in it, or the window
         // losing activation, close the popup.
         renderLayerPopupOwner_ = Window.GetWindow(this);
         if(renderLayerPopupOwner_ == null || renderLayerPopupOwnerHooked_)
            return;

         // handledEventsToo is true, so clicks that Velsadex or other controls already handled
         // still close the popup.
         renderLayerPopupOwner_.AddHandler(Mouse.PreviewMouseDownEvent, renderLayerPopupOwnerMouseDownHandler_, true);
         renderLayerPopupOwner_.Deactivated += renderLayerPopupOwnerDeactivatedHandler_;
         renderLayerPopupOwnerHooked_ = true;
      }

      private void popupRenderLayers_Closed(object sender, EventArgs e)
      {
         RemoveRenderLayerPopupOwnerHooks();
      }

      private void RenderLayerPopupOwner_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         // Clicks inside the popup's content leave it open. Any other click closes it and records
         // whether the click was on the layers button, for btnRenderLayers_Click to read.
         if(!popupRenderLayers.IsOpen)
            return;

         var source = e.OriginalSource as DependencyObject;
         if(IsDescendantOf(source, popupRenderLayers.Child))
            return;

         renderLayerPopupClosedByOwnerMouseDown_ = btnRenderLayers.IsMouseOver || IsDescendantOf(source, btnRenderLayers);
         popupRenderLayers.IsOpen = false;
      }

      private void RenderLayerPopupOwner_Deactivated(object sender, EventArgs e)
      {
         // No button click follows a deactivation, so the flag is cleared to avoid swallowing the
         // next real click.
         renderLayerPopupClosedByOwnerMouseDown_ = false;
         popupRenderLayers.IsOpen = false;
      }

      private void RemoveRenderLayerPopupOwnerHooks()
      {
         // Does nothing when no hooks are in place, so calling it from both shutdown and the
         // popup's Closed event is harmless.
         if(renderLayerPopupOwner_ == null || !renderLayerPopupOwnerHooked_)
            return;

         renderLayerPopupOwner_.RemoveHandler(Mouse.PreviewMouseDownEvent, renderLayerPopupOwnerMouseDownHandler_);
         renderLayerPopupOwner_.Deactivated -= renderLayerPopupOwnerDeactivatedHandler_;
         renderLayerPopupOwnerHooked_ = false;
         renderLayerPopupOwner_ = null;
      }

      private bool IsDescendantOf(DependencyObject child, DependencyObject parent)
      {
         // Walks up from child until it reaches parent or runs out of ancestors; a null child
         // returns false.
         while(child != null)
         {
            if(child == parent)
               return true;

            child = GetPopupEventParent(child);
         }

         return false;
      }

      private DependencyObject GetPopupEventParent(DependencyObject child)
      {
         // The logical parent comes first, since popup content and routed event sources may have
         // no visual link to the popup; VisualTreeHelper throws InvalidOperationException for
         // objects that are neither Visual nor Visual3D, which ends the walk here.
         var parent = LogicalTreeHelper.GetParent(child);
         if(parent != null)
            return parent;

         try
         {
            return System.Windows.Media.VisualTreeHelper.GetParent(child);
         }
         catch(InvalidOperationException)
         {
            return null;
         }
      }

      private void RenderLayerVisibilityChanged(object sender, RoutedEventArgs e)
      {
         ViewModel?.RefreshRenderLayers();
      }

      private void RenderLayerColor_Click(object sender, RoutedEventArgs e)
      {
         // Opening the modal colour dialog can deactivate the owner window, and that handler
         // closes the popup; if it was open before, it is reopened afterwards at Background
         // priority, provided the renderer is still active.
         var layer = (sender as FrameworkElement)?.DataContext as NcRenderLayerSettings;
         if(layer == null)
         {
            return;
         }

         bool wasOpen = popupRenderLayers.IsOpen;
         using(var dialog = new System.Windows.Forms.ColorDialog())
         {
            // Color.FromArgb and ToArgb round-trip the packed 32-bit ARGB value stored on the
            // layer, alpha included.
            dialog.Color = Color.FromArgb(layer.ColorArgb);
            dialog.FullOpen = true;
            if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               layer.ColorArgb = dialog.Color.ToArgb();
               ViewModel?.RefreshRenderLayers();
            }
         }

         if(wasOpen)
         {
            renderDispatcher_.BeginInvoke(new Action(() =>
            {
               if(!IsRendererActive || ViewModel == null)
               {
                  return;
               }
               popupRenderLayers.DataContext = ViewModel;
               popupRenderLayers.IsOpen = true;
            }), DispatcherPriority.Background);
         }
      }

      /// <summary>
      /// A full turn in radians; arc intervals and plane angles are normalised with it.
      /// </summary>
      private static readonly double M_2_PI = 2 * Math.PI;

      private void CheckAndDo(Action action, Dispatcher dispatcher)
      {
         // Dispatcher.Invoke is synchronous, so the caller waits until the action has run on the
         // target thread.
         if(!dispatcher.CheckAccess())
         {
            dispatcher.Invoke(action);
         }
         else
         {
            action();
         }
      }

      private void ZoomAndFitScreen()
      {
         // Each publish returns to the front view and fits the whole scene; a failing ZoomFit is
         // ignored so the repaint still happens.
         renderView.SetView(viewType.Front);
         try
         {
            renderView.ZoomFit();
         }
         catch
         {
         }
         renderView.Invalidate();
      }

      private void CleanupOldFeeds()
      {
         // Disposes every entity in the toolpath block, including any highlight overlay, so
         // singleSelection_ is dropped here rather than through ClearSelection, whose Remove calls
         // would find nothing left.
         if(toolpathBlock_ != null)
         {
            DisposeRenderEntities(toolpathBlock_.Entities);
            toolpathBlock_.Entities.Clear();
            RefreshToolpathBlock();
         }
         renderView.Invalidate();

         renderedFeedReferences_.Clear();
         singleSelection_ = null;
      }

      private void RefreshToolpathBlock()
      {
         // Marks the toolpath reference for a recompile, regenerates the scene, then refreshes the
         // block bounds and clipping planes so newly added or removed geometry is neither clipped
         // nor left with stale bounds.
         if(toolpathBlockRef_ == null)
         {
            return;
         }
         toolpathBlockRef_.RegenMode = regenType.RegenAndCompile;
         renderView.Entities.Regen(null);
         toolpathBlockRef_.UpdateBoundingBox(new TraversalParams(renderView.Blocks, null));
         RefreshSceneClipping();
      }

      private void RefreshSceneClipping()
      {
         // Recomputes the scene bounds and near/far planes; when inactive it does nothing, leaving
         // the control untouched after shutdown.
         if(!IsRendererActive)
         {
            return;
         }
         renderView.UpdateBoundingBox();
         renderView.AdjustNearAndFarPlanes();
      }

      private void LoadToolModel(NcToolRenderProfile profile, int colorArgb, double modelScale)
      {
         // Rebuilds the tool block from the profile's STL model, an optional probe stylus and an
         // origin marker, then regenerates the scene. Non-positive scales fall back to 1.0. If
         // anything throws, the recorded profile, path, colour and scale keep their previous
         // values.
         if(!IsRendererActive)
         {
            return;
         }
         profile = profile ?? NcToolRenderProfile.Default;
         string stlPath = profile.ModelPath;
         if(modelScale <= 0)
         {
            modelScale = 1.0;
         }
         // Same profile and a scale within 1e-6 only recolours the tool, which avoids re-reading
         // the STL file on every colour or scale notification.
         if(toolBlockRef_ != null && profile.IsSameAs(loadedToolRenderProfile_) && Math.Abs(loadedToolModelScale_ - modelScale) < 1e-6)
         {
            ApplyToolColor(colorArgb);
            return;
         }

         try
         {
            if(toolBlock_ == null)
            {
               toolBlock_ = new Block("tool");
               renderView.Blocks.Add(toolBlock_);
            }
            else
            {
               toolBlock_.Entities.Clear();
            }

            if(!string.IsNullOrWhiteSpace(stlPath))
            {
               // The STL file is read synchronously on the render dispatcher.
               var reader = new ReadSTL(stlPath);
               reader.DoWork();
               if(reader.Entities != null && reader.Entities.Length > 0)
               {
                  // Correction is applied before scaling, so the scale acts about the
                  // already-corrected origin; a model spanning X 10..20, Y 0..4 with lowest Z 5 is
                  // moved by (-15, -2, -5), and scale 2 then keeps it centred with its lowest
                  // point at Z 0.
                  var modelCorrection = GetToolModelOriginCorrection(reader.Entities);
                  foreach(var entity in reader.Entities)
                  {
                     entity.TransformBy(modelCorrection);
                     entity.Scale(modelScale);
                     ConfigureToolEntity(entity, GetToolModelColor(colorArgb));
                     toolBlock_.Entities.Add(entity);
                  }
               }
            }
            if(profile.RenderProbeStylus)
            {
               AddProbeStylus(profile, modelScale, colorArgb);
            }
            // A size-5 marker at the tool origin, added whether or not a model or stylus exists;
            // ApplyToolColor leaves its colour alone.
            toolBlock_.Entities.Add(new E3d.Point(0, 0, 0, 5) { Selectable = false });

            if(toolBlockRef_ == null)
            {
               toolBlockRef_ = new BlockReference("tool");
               renderView.Entities.Add(toolBlockRef_);
            }

            loadedToolModelPath_ = stlPath;
            loadedToolRenderProfile_ = profile;
            loadedToolColorArgb_ = colorArgb;
            loadedToolModelScale_ = modelScale;
            toolBlockRef_.RegenMode = regenType.RegenAndCompile;
            renderView.Entities.Regen(null);
            toolBlockRef_.UpdateBoundingBox(new TraversalParams(renderView.Blocks, null));
            RefreshSceneClipping();
            renderView.Invalidate();
         }
         catch
         {
         }
      }

      private static Translation GetToolModelOriginCorrection(Entity[] entities)
      {
         // Union of the entities' bounding boxes; only min Z and the X/Y extents are needed,
         // because the result centres X and Y on the origin and drops the lowest point to Z 0.
         // Entities with no box are skipped, and if none has one the translation is zero.
         var min = new Point3D(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
         var max = new Point3D(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);
         foreach(var entity in entities)
         {
            entity.RegenMode = regenType.RegenAndCompile;
            entity.UpdateBoundingBox(null);
            if(entity.BoxMin == null || entity.BoxMax == null)
            {
               continue;
            }
            min.X = Math.Min(min.X, entity.BoxMin.X);
            min.Y = Math.Min(min.Y, entity.BoxMin.Y);
            min.Z = Math.Min(min.Z, entity.BoxMin.Z);
            max.X = Math.Max(max.X, entity.BoxMax.X);
            max.Y = Math.Max(max.Y, entity.BoxMax.Y);
         }

         if(double.IsInfinity(min.X) || double.IsInfinity(min.Y) || double.IsInfinity(min.Z) || double.IsInfinity(max.X) || double.IsInfinity(max.Y))
         {
            return new Translation(0, 0, 0);
         }

         return new Translation(-((min.X + max.X) / 2.0), -((min.Y + max.Y) / 2.0), -min.Z);
      }

      private void AddProbeStylus(NcToolRenderProfile profile, double modelScale, int colorArgb)
      {
         // Ball centred at the origin with the shaft rising from its top; ball radius 1, shaft
         // length 10 and scale 2 give a ball of radius 2 and a shaft from Z 2 to Z 22.
         double ballRadius = profile.StylusBallRadiusMm * modelScale;
         double shaftRadius = profile.StylusShaftRadiusMm * modelScale;
         double shaftStartZ = ballRadius;
         double shaftEndZ = shaftStartZ + profile.StylusShaftLengthMm * modelScale;
         Color color = GetToolModelColor(colorArgb);

         var ball = Mesh.CreateSphere(ballRadius, 32, 16);
         ConfigureToolEntity(ball, color);
         toolBlock_.Entities.Add(ball);

         var shaft = Mesh.CreateCylinder(shaftRadius, new Point3D(0, 0, shaftStartZ), new Point3D(0, 0, shaftEndZ), 24);
         ConfigureToolEntity(shaft, color);
         toolBlock_.Entities.Add(shaft);
      }

      private static void ConfigureToolEntity(Entity entity, Color color)
      {
         // byEntity makes the entity's own colour win over layer or block colours, and
         // non-selectable keeps the tool out of picking.
         entity.Color = color;
         entity.ColorMethod = colorMethodType.byEntity;
         entity.Selectable = false;
      }

      private void ApplyToolColor(int colorArgb)
      {
         // Skips when no tool exists or the colour is the one already applied. Origin marker
         // points are skipped, so only model and stylus entities change colour.
         if(toolBlock_ == null || loadedToolColorArgb_ == colorArgb)
         {
            return;
         }

         Color color = GetToolModelColor(colorArgb);
         foreach(var entity in toolBlock_.Entities)
         {
            if(entity is E3d.Point)
            {
               continue;
            }
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
         }
         loadedToolColorArgb_ = colorArgb;
         renderView.Invalidate();
      }

      private static Color GetToolModelColor(int colorArgb)
      {
         // Keeps the red, green and blue of the chosen colour and replaces its alpha with
         // TOOL_MODEL_ALPHA.
         Color color = Color.FromArgb(colorArgb);
         return Color.FromArgb(TOOL_MODEL_ALPHA, color.R, color.G, color.B);
      }

      private List<RenderLayerSnapshot> BuildRenderLayerSnapshot(List<NcCodeBlock> blocks)
      {
         // Runs on the dispatcher. The layer lookups for every feed, and for the attachment of
         // every traverse, run before RenderLayers is read; their return values are discarded.
         // Layers with empty keys are dropped, and with duplicate keys only the first counts.
         if(ViewModel == null)
         {
            return new List<RenderLayerSnapshot>();
         }

         foreach(var block in blocks)
         {
            foreach(var feed in block.MotionHistory)
            {
               ViewModel.GetRenderLayer(feed);
               if(feed is NcStraightTraverse)
               {
                  ViewModel.GetAttachmentRenderLayer(feed.AttachmentNumber);
               }
            }
         }

         return ViewModel.RenderLayers
            .Where(x => x != null && !string.IsNullOrWhiteSpace(x.Key))
            .GroupBy(x => x.Key)
            .Select(x => x.First())
            .Select(x => new RenderLayerSnapshot
            {
               Key = x.Key,
               IsVisible = x.IsVisible,
               ColorArgb = x.ColorArgb
            })
            .ToList();
      }

      private RenderBuildResult RenderFeeds(int generation, List<NcCodeBlock> blocks, List<RenderLayerSnapshot> renderLayers, double rotarySagittaTolerance, NcTiltKinematicsProfile tiltKinematicsProfile)
      {
         // Runs on a worker thread. Converts every feed to toolpath-space points, groups straight
         // and arc motions by a composite layer key into one Toolpath per key, adds GPIO feeds as
         // point entities, and records a reference for each drawn piece. The generation is checked
         // per block and per layer group, and entities built so far are disposed when superseded.
         if(blocks == null)
         {
            return null;
         }

         var entities = new List<Entity>();
         var references = new List<RenderedFeedReference>();
         var layerMotions = new Dictionary<string, List<Motion>>();
         var layerColors = new Dictionary<string, int>();
         var visibleRenderLayers = (renderLayers ?? new List<RenderLayerSnapshot>())
            .Where(x => x != null && !string.IsNullOrWhiteSpace(x.Key))
            .GroupBy(x => x.Key)
            .ToDictionary(x => x.Key, x => x.First());
         Point3D startPoint = null;
         bool? previousFeedTiltKinematicsEnabled = null;

         foreach(var block in blocks)
         {
            if(!IsCurrentRender(generation))
            {
               DisposeRenderEntities(entities);
               return null;
            }
            foreach(var feed in block.MotionHistory)
            {
               // When tilt kinematics switches on or off between feeds, the start position is
               // rebased from the previous mode into this feed's mode before use.
               var feedStartPosition = feed.StartPosition;
               if(previousFeedTiltKinematicsEnabled.HasValue && previousFeedTiltKinematicsEnabled.Value != feed.TiltKinematicsEnabled)
               {
                  feedStartPosition = NcRenderPositionTransform.RebaseForKinematicsSwitch(
                     feed.StartPosition,
                     previousFeedTiltKinematicsEnabled.Value,
                     feed.TiltKinematicsEnabled,
                     tiltKinematicsProfile,
                     feed.MachineToProgramLinearScale);
               }
               // Every feed after the first starts at the previous feed's transformed end point,
               // so consecutive drawn segments join even when a feed's recorded start differs
               // slightly.
               var startPt = startPoint ?? E3dExtensions.GetPoint3d(NcRenderPositionTransform.Transform(
                  feedStartPosition,
                  rotaryInverted_,
                  feed.TiltKinematicsEnabled,
                  tiltKinematicsProfile,
                  feed.MachineToProgramLinearScale));
               var endPt = E3dExtensions.GetPoint3d(NcRenderPositionTransform.Transform(
                  feed.EndPosition,
                  rotaryInverted_,
                  feed.TiltKinematicsEnabled,
                  tiltKinematicsProfile,
                  feed.MachineToProgramLinearScale));
               string layerKey = GetRenderLayerKey(feed);
               string colorLayerKey = GetRenderColorLayerKey(feed);
               RenderLayerSnapshot layer;
               // Feeds on missing or hidden layers are not drawn, but the start point and
               // kinematics mode still advance, so the next visible feed starts where this one
               // ended.
               if(!visibleRenderLayers.TryGetValue(layerKey, out layer) || !layer.IsVisible)
               {
                  startPoint = endPt;
                  previousFeedTiltKinematicsEnabled = feed.TiltKinematicsEnabled;
                  continue;
               }
               if(feed is NcStraightFeed || feed is NcStraightTraverse)
               {
                  // Traverses sit on the rapid layer but take their colour from their attachment's
                  // layer when one exists, otherwise from the rapid layer; other feeds use their
                  // attachment layer for both parts of the key.
                  var compositeLayerKey = layerKey + "|" + colorLayerKey;
                  RenderLayerSnapshot colorLayer;
                  layerColors[compositeLayerKey] = visibleRenderLayers.TryGetValue(colorLayerKey, out colorLayer) ? colorLayer.ColorArgb : layer.ColorArgb;
                  // G00 moves are drawn as rapid motion, all other straight feeds as linear.
                  var feedMotionType = (feed.FeedCode == GCode.G00) ? motionType.Rapid : motionType.Linear;
                  // Splits the move so each piece stays within the sagitta tolerance after the
                  // rotary transform; points carry progress parameters, for example 0, 0.5 and 1
                  // giving two pieces covering [0, 0.5] and [0.5, 1]. The first point is replaced
                  // by startPt, and fewer than two points draw nothing.
                  var points = NcRotaryLineSubdivision.Subdivide(
                     feedStartPosition,
                     feed.EndPosition,
                     p => NcRenderPositionTransform.Transform(p, rotaryInverted_, feed.TiltKinematicsEnabled, tiltKinematicsProfile, feed.MachineToProgramLinearScale),
                     rotarySagittaTolerance);
                  var segmentStart = startPt;
                  for(int i = 1; i < points.Count; i++)
                  {
                     var segmentEnd = points[i].TransformedPosition.GetPoint3d();
                     GetLayerMotions(layerMotions, compositeLayerKey).Add(
                        new LinearMotion(segmentStart, segmentEnd, feedMotionType, 0, 0, block.LineNumber.ToString())
                     );
                     references.Add(new RenderedFeedReference
                     {
                        Block = block,
                        Feed = feed,
                        Start = segmentStart,
                        End = segmentEnd,
                        StartParameter = points[i - 1].Parameter,
                        EndParameter = points[i].Parameter
                     });
                     segmentStart = segmentEnd;
                  }
               }
               else if(feed is NcArcFeed arcFeed)
               {
                  var compositeLayerKey = layerKey + "|" + colorLayerKey;
                  RenderLayerSnapshot colorLayer;
                  layerColors[compositeLayerKey] = visibleRenderLayers.TryGetValue(colorLayerKey, out colorLayer) ? colorLayer.ColorArgb : layer.ColorArgb;
                  // The arc centre goes through the same position transform as the end points, so
                  // the plane and the angular interval are measured in toolpath space.
                  var arcCenter = E3dExtensions.GetPoint3d(NcRenderPositionTransform.Transform(arcFeed.CenterPosition, rotaryInverted_, arcFeed.TiltKinematicsEnabled, tiltKinematicsProfile, arcFeed.MachineToProgramLinearScale));

                  var arcMotionType = (arcFeed.Direction == NcArcDirection.Clockwise) ? motionType.CW : motionType.CCW;
                  GetLayerMotions(layerMotions, compositeLayerKey).Add(
                     new CircularMotion(
                        GetToolpathArcPlane(arcFeed.Plane, arcCenter),
                        arcFeed.Radius,
                        GetToolpathArcInterval(arcFeed, startPt, endPt, arcCenter),
                        arcMotionType,
                        0, 0, block.LineNumber.ToString())
                  );
                  // An arc is one piece covering the whole 0..1 range; picking computes the
                  // position along it instead.
                  references.Add(new RenderedFeedReference
                  {
                     Block = block,
                     Feed = feed,
                     Start = startPt,
                     End = endPt,
                     StartParameter = 0,
                     EndParameter = 1
                  });
               }
               else if(feed is NcGpioFeed gpioFeed)
               {
                  // GPIO events are drawn as single points in their layer colour, outside any
                  // Toolpath, and carry their block and feed as entity data.
                  entities.Add(new E3d.Point(startPt)
                  {
                     EntityData = new EntityDataWrapper(block, gpioFeed),
                     ColorMethod = colorMethodType.byEntity,
                     Color = Color.FromArgb(layer.ColorArgb)
                  });
                  references.Add(new RenderedFeedReference
                  {
                     Block = block,
                     Feed = feed,
                     Start = startPt,
                     End = endPt,
                     StartParameter = 0,
                     EndParameter = 1
                  });
               }

               // prepare startpoint for the next feed
               startPoint = endPt;
               previousFeedTiltKinematicsEnabled = feed.TiltKinematicsEnabled;
            }
         }

         // One Toolpath entity per composite key, with rapid and feed colour the same; a key
         // without a recorded colour falls back to the default value here.
         foreach(var keyValue in layerMotions)
         {
            if(!IsCurrentRender(generation))
            {
               DisposeRenderEntities(entities);
               return null;
            }
            if(keyValue.Value.Count == 0)
            {
               continue;
            }
            int colorArgb;
            var color = Color.FromArgb(layerColors.TryGetValue(keyValue.Key, out colorArgb) ? colorArgb : unchecked((int)0xFF000000));
            var toolpath = new Toolpath(keyValue.Value)
            {
               Selectable = false,
               ColorMethod = colorMethodType.byEntity,
               Color = color,
               RapidColor = color,
               ShowPoints = false,
            };
            entities.Add(toolpath);
         }
         return new RenderBuildResult
         {
            Generation = generation,
            Blocks = blocks,
            Entities = entities,
            References = references
         };
      }

      private static string GetRenderLayerKey(NcFeed feed)
      {
         // All traverses share the rapid layer; every other feed goes to its attachment's layer,
         // attachment 0 for a null feed.
         if(feed is NcStraightTraverse)
         {
            return "rapid";
         }
         return NcRenderLayerKeys.Attachment(feed?.AttachmentNumber ?? 0);
      }

      private static string GetRenderColorLayerKey(NcFeed feed)
      {
         // Only traverses differ: they are coloured by their attachment's layer while being
         // switched on and off through the rapid layer.
         if(feed is NcStraightTraverse)
         {
            return NcRenderLayerKeys.Attachment(feed.AttachmentNumber);
         }
         return GetRenderLayerKey(feed);
      }

      private static List<Motion> GetLayerMotions(Dictionary<string, List<Motion>> layerMotions, string layerKey)
      {
         // Returns the list for the key, creating and storing an empty one the first time the key
         // appears.
         List<Motion> motions;
         if(layerMotions.TryGetValue(layerKey, out motions))
         {
            return motions;
         }
         motions = new List<Motion>();
         layerMotions.Add(layerKey, motions);
         return motions;
      }

      private Position TransformFeedPosition(Position position, NcFeed feed)
      {
         // UI-thread counterpart of the worker's transform, used by picking and highlighting; it
         // reads the view model's current tilt profile, and a null feed means tilt off and scale
         // 1.0.
         return NcRenderPositionTransform.Transform(
            position,
            rotaryInverted_,
            feed?.TiltKinematicsEnabled == true,
            ViewModel?.TiltKinematicsProfile,
            feed?.MachineToProgramLinearScale ?? 1.0);
      }

      private void UpdateToolPosition(LiveToolRenderState state)
      {
         // Places the tool reference from the full position and kinematics, rebuilds both toolpath
         // transforms from B, and re-applies the toolpath transformation only when B or the
         // inversion changed, which avoids recompiling a large toolpath on every linear move.
         if(!IsRendererActive || toolBlockRef_ == null || state == null)
         {
            return;
         }
         double[,] toolTransformation = NcRenderPositionTransform.GetToolTransformation(
            state.Position,
            state.HasXrTiltAxes,
            state.TiltKinematicsEnabled,
            state.TiltKinematicsProfile,
            state.MachineToRenderLinearScale);
         toolBlockRef_.Transformation = new Transformation(toolTransformation);
         toolBlockRef_.RegenMode = regenType.RegenAndCompile;

         toolpathToMachine_ = new Transformation(NcRenderPositionTransform.GetToolpathTransformation(state.Position.B, rotaryInverted_));
         machineToToolpath_ = new Transformation(NcRenderPositionTransform.GetToolpathTransformation(-state.Position.B, rotaryInverted_));

         if(toolpathBlockRef_ != null &&
            (!renderedPartAngle_.Equals(state.Position.B) // check for deviation
            || renderedPartInverted_ != rotaryInverted_))
         {
            toolpathBlockRef_.Transformation = toolpathToMachine_;
            toolpathBlockRef_.RegenMode = regenType.RegenAndCompile;
            renderedPartAngle_ = state.Position.B; // save for next check
            renderedPartInverted_ = rotaryInverted_;
         }

         renderView.Entities.Regen(null);
         RefreshSceneClipping();
         RequestToolInvalidate();
      }

      private void RequestToolInvalidate()
      {
         // Small scenes repaint at once. Large ones repaint at most once per window; inside a
         // window a single idle-priority callback is queued, and it repaints only if the window
         // has passed by then, otherwise it returns and the next position update requests again.
         if(!IsRendererActive)
         {
            return;
         }
         if((toolpathBlock_?.Entities.Count ?? 0) < LARGE_SCENE_ENTITY_COUNT)
         {
            renderView.Invalidate();
            return;
         }

         if(toolInvalidateWindow_.ElapsedMilliseconds >= LARGE_SCENE_TOOL_INVALIDATE_MS)
         {
            toolInvalidateWindow_.Restart();
            renderView.Invalidate();
            return;
         }

         if(toolInvalidateQueued_)
         {
            return;
         }

         toolInvalidateQueued_ = true;
         renderDispatcher_.BeginInvoke(new Action(() =>
         {
            toolInvalidateQueued_ = false;
            if(!IsRendererActive)
            {
               return;
            }
            if(toolInvalidateWindow_.ElapsedMilliseconds < LARGE_SCENE_TOOL_INVALIDATE_MS)
            {
               return;
            }
            toolInvalidateWindow_.Restart();
            renderView.Invalidate();
         }), DispatcherPriority.ApplicationIdle);
      }

      private void AddSelectionOverlay(RenderedFeedReference reference)
      {
         // Without a pick point, the highlight and its marker sit at the piece's start with the
         // piece's start progress.
         AddSelectionOverlay(reference, reference?.Start, reference?.StartParameter ?? 0);
      }

      private void AddSelectionOverlay(RenderedFeedReference reference, Point3D selectedPoint, double progress)
      {
         // Replaces any previous highlight with an arc, line or point for the piece plus a size-5
         // marker at the selected point, both added to the toolpath block so they follow the B
         // rotation, then reports the selection back to the view model.
         if(reference == null)
            return;

         ClearSelection(false);

         var highlightEntities = new List<Entity>();
         Entity selectedEntity;
         if(reference.Feed is NcArcFeed arcFeed)
         {
            var arcCenter = E3dExtensions.GetPoint3d(TransformFeedPosition(arcFeed.CenterPosition, arcFeed));
            selectedEntity = new E3d.Arc(arcFeed.Plane.GetEyePlane(), arcCenter, arcFeed.Radius, reference.Start, reference.End, arcFeed.Turn < 0);
         }
         else if(reference.Start.ValueEquals(reference.End))
         {
            selectedEntity = new E3d.Point(reference.Start);
         }
         else
         {
            selectedEntity = new Line(reference.Start, reference.End);
         }

         selectedEntity.EntityData = new EntityDataWrapper(reference.Block, reference.Feed);
         selectedEntity.ColorMethod = colorMethodType.byEntity;
         selectedEntity.Color = Color.LimeGreen;
         selectedEntity.LineWeightMethod = colorMethodType.byEntity;
         selectedEntity.LineWeight = 2.0f;
         selectedEntity.Selected = true;
         highlightEntities.Add(selectedEntity);
         highlightEntities.Add(new E3d.Point(selectedPoint.X, selectedPoint.Y, selectedPoint.Z, 5));

         toolpathBlock_.Entities.AddRange(highlightEntities);
         RefreshToolpathBlock();

         singleSelection_ = new SingleSelectionWrapper
         {
            Entity = selectedEntity,
            HighlightEntities = highlightEntities,
            FeedCompletionParameter = progress
         };

         // update VM -> highlight
         ViewModel.UserSelection = new NcSelection(reference.Block, reference.Feed, selectedPoint.GetPosition(), progress);

         renderView.Invalidate();
      }

      private bool TryPickBatchedFeed(System.Drawing.Point mousePosition, out RenderedFeedReference reference, out Point3D closestPoint, out double progress)
      {
         // Casts a ray through the mouse between the camera's near and far planes, moves it into
         // toolpath space, finds each piece's closest point to it, projects that point back to the
         // screen, and lets NcScreenPick decide which candidate wins.
         reference = null;
         closestPoint = null;
         progress = 0;

         if(renderedFeedReferences_ == null || renderedFeedReferences_.Count == 0)
         {
            return false;
         }

         Point3D nearPoint;
         Point3D farPoint;
         if(!renderView.ScreenToPlane(mousePosition, renderView.ActiveViewport.Camera.NearPlane, out nearPoint) ||
            !renderView.ScreenToPlane(mousePosition, renderView.ActiveViewport.Camera.FarPlane, out farPoint))
         {
            return false;
         }

         // The ray is moved into toolpath space so it can be compared directly with references,
         // which are stored in toolpath coordinates.
         var screenLine = new Line(machineToToolpath_ * nearPoint, machineToToolpath_ * farPoint);
         if((screenLine.EndPoint - screenLine.StartPoint).AsVector.Length == 0)
         {
            return false;
         }

         var pick = new NcScreenPick(mousePosition.X, mousePosition.Y, renderView.Size.Height);
         RenderedFeedReference bestReference = null;
         Point3D bestClosestPoint = null;
         double bestProgress = 0;
         foreach(var candidate in renderedFeedReferences_)
         {
            if(candidate?.Start == null || candidate.End == null)
            {
               continue;
            }

            ClosestPointWrapper closest;
            if(candidate.Feed is NcArcFeed arcFeed)
            {
               var center = E3dExtensions.GetPoint3d(TransformFeedPosition(arcFeed.CenterPosition, arcFeed));
               var arc = new E3d.Arc(arcFeed.Plane.GetEyePlane(), center, arcFeed.Radius, candidate.Start, candidate.End, arcFeed.Turn < 0)
               {
                  EntityData = new EntityDataWrapper(candidate.Block, candidate.Feed)
               };
               // The arc plane is taken into machine space to intersect it with the mouse ray, and
               // the hit point is brought back with machineToToolpath_ before projecting onto the
               // arc.
               var toolpathPlane = new Plane(toolpathToMachine_ * arc.Plane.Origin, toolpathToMachine_ * arc.Plane.AxisX, toolpathToMachine_ * arc.Plane.AxisY);
               Point3D nearArcPoint;
               if(!renderView.ScreenToPlane(mousePosition, toolpathPlane, out nearArcPoint))
               {
                  continue;
               }
               closest = GetClosestPoint(arc, machineToToolpath_ * nearArcPoint);
            }
            else if(candidate.Feed is NcStraightFeed || candidate.Feed is NcStraightTraverse)
            {
               if(candidate.Start.ValueEquals(candidate.End))
               {
                  closest = new ClosestPointWrapper(candidate.Start, 0);
               }
               else
               {
                  var line = new Line(candidate.Start, candidate.End)
                  {
                     EntityData = new EntityDataWrapper(candidate.Block, candidate.Feed)
                  };
                  closest = GetClosestPoint(line, screenLine);
               }
            }
            else if(candidate.Feed is NcGpioFeed)
            {
               closest = new ClosestPointWrapper(candidate.Start, 0);
            }
            else
            {
               continue;
            }

            var screenPoint = renderView.WorldToScreen(toolpathToMachine_ * closest.Point);
            if(pick.TryConsider(screenPoint.X, screenPoint.Y, screenPoint.Z))
            {
               bestReference = candidate;
               bestClosestPoint = closest.Point;
               // Maps the local parameter into the feed's range; a piece covering [0.5, 1] hit at
               // local 0.4 gives 0.5 + 0.4 × 0.5 = 0.7.
               bestProgress = candidate.StartParameter + (closest.Parameter * (candidate.EndParameter - candidate.StartParameter));
            }
         }

         if(bestReference == null)
         {
            return false;
         }

         reference = bestReference;
         closestPoint = bestClosestPoint;
         progress = bestProgress;
         return true;
      }

      private Plane GetToolpathArcPlane(NcInterpPlane plane, Point3D center)
      {
         // Rotary variants use the same plane as their base plane; the plane is centred on the arc
         // centre.
         switch(plane)
         {
            case NcInterpPlane.XY:
            case NcInterpPlane.XYRotary:
               return new Plane(center, Vector3D.AxisX, Vector3D.AxisY);
            case NcInterpPlane.ZX:
            case NcInterpPlane.ZXRotary:
               return new Plane(center, Vector3D.AxisX, Vector3D.AxisZ);
            case NcInterpPlane.YZ:
            case NcInterpPlane.YZRotary:
               return new Plane(center, Vector3D.AxisY, Vector3D.AxisZ);
         }
         throw new ArgumentOutOfRangeException(nameof(plane));
      }

      private Interval GetToolpathArcInterval(NcArcFeed arcFeed, Point3D start, Point3D end, Point3D center)
      {
         // Start and end angles lie in [0, 2π). Clockwise arcs decrease and counter-clockwise ones
         // increase, so the end is pushed one turn when it lies on the wrong side, and each extra
         // turn adds another 2π. Counter-clockwise from 4.712 to 1.571 becomes 4.712..7.854, a
         // half turn; a full clockwise circle with equal angles becomes start..start-2π.
         var startAngle = GetAngleInPlane(arcFeed.Plane, start, center);
         var endAngle = GetAngleInPlane(arcFeed.Plane, end, center);
         int turnCount = Math.Max(1, Math.Abs(arcFeed.Turn));

         if(arcFeed.Direction == NcArcDirection.Clockwise)
         {
            if(endAngle >= startAngle)
            {
               endAngle -= M_2_PI;
            }
            endAngle -= (turnCount - 1) * M_2_PI;
         }
         else
         {
            if(endAngle <= startAngle)
            {
               endAngle += M_2_PI;
            }
            endAngle += (turnCount - 1) * M_2_PI;
         }

         return new Interval(startAngle, endAngle);
      }

      private double GetAngleInPlane(NcInterpPlane plane, Point3D point, Point3D center)
      {
         // Measures the angle of point about center within the interpolation plane and returns it
         // in [0, 2π) instead of Atan2's (-π, π].
         double angle = 0;
         if(plane == NcInterpPlane.XY || plane == NcInterpPlane.XYRotary)
         {
            angle = Math.Atan2(point.Y - center.Y, point.X - center.X);
         }
         else if(plane == NcInterpPlane.ZX || plane == NcInterpPlane.ZXRotary)
         {
            angle = Math.Atan2(point.Z - center.Z, point.X - center.X);
         }
         else if(plane == NcInterpPlane.YZ || plane == NcInterpPlane.YZRotary)
         {
            angle = Math.Atan2(point.Z - center.Z, point.Y - center.Y);
         }
         else
         {
            throw new ArgumentOutOfRangeException(nameof(plane));
         }
         return angle < 0 ? angle + M_2_PI : angle;
      }

      /// <summary> return mouse navigation to defaults so that the user can rotate, pan, zoom with the middle mouse button </summary>
      private void ConfigureMouseNavigation()
      {
         // Middle drag rotates, Control+middle pans and Shift+middle zooms in every viewport,
         // leaving the left button free for picking.
         foreach(var viewport in renderView.Viewports)
         {
            viewport.Rotate.MouseButton = new devDept.Velsadex.MouseButton(mouseButtonsZPR.Middle);
            viewport.Pan.MouseButton = new devDept.Velsadex.MouseButton(mouseButtonsZPR.Middle, modifierKeys.Control);
            viewport.Zoom.MouseButton = new devDept.Velsadex.MouseButton(mouseButtonsZPR.Middle, modifierKeys.Shift);
            viewport.Rotate.Enabled = viewport.Pan.Enabled =
            viewport.Zoom.Enabled = true;
         }
         ResetNavigation();

         // Deactivated is hooked only on the current owner window, and moved when the control ends
         // up in a different window, so a switch to another window cancels any navigation in
         // progress.
         var owner = Window.GetWindow(this);
         if(owner != navigationOwner_)
         {
            if(navigationOwner_ != null)
            {
               navigationOwner_.Deactivated -= NavigationOwner_Deactivated;
            }
            navigationOwner_ = owner;
            if(navigationOwner_ != null)
            {
               navigationOwner_.Deactivated += NavigationOwner_Deactivated;
            }
         }
      }

      private void ResetNavigation()
      {
         // Cancels any rotate, pan or zoom the control still considers active; when the renderer
         // is inactive it does nothing.
         if(!IsRendererActive)
         {
            return;
         }
         renderView.CancelNavigation();
      }

      private void NavigationOwner_Deactivated(object sender, EventArgs e)
      {
         ResetNavigation();
      }

      private void RenderView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         // A new middle press first cancels any navigation left over from a press whose release
         // was missed.
         if(e.ChangedButton == System.Windows.Input.MouseButton.Middle)
         {
            ResetNavigation();
         }
      }

      private void RenderView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
      {
         if(e.ChangedButton == System.Windows.Input.MouseButton.Middle)
         {
            // Deferred so Velsadex handles the button-up first; navigation is reset only if the
            // middle button really is released.
            renderDispatcher_.BeginInvoke(new Action(() =>
            {
               if(Mouse.MiddleButton == MouseButtonState.Released)
               {
                  ResetNavigation();
               }
            }), DispatcherPriority.Input);
         }
      }

      private void RenderView_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
      {
         // Losing capture without the middle button held (for example, on a focus change) would
         // otherwise leave Velsadex stuck in rotate/pan mode.
         if(e.MiddleButton != MouseButtonState.Pressed)
         {
            ResetNavigation();
         }
      }

      private void renderView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         // Only a plain left click picks; clicks made during an Velsadex action mode are left to
         // that action.
         if(!IsRendererActive || e.ChangedButton != System.Windows.Input.MouseButton.Left
            || renderView.ActionMode != actionType.None)
         {
            return;
         }

         // Any existing highlight is removed first without notifying the view model, so a hit
         // replaces it and only a miss clears the selection there.
         ClearSelection(false);

         var mousePosition = RenderContextUtility.ConvertPoint(renderView.GetMousePosition(e));
         RenderedFeedReference feedReference;
         Point3D closestPoint;
         double progress;
         if(TryPickBatchedFeed(mousePosition, out feedReference, out closestPoint, out progress))
         {
            AddSelectionOverlay(feedReference, closestPoint, progress);
            return;
         }

         ClearSelection(true);
         renderView.Invalidate();
      }

      private void ClearSelection(bool notify)
      {
         // Removes and disposes the highlight entities from the toolpath block; with notify, the
         // view model's user selection is set to null even when nothing was highlighted.
         if(singleSelection_ != null)
         {
            singleSelection_.Entity.Selected = false;
            foreach(var entity in singleSelection_.HighlightEntities)
            {
               toolpathBlock_.Entities.Remove(entity);
               entity.Dispose();
            }
            singleSelection_ = null;
            RefreshToolpathBlock();
         }

         if(notify)
         {
            ViewModel.UserSelection = null;
         }
      }

      /// <summary> Find closest point on <paramref name="line"/> to <paramref name="crossingLine"/> </summary>
      private ClosestPointWrapper GetClosestPoint(Line line, Line crossingLine)
      {
         // use calculus to minimize a^2 + b^2 + c^2
         var u = (line.EndPoint - line.StartPoint).AsVector;
         // u is the segment direction, v the ray direction and w the offset between their starts;
         // t is the segment parameter of the closest approach, clamped to [0, 1]. Segment
         // (0,0,0)-(10,0,0) and a ray from (4,5,0) along (0,-1,0) give a=100, b=0, c=1, d=-40,
         // e=5, f=100, so t=0.4 and the point (4,0,0).
         var v = (crossingLine.EndPoint - crossingLine.StartPoint).AsVector;
         var w = (line.StartPoint - crossingLine.StartPoint).AsVector;
         double a = Vector3D.Dot(u, u);
         double b = Vector3D.Dot(u, v);
         double c = Vector3D.Dot(v, v);
         double d = Vector3D.Dot(u, w);
         double e = Vector3D.Dot(v, w);
         double f = a * c - b * b;

         if(f < PARALLEL_EPSILON)
         {
            // parallel
            return new ClosestPointWrapper(line.StartPoint, 0);
         }

         // see Real Time Collision Detection (Ericson 2006) or
         // http://math.stackexchange.com/questions/1036589/help-with-understanding-closest-points-algorithm
         double t = (b * e - c * d) / f;

         if(t <= 0)
         {
            return new ClosestPointWrapper(line.StartPoint, 0);
         }
         if(t >= 1)
         {
            return new ClosestPointWrapper(line.EndPoint, 1);
         }
         else
         {
            return new ClosestPointWrapper((t * u) + line.StartPoint, t);
         }
      }

      /// <summary> Find closest Point along <paramref name="arc"/> to <paramref name="pointInPlane"/> </summary>
      private ClosestPointWrapper GetClosestPoint(E3d.Arc arc, Point3D pointInPlane)
      {
         // https://textbooks.math.gatech.edu/ila/1407-projections.html
         var v = (pointInPlane - arc.Center).AsVector;
         // Projects the point radially onto the arc's circle, then measures angular distances to
         // the start and end wrapped into [0, π]; for a full circle the start distance is the rest
         // of the turn. The parameter is only computed when the arc carries an arc feed; otherwise
         // it stays 0.
         v.Normalize();
         var result = (arc.Radius * v) + arc.Center;
         var resultAnlge = GetAngleInPlane(arc.Plane, v);

         // startangle from circle is inaccurate
         var startVector = (arc.StartPoint - arc.Center).AsVector;
         var startAngle = GetAngleInPlane(arc.Plane, startVector);
         var endVector = (arc.EndPoint - arc.Center).AsVector;
         var endAngle = GetAngleInPlane(arc.Plane, endVector);

         bool circle = arc.StartPoint.ValueEquals(arc.EndPoint) || arc.IsCircle;
         // distance = smallest angle = angle to arc value, in radians
         var pointToEnd = Math.Abs(Modulo(resultAnlge - endAngle + Math.PI, (2 * Math.PI)) - Math.PI);
         var pointToStart = circle
            ? (2 * Math.PI) - pointToEnd // since we know real start, subtract the angle from result to get the other direction
            : Math.Abs(Modulo(resultAnlge - startAngle + Math.PI, (2 * Math.PI)) - Math.PI);

         // map from 0-1 along arc
         double cursorArcParameter = 0;
         if(arc.EntityData is EntityDataWrapper wrapper && wrapper.Feed is NcArcFeed arcFeed)
         {
            if(!circle)
            {
               // When the start angle is larger, the arc crosses the zero angle, so only angles
               // strictly between end and start lie outside it.
               if(startAngle > endAngle)
               {
                  // going from start around top to end
                  if(resultAnlge < startAngle && resultAnlge > endAngle)
                  {
                     // past the end
                     return GetClosestArcEndpoint(arcFeed, pointToStart, pointToEnd);
                  }
               }
               else
               {
                  if(resultAnlge < startAngle || resultAnlge > endAngle)
                  {
                     // past the end
                     return GetClosestArcEndpoint(arcFeed, pointToStart, pointToEnd);
                  }
               }
            }

            // Progress is measured from the end when Turn is negative and from the start
            // otherwise, as a fraction of the arc's sweep.
            if(arcFeed.Turn < 0)
            {
               cursorArcParameter = pointToEnd / arc.AngleInRadians;
            }
            else
            {
               cursorArcParameter = pointToStart / arc.AngleInRadians;
            }
         }
         return new ClosestPointWrapper(result, cursorArcParameter);
      }

      private ClosestPointWrapper GetClosestArcEndpoint(NcArcFeed feed, double pointToStart, double pointToEnd)
      {
         // Snaps a pick beyond the arc to whichever endpoint is angularly nearer; ties go to the
         // end with parameter 1.
         if(pointToStart < pointToEnd)
         {
            return new ClosestPointWrapper(E3dExtensions.GetPoint3d(feed.StartPosition), 0);
         }
         else
         {
            return new ClosestPointWrapper(E3dExtensions.GetPoint3d(feed.EndPosition), 1);
         }
      }
      /// <summary>
      /// Floored modulo: for a positive mod the result lies in [0, mod) even for negative values,
      /// unlike %; Modulo(-1, 2π) is about 5.283.
      /// </summary>
      protected static double Modulo(double val, double mod)
      {
         return val - Math.Floor(val / mod) * mod;
      }

      // 6.3 as radians instead of -180/180
      private double GetAngleInPlane(Plane plane, Vector3D vector)
      {
         // Chooses the two components from the plane's normal: +Z uses X and Y, ±Y uses X and Z,
         // +X uses Y and Z, and any other normal throws. The angle is returned in [0, 2π).
         double angle = 0;
         if(plane.AxisZ == Vector3D.AxisZ)
         {
            angle = Math.Atan2(vector.Y, vector.X);
         }
         else if(plane.AxisZ == Vector3D.AxisY || plane.AxisZ == -1 * Vector3D.AxisY)
         {
            angle = Math.Atan2(vector.Z, vector.X);
         }
         else if(plane.AxisZ == Vector3D.AxisX)
         {
            angle = Math.Atan2(vector.Z, vector.Y);
         }
         else
         {
            throw new ArgumentOutOfRangeException(nameof(plane));
         }
         return angle < 0 ? angle + M_2_PI : angle;
      }

      private static System.Windows.Media.ImageSource CreateLayersIcon()
      {
         // Three stacked diamonds 4 pixels apart, drawn white on dark grey into a 24×24 bitmap at
         // 96 dpi; the pen, brush and bitmap are frozen, which makes them immutable and usable
         // from any thread.
         var group = new System.Windows.Media.DrawingGroup();
         var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, 1.6);
         var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(42, 42, 42));
         brush.Freeze();
         pen.Freeze();

         AddLayerDrawing(group, brush, pen, 3, 7);
         AddLayerDrawing(group, brush, pen, 3, 11);
         AddLayerDrawing(group, brush, pen, 3, 15);

         var visual = new System.Windows.Media.DrawingVisual();
         using(var ctx = visual.RenderOpen())
         {
            ctx.DrawDrawing(group);
         }
         var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(24, 24, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
         bitmap.Render(visual);
         bitmap.Freeze();
         return bitmap;
      }

      private static void AddLayerDrawing(System.Windows.Media.DrawingGroup group, System.Windows.Media.Brush brush, System.Windows.Media.Pen pen, double x, double y)
      {
         // A closed, filled diamond 18 wide and 8 tall whose top vertex is at (x + 9, y).
         var geometry = new System.Windows.Media.StreamGeometry();
         using(var ctx = geometry.Open())
         {
            ctx.BeginFigure(new System.Windows.Point(x + 9, y), true, true);
            ctx.LineTo(new System.Windows.Point(x + 18, y + 4), true, false);
            ctx.LineTo(new System.Windows.Point(x + 9, y + 8), true, false);
            ctx.LineTo(new System.Windows.Point(x, y + 4), true, false);
         }
         geometry.Freeze();
         group.Children.Add(new System.Windows.Media.GeometryDrawing(brush, pen, geometry));
      }
   }
}
