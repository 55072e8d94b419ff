/*
 * Shows a CAM preview in a Velsadex `Design` render view, fed from a reactive view model whose
 * entity list starts with one translucent solid. The view copies the entities into the render view
 * once it is activated and Velsadex has raised `InitializeScene`, whichever comes second. A
 * `VelsadexControlLifetime` object decides when the view is finished for good. The file also holds
 * a `Design` subclass that cancels interactive navigation, a base class for an NC display view,
 * and two small data holders for NC selection and block/feed pairs.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using Solsarel;
using Solsarel.Cnc;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using devDept.Velsadex.Entities;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Velsadex.Translators;
using System.Drawing;
using devDept.Velsadex;
using Solsarel.Core.Translation;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Nc;
using System.Reactive.Disposables;
using Solsarel.Cnc.Cam;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Reactive.Subjects;
using System.Windows.Threading;

namespace Solsarel.Cnc.Velsadex
{
    public class VelsadexCamGraphicDisplayVm : CamGraphicDisplayVm
    {
        /// <summary>
        /// The view reads this list only inside `ActivateScene`. Nothing shown here watches for a
        /// replaced list, so a new value reaches the screen only when the scene is filled again.
        /// </summary>
        private EntityList entities_ = new EntityList();
        public EntityList Entities
        {
            get => entities_;
            set => this.RaiseAndSetIfChanged(ref entities_, value);
        }

        public VelsadexCamGraphicDisplayVm(ISchedulerProvider schedulerProvider,
                                          ITranslationProvider translator) : base(schedulerProvider, translator)
        {
            // Builds a solid by offsetting a circle on the XZ plane into a region and extruding it
            // along X. The next line then cuts that solid with a plane.
            var brep = new Circle(Plane.XZ, 2).OffsetToRegion(-0.135, 0.005).ExtrudeAsBrep(5, 0, 0);
            brep.CutBy(new Plane(new Point3D(0, -2.5, 0), new Vector3D(2, 2, 0)), false);
            // An alpha of 50 out of 255 draws the solid on layer "Default" as mostly transparent
            // gray.
            Entities.Add(brep, "Default", Color.FromArgb(50, Color.DarkGray));
        }
    }

    public class VelsadexCamGraphicDisplayViewBase : ReactiveUserControl<VelsadexCamGraphicDisplayVm>
    {
    }



    public partial class VelsadexCamGraphicDisplayView : VelsadexCamGraphicDisplayViewBase
    {
        private readonly VelsadexControlLifetime renderLifetime_;
        /// <summary>
        /// These two flags are set from separate events. `ActivateScene` needs both of them before
        /// it fills the scene.
        /// </summary>
        private bool sceneInitialized_;
        private bool viewActive_;

        public VelsadexCamGraphicDisplayView() : base()
        {
            InitializeComponent();
            renderView.Renderer = rendererType.Modern;
            renderView.AskForAntiAliasing = true;
            renderView.AntiAliasing = true;
            renderView.InitializeScene += RenderView_InitializeScene;
            // On stop, the callback clears `viewActive_` and unhooks `InitializeScene`, so a late
            // event cannot refill a render view that is about to be disposed.
            renderLifetime_ = new VelsadexControlLifetime(this, renderView, () =>
            {
                viewActive_ = false;
                renderView.InitializeScene -= RenderView_InitializeScene;
            });
            this.WhenActivated(disposables =>
            {
                // Once the lifetime has stopped, for example after its window closed, later
                // activations are ignored.
                if (renderLifetime_.IsDisposed)
                    return;

                viewActive_ = true;
                // Deactivation resets the flag, so an `InitializeScene` that arrives while the
                // view is inactive does not fill the scene.
                Disposable.Create(() => viewActive_ = false).DisposeWith(disposables);
                ActivateScene();
            });
        }

        private void RenderView_InitializeScene(object sender, EventArgs e)
        {
            sceneInitialized_ = true;
            ActivateScene();
        }

        private void ActivateScene()
        {
            // The scene is filled only when both the view is activated and Velsadex has raised
            // InitializeScene; either order works, since both paths call this and whichever comes
            // second passes.
            if (!viewActive_ || !sceneInitialized_ || renderLifetime_.IsDisposed || ViewModel == null)
                return;

            renderView.SetView(viewType.RightBottomFront);
            renderView.ActiveViewport.Camera.ProjectionMode = projectionType.Orthographic;
            renderView.Selection = new SelectionSettings() { Color = Color.White };
            renderView.SelectionFilterMode = selectionFilterType.EntireEntity;
            renderView.ActionMode = actionType.SelectVisibleByPick;
            // Clearing first keeps repeated activations from adding the same entities twice.
            // `Regen` then rebuilds the graphics data for the new list.
            renderView.Entities.Clear();
            renderView.Entities.AddRange(ViewModel.Entities);
            renderView.Entities.Regen();
        }

        private void CheckAndDo(Action action, Dispatcher dispatcher)
        {
            // Runs the action synchronously on the dispatcher's thread. When the caller is already
            // on that thread, the action is called directly.
            if (!dispatcher.CheckAccess())
                dispatcher.Invoke(action);
            else
                action.Invoke();
        }
    }

    public class NcRenderDesign : Design
    {
        /// <summary>
        /// Ends any zoom, pan or rotate in progress on the active viewport, then sets the action
        /// mode to `None` so no interactive mode stays on.
        /// </summary>
        public void CancelNavigation()
        {
            base.EndZoomPanRotate(base.ActiveViewport);
            base.ActionMode = actionType.None;
        }
    }

    public class VelsadexNcGraphicDisplayViewBase : ReactiveUserControl<NcGraphicDisplayVm>
    {

    }

    /// <summary>
    /// Groups a picked entity with the entities to highlight and a parameter for how far along its
    /// feed it lies.
    /// </summary>
    class SingleSelectionWrapper
    {
        public Entity Entity { get; set; }
        public List<Entity> HighlightEntities { get; set; }
        public double FeedCompletionParameter { get; set; }
    }

    /// <summary>
    /// Pairs an NC code block with its feed so both can travel together as one object.
    /// </summary>
    class EntityDataWrapper
    {
        public NcCodeBlock Block { get; }
        public NcFeed Feed { get; }

        public EntityDataWrapper(NcCodeBlock block, NcFeed feed)
        {
            Block = block;
            Feed = feed;
        }
    }
}
