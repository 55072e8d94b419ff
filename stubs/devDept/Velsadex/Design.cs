// Stand-in for the devDept library's 3D design view (devDept.Velsadex.Design), a WPF control. It keeps
// its entities, blocks and viewports in memory, computes the scene's bounding box and maps between
// the world and the screen through the active viewport's camera, and draws nothing: there is no
// rendering context, animation or mouse navigation. InitializeScene is raised when the control is
// first loaded, where the library raises it once its rendering context exists.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using devDept.Geometry;
using devDept.Velsadex.Entities;

namespace devDept.Velsadex
{
    public class Design : System.Windows.Controls.Control, IDisposable
    {
        private bool sceneInitialized_;
        private bool disposed_;
        private Point3D boxMin_;
        private Point3D boxMax_;

        public Design()
        {
            Entities = new EntityList { Blocks = Blocks };
            Loaded += Design_Loaded;
        }

        public event EventHandler InitializeScene;

        public rendererType Renderer { get; set; } = rendererType.Native;
        public bool AskForAntiAliasing { get; set; }
        public bool AntiAliasing { get; set; }
        public SelectionSettings Selection { get; set; } = new SelectionSettings();
        public selectionFilterType SelectionFilterMode { get; set; }
        public actionType ActionMode { get; set; }

        public ObservableCollection<Viewport> Viewports { get; } = new ObservableCollection<Viewport>();
        public BlockKeyedCollection Blocks { get; } = new BlockKeyedCollection();
        public EntityList Entities { get; }

        /// <summary>The viewport the camera operations act on; a view declaring none gets one.</summary>
        public Viewport ActiveViewport
        {
            get
            {
                if (Viewports.Count == 0)
                    Viewports.Add(new Viewport());
                return Viewports[0];
            }
        }

        /// <summary>The view's size in pixels.</summary>
        public System.Drawing.Size Size => new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);

        private void Design_Loaded(object sender, RoutedEventArgs e)
        {
            if (sceneInitialized_ || disposed_)
                return;
            sceneInitialized_ = true;
            InitializeScene?.Invoke(this, EventArgs.Empty);
        }

        public void SetView(viewType view) => ActiveViewport.Camera.SetView(view);

        /// <summary>Rebuilds the box of every entity of the scene, block references placed by their blocks.</summary>
        public void UpdateBoundingBox()
        {
            var data = new TraversalParams(Blocks, null);
            BoundingBox.Of(Entities.ToList().SelectMany(e => e.GetWorldVertices(data)), out boxMin_, out boxMax_);
        }

        public void AdjustNearAndFarPlanes()
        {
            if (boxMin_ != null)
                ActiveViewport.Camera.AdjustNearAndFar(boxMin_, boxMax_);
        }

        /// <summary>Frames the whole scene in the active viewport.</summary>
        public void ZoomFit()
        {
            UpdateBoundingBox();
            if (boxMin_ == null)
                return;
            double aspect = ActualHeight > 0 ? ActualWidth / ActualHeight : 1;
            ActiveViewport.Camera.Fit(boxMin_, boxMax_, aspect);
        }

        /// <summary>The screen position of a world point: pixels from the left and from the bottom, and a 0..1 depth.</summary>
        public Point3D WorldToScreen(Point3D point) => ActiveViewport.Camera.WorldToScreen(point, ActualWidth, ActualHeight);

        /// <summary>Where the line of sight through a mouse location (pixels from the top-left) meets the plane.</summary>
        public bool ScreenToPlane(System.Drawing.Point location, Plane plane, out Point3D point)
        {
            point = null;
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return false;
            ActiveViewport.Camera.ScreenRay(location.X, ActualHeight - location.Y, ActualWidth, ActualHeight, out Point3D origin, out Vector3D direction);
            return plane.Intersect(origin, direction, out point);
        }

        public System.Windows.Point GetMousePosition(MouseEventArgs e) => e.GetPosition(this);

        /// <summary>Asks for a redraw; the stand-in draws nothing.</summary>
        public void Invalidate()
        {
        }

        /// <summary>Ends a zoom, pan or rotation in progress; the stand-in runs no mouse navigation.</summary>
        public void EndZoomPanRotate(Viewport viewport)
        {
        }

        /// <summary>Stops the animation timer; the stand-in animates nothing.</summary>
        public void StopAnimation()
        {
        }

        /// <summary>Suspends redrawing; the stand-in draws nothing.</summary>
        public void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>Releases the entities and blocks; the view raises no InitializeScene afterwards.</summary>
        public void Dispose()
        {
            if (disposed_)
                return;
            disposed_ = true;
            Loaded -= Design_Loaded;
            foreach (Entity entity in Entities)
                entity.Dispose();
            Entities.Clear();
            foreach (Block block in Blocks)
            {
                foreach (Entity entity in block.Entities)
                    entity.Dispose();
                block.Entities.Clear();
            }
            Blocks.Clear();
        }
    }
}
