/*
 * Edits a machine's main configuration: its name, description, base configuration path, debug
 * level and list of component configurations. Each component configuration gets a child view model
 * from the factory, kept in leafVms_ and sorted into group nodes that are shown as Children next
 * to the generate-options, validation, possibility and loadout-map nodes. Edits in the scalar
 * editors or in any component editor replace Model with a new MachineMainConfig, and validation is
 * refreshed. components_, vmComponent_ and leafVms_ describe the same components and are changed
 * together by SyncCompSourceList, AddComponent, DeleteComponent and RebuildModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Solsarel.Core.Gui;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Subjects;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineMainConfigVm : MachineEditableVmBase<MachineMainConfig>, IHierarchicalVm, IDisposable
    {

        private bool                                                                            disposed_;

        /// <summary>
        /// Label for this node in the tree; UpdateVmsFromConfig keeps it equal to the machine name
        /// shown in MachineNameVm.
        /// </summary>
        private string                                                                          hierarchicalName_;

        private readonly IModelVmFactory<IMachineConfigVm>                                      factory_;

        public string                                                                           HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        /// <summary>
        /// Filled once in the constructor from the caller's sequence; a null sequence leaves it
        /// empty.
        /// </summary>
        public List<MachineComponentTypeDescriptor>                                             AvailableComponentTypes { get; } = new List<MachineComponentTypeDescriptor>();

        public GenerateOptionsVm                                                                GenerateOptionsVm           { get; }

        public ConfigValidationVm                                                               ConfigValidationVm          { get; }

        public ConfigPossibilityVm                                                              ConfigPossibilityVm         { get; }

        public LoadoutMapVm                                                                     LoadoutMapVm                { get; }

        public MachineComponentTypeDescriptor                                                   SelectedComponentDescriptor
        {
            get => selectedComponentDescriptor_;
            set => this.RaiseAndSetIfChanged(ref selectedComponentDescriptor_, value);
        }

        public ReadOnlyObservableCollection<IHierarchicalVm>                                    Children                    => compsListRo_;

        public IHierarchicalVm                                                                  SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public TitledValueVm<string>                                                            MachineNameVm               { get; private set; }

        public TitledValueVm<string>                                                            DescriptionVm               { get; private set; }

        public TitledValueVm<string>                                                            BaseConfigVm                { get; private set; }

        public TitledIntTextBoxVm                                                               DebugLevelVm                { get; private set; }

        public ReactiveCommand<Unit, Unit>                                                      AddComponent                { get; private set; }

        public ReactiveCommand<Unit, Unit>                                                      DeleteComponent             { get; private set; }

        public ReactiveCommand<Unit, Unit>                                                      CreateRequiredComponents    { get; private set; }

        /// <summary>
        /// Holds the subscriptions and commands that live as long as this view model; disposed in
        /// Dispose(bool).
        /// </summary>
        private CompositeDisposable                                                             cleanup_                    = new CompositeDisposable();

        /// <summary>
        /// Watches every leaf editor's ModelObject. SyncCompSourceList drops it before rebuilding
        /// the leaves and creates it again at the end, so rebuilding does not trigger RebuildModel
        /// part way through.
        /// </summary>
        private IDisposable                                                                     compsListValueSub_;

        /// <summary>
        /// Top-level tree contents, bound to compsListRo_ and exposed as Children.
        /// </summary>
        private readonly SourceList<IHierarchicalVm>                                            compsList_                  = new SourceList<IHierarchicalVm>();

        private MachineComponentTypeDescriptor                                                  selectedComponentDescriptor_;

        /// <summary>
        /// One editor per component configuration, in the same order as components_. Grouping,
        /// addability and link candidates are all computed from it.
        /// </summary>
        private readonly SourceList<IHierarchicalVm>                                            leafVms_                    = new SourceList<IHierarchicalVm>();

        private readonly ComponentGroupVm                                                       componentsGroup_            = new ComponentGroupVm("Components");

        private readonly ComponentGroupVm                                                       axesGroup_                  = new ComponentGroupVm("Axes");

        private readonly ComponentGroupVm                                                       attachmentsGroup_           = new ComponentGroupVm("Attachments");

        private readonly ComponentGroupVm                                                       baseGroup_                  = new ComponentGroupVm("Base");

        private readonly ComponentGroupVm                                                       optionalGroup_              = new ComponentGroupVm("Optional");

        /// <summary>
        /// Assigned by Bind in the constructor, which runs on the dispatcher.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IHierarchicalVm>                          compsListRo_;

        /// <summary>
        /// Ordered component list from which each new MachineMainConfig is built.
        /// </summary>
        private readonly List<IMachineComponentConfig>                                          components_                 = new List<IMachineComponentConfig>();

        /// <summary>
        /// Maps each component editor to the configuration it was last known to hold. Deletion uses
        /// it to find the config to remove, and RebuildModel uses it to spot an editor that now
        /// holds a replaced instance.
        /// </summary>
        private readonly Dictionary<IEditableVm, IMachineComponentConfig>                       vmComponent_                = new Dictionary<IEditableVm, IMachineComponentConfig>();

        private IHierarchicalVm                                                                 selectedChild_;

        public MachineMainConfigVm(EditingVmCommonServices services, IModelVmFactory<IMachineConfigVm> factory, IEnumerable<MachineComponentTypeDescriptor> availableComponentTypes) : base(services)
        {
            this.factory_         = factory ?? throw new ArgumentNullException(nameof(factory));
            if (availableComponentTypes != null)
            {
                foreach (MachineComponentTypeDescriptor type_desc in availableComponentTypes)
                    AvailableComponentTypes.Add(type_desc);
            }
            // A default config is assigned before the editors are built because their titles are
            // read from the model's fields.
            Model                 = MachineMainConfig.GetDefaultConfig();

            GenerateOptionsVm = new GenerateOptionsVm(services);

            ConfigValidationVm = new ConfigValidationVm(services);

            ConfigPossibilityVm = new ConfigPossibilityVm(services);

            LoadoutMapVm = new LoadoutMapVm(services);

            // Bursts of option changes collapse into one validation run after 150 ms of quiet, and
            // that run happens on the dispatcher.
            this.GenerateOptionsVm
                .CurrentChanged
                .Throttle(TimeSpan.FromMilliseconds(150))
                .ObserveOn(this.SchedulerProvider.Dispatcher)
                .Subscribe(_ =>
                {
                    RefreshValidation();
                })
                .DisposeWith(this.cleanup_);

            MachineNameVm         = new TitledValueVm<string>
            { 
                Title             = this.Translator.Translate(this.Model.MachineName.Title) 
            };
            DescriptionVm         = new TitledValueVm<string>
            {
                Title             = this.Translator.Translate(this.Model.Description.Title)
            };
            BaseConfigVm          = new TitledValueVm<string>
            {
                Title             = this.Translator.Translate(this.Model.BaseConfigPath.Title)
            };
            // The full int range is passed as the bounds, so no debug level that fits in an int is
            // rejected by range.
            DebugLevelVm          = new TitledIntTextBoxVm(this.Translator.Translate(this.Model.DebugLevel.Title), this.SchedulerProvider, this.Translator, int.MinValue, int.MaxValue);
            // Fills the leaves and the top-level list before Connect, so the bound collection
            // starts with the current items. The four auxiliary view models already exist here, so
            // all of them are added.
            SyncCompSourceList(this.Model.Components);
            this.compsList_.Connect()
                .ObserveOn(this.SchedulerProvider.Dispatcher)
                .Bind(out compsListRo_)
                .Subscribe()
                .DisposeWith(this.cleanup_);
            // Addability depends on which component types already exist, so the value is
            // recomputed when the selected descriptor changes and whenever the leaf count changes.
            // StartWith supplies the current count so that CombineLatest emits at once.
            var isSelectedDescriptorAddable = 
                ReactiveUI.WhenAnyMixin.WhenAnyValue(this, x => x.SelectedComponentDescriptor)
                    .CombineLatest(leafVms_.CountChanged.StartWith(leafVms_.Count), (desc, _) => desc)
                    .Select(descriptor => descriptor != null && IsTypeAddable(descriptor.ComponentType))
                    .ObserveOn(this.SchedulerProvider.Dispatcher);
            this.AddComponent = ReactiveCommand.Create
            (
                execute:
                () =>
                {
                    // Checked again at execution because the canExecute value reaches the command
                    // through the dispatcher and can lag behind.
                    if (SelectedComponentDescriptor == null || !IsTypeAddable(SelectedComponentDescriptor.ComponentType))
                        return;

                    // The new editor is kept only if it is both hierarchical and editable and
                    // holds an IMachineComponentConfig; otherwise it is dropped and nothing
                    // changes.
                    var vm = factory_.Create(SelectedComponentDescriptor.ComponentType, Services);
                    if (vm is IHierarchicalVm xc)
                    {
                        if (vm is IEditableVm ec)
                        {
                            if (ec.ModelObject is IMachineComponentConfig cfg)
                            {
                                // The list, map and leaves are updated before regrouping and
                                // rebuilding, because RebuildModel reads components_ and
                                // vmComponent_.
                                components_.Add(cfg);
                                vmComponent_[ec] = cfg;
                                leafVms_.Add(xc);
                                RebuildGroups();
                                RebuildModel();
                            } 
                        }
                    }
                },
                canExecute:
                isSelectedDescriptorAddable
            );
            this.cleanup_.Add(AddComponent);
            // Enabled for any selection. Selecting a group or an auxiliary node makes the command
            // do nothing, because only component editors are keys in vmComponent_.
            var canDelete = this.WhenAnyValue(x => x.SelectedChild).Select(x => x != null).ObserveOn(this.SchedulerProvider.Dispatcher);
            this.DeleteComponent = ReactiveCommand.Create(() =>
            {
                if (this.selectedChild_ is IEditableVm ev && this.vmComponent_.TryGetValue(ev, out var cfg))
                {
                    // Removes the component from all three collections so they stay in step, then
                    // regroups and rebuilds Model without it.
                    this.components_.Remove(cfg);
                    this.vmComponent_.Remove(ev);
                    this.leafVms_.Remove(this.selectedChild_);
                    this.RebuildGroups();
                    this.RebuildModel();
                }
            }, canDelete).DisposeWith(this.cleanup_);
            // Asks the current model to create its standard components, then reassigns that same
            // model so the editors, groups and validation are rebuilt from its component list.
            this.CreateRequiredComponents = ReactiveCommand.Create(() =>
            {
                this.Model?.CreateStandardComponents();
                this.AssignModel(this.Model);
            });
            // Fills the editors once at construction, and again on every activation at the next
            // step, so the values are current before the watchers start.
            UpdateVmsFromConfig(this.Model);
            this.WhenActivated(disposables =>
            {
                UpdateVmsFromConfig(this.Model);
                // Each watcher builds a new model with one field replaced. The equality check
                // stops the loop in which a Model change writes the value back into the editor
                // through UpdateVmsFromConfig and the watcher fires again.
                this.WatchVmValue(SchedulerProvider, x => x.MachineNameVm.Value, name =>
                {
                    if (name == this.Model.MachineName.Value) return;
                    Model = new MachineMainConfig(name, Model.Description.Value, Model.BaseConfigPath.Value, Model.DebugLevel.Value, Model.Components);
                }, disposables, 250);
                this.WatchVmValue(SchedulerProvider, x => x.DescriptionVm.Value, desc =>
                {
                    if (desc == this.Model.Description.Value) return;
                    Model = new MachineMainConfig(Model.MachineName.Value, desc, Model.BaseConfigPath.Value, Model.DebugLevel.Value, Model.Components);
                }, disposables, 250);
                // The debug level is read from the editor's UserInput rather than from a plain
                // Value property.
                this.WatchVmValue(SchedulerProvider, x => x.DebugLevelVm.UserInput.Value, dbg =>
                {
                    if (dbg == this.Model.DebugLevel.Value) return;
                    Model = new MachineMainConfig(Model.MachineName.Value, Model.Description.Value, Model.BaseConfigPath.Value, dbg, Model.Components);
                }, disposables, 250);
                this.WatchVmValue(SchedulerProvider, x => x.BaseConfigVm.Value, baseConfig =>
                {
                    if (baseConfig == this.Model.BaseConfigPath.Value) return;
                    Model = new MachineMainConfig(Model.MachineName.Value, Model.Description.Value, baseConfig, Model.DebugLevel.Value, Model.Components);
                }, disposables, 250);
                // WhenAnyValue also emits the current Model when it subscribes, so the editors are
                // refreshed as soon as activation starts.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(this.SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        UpdateVmsFromConfig(model);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Rejects null. The component editors are rebuilt before the base assignment, and the
        /// final RefreshValidation runs after it.
        /// </summary>
        public override void AssignModel(MachineMainConfig model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            SyncCompSourceList(model.Components);
            base.AssignModel(model);
            UpdateVmsFromConfig(model);
            RefreshValidation();
        }

        /// <summary>
        /// A null config leaves every editor unchanged.
        /// </summary>
        private void UpdateVmsFromConfig(MachineMainConfig config)
        {
            if (config != null)
            {
                MachineNameVm.Value        = config.MachineName.Value;
                DescriptionVm.Value        = config.Description.Value;
                DebugLevelVm.SetValue(config.DebugLevel.Value);
                BaseConfigVm.Value         = config.BaseConfigPath.Value;
                HierarchicalName           = MachineNameVm.Value;
            }
        }

        /// <summary>
        /// Types that implement IAllowMultipleInstances can always be added. Any other type is
        /// refused once a leaf holds a model of exactly that runtime type; subclasses do not count.
        /// For example, with one MachineAxesConfig leaf present, a second one is refused unless
        /// that type implements IAllowMultipleInstances.
        /// </summary>
        private bool IsTypeAddable(System.Type componentType)
        {
            if (typeof(IAllowMultipleInstances).IsAssignableFrom(componentType))
                return true;

            foreach (var vm in leafVms_.Items)
            {
                if (vm is IEditableVm ec)
                {
                    if (ec.ModelObject != null && ec.ModelObject.GetType() == componentType)
                        return false;
                }
            }

            return true;
        }

        private void SyncCompSourceList
        (
            IEnumerable<IMachineComponentConfig> comps
        )
        {
            // Existing editor mappings are discarded; every component gets a fresh editor from the
            // factory based on its runtime type.
            DisconnectCompList();
            components_.Clear();
            vmComponent_.Clear();
            if (comps != null) components_.AddRange(comps);
            // The edit is batched so subscribers receive a single change set. Only editors that
            // are both hierarchical and editable are kept, and each is given its configuration
            // before it is mapped.
            leafVms_.Edit(leaves =>
            {
                leaves.Clear();
                foreach (var comp in components_)
                {
                    var vm = factory_.Create(comp.GetType(), Services);

                    if (vm is IHierarchicalVm xc)
                    {
                        if (vm is IEditableVm ec)
                        {
                            ec.AssignModel(comp);
                            vmComponent_[ec] = comp;
                            leaves.Add(xc);
                        }
                    }
                }
            });

            RebuildGroups();
            // Top-level order is generate options, validation, possibility, loadout map, then the
            // components, base and optional groups. The axes and attachments groups appear only
            // inside the components group.
            compsList_.Edit(inner =>
            {
                inner.Clear();
                if (GenerateOptionsVm != null) inner.Add(GenerateOptionsVm);
                if (ConfigValidationVm != null) inner.Add(ConfigValidationVm);
                if (ConfigPossibilityVm != null) inner.Add(ConfigPossibilityVm);
                if (LoadoutMapVm != null) inner.Add(LoadoutMapVm);
                inner.Add(componentsGroup_);
                inner.Add(baseGroup_);
                inner.Add(optionalGroup_);
            });
            // The generate options follow the first MachineOptionGroupsConfig in the list, or null
            // if there is none or comps is null.
            GenerateOptionsVm?.SyncAvailableOptionGroups(comps?.OfType<MachineOptionGroupsConfig>().FirstOrDefault());
            RefreshValidation();
            ConnectToCompList();
        }

        /// <summary>
        /// Sorts the leaves by model type, and the first matching check wins. Leaves that are not
        /// editable or have a null model go to the plain components. Axes and attachments become
        /// subgroups only when they are non-empty; for example, 2 plain and 3 axis leaves give the
        /// components group [plain1, plain2, Axes].
        /// </summary>
        private void RebuildGroups()
        {
            var normal   = new List<IHierarchicalVm>();
            var axes     = new List<IHierarchicalVm>();
            var attach   = new List<IHierarchicalVm>();
            var baseFam  = new List<IHierarchicalVm>();
            var optional = new List<IHierarchicalVm>();
            foreach (var vm in leafVms_.Items)
            {
                var model = ((vm as IEditableVm)?.ModelObject);
                if (model is MachineAxisConfig || model is MachineAxesConfig)
                    axes.Add(vm);
                else if (model is MachineAttachmentConfig)
                    attach.Add(vm);
                else if (model is MachineBaseComponentsConfig)
                    baseFam.Add(vm);
                else if (model is MachineOptionalComponentConfig)
                    optional.Add(vm);
                else
                    normal.Add(vm);
            }
            axesGroup_.SetChildren(axes);
            attachmentsGroup_.SetChildren(attach);

            var items = new List<IHierarchicalVm>(normal);
            if (axes.Count > 0) items.Add(axesGroup_);
            if (attach.Count > 0) items.Add(attachmentsGroup_);
            componentsGroup_.SetChildren(items);
            baseGroup_.SetChildren(baseFam);
            optionalGroup_.SetChildren(optional);
        }

        /// <summary>
        /// Supplies the names that base and optional component editors can list as members, and the
        /// probe names that attachment editors can refer to.
        /// </summary>
        private void PushLinkCandidates()
        {
            // Member names are the keys of keyed components other than optional ones. Blank or
            // whitespace keys are skipped, and duplicates that differ only in case are merged, so
            // "X" and "x" give one entry.
            var memberNames = components_
                .OfType<IKeyedConfig>()
                .Where(k => !(k is MachineOptionalComponentConfig))
                .Select(k  => k.Key.Value)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Probe names are the HalName of every probe in every MachineProbeConfig, with the
            // same blank filtering and case-insensitive merging.
            var probeNames  = components_
                .OfType<MachineProbeConfig>()
                .SelectMany(p => p.Probes)
                .Select(probe => probe.HalName)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var vm in leafVms_.Items)
            {
                if (vm is MachineBaseComponentsConfigVm b)
                    b.Members.SetCandidates(memberNames);
                else if (vm is MachineOptionalComponentConfigVm o)
                    o.Members.SetCandidates(memberNames);
                else if (vm is MachineAttachmentConfigVm a)
                    a.Probes.SetCandidates(probeNames);
            }
        }

        /// <summary>
        /// Does nothing without a model. Link candidates are pushed first so that editors see names
        /// that match the components being validated.
        /// </summary>
        private void RefreshValidation()
        {
            if (Model == null)
                return;
            PushLinkCandidates();
            // Each refresh has its own try block so that an exception in one does not keep the
            // later ones from running; any exception is discarded.
            try
            {
                ConfigValidationVm?.Refresh(Model, GenerateOptionsVm?.BuildCurrent());
            }
            catch (Exception)
            {
            }
            try
            {
                ConfigPossibilityVm?.Refresh(Model);
            }
            catch (Exception)
            {
            }
            try
            {
                LoadoutMapVm?.Refresh(Model);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Safe to call when no subscription exists, and leaves the field null so a second call
        /// does nothing.
        /// </summary>
        private void DisconnectCompList()
        {
            if (compsListValueSub_ != null)
                compsListValueSub_.Dispose();
            compsListValueSub_ = null;
        }

        /// <summary>
        /// Any leaf editor that swaps its ModelObject causes the whole main config to be rebuilt.
        /// </summary>
        private void ConnectToCompList()
        {
            compsListValueSub_ =
                this.leafVms_.Connect()
                    .WhenValueChanged(x => x.ModelObject)
                    .Subscribe(_ =>
                    {
                        RebuildModel();
                    });
        }

        /// <summary>
        /// Picks up component configs that the editors have replaced, then builds a new Model. For
        /// example, if components_ is [A, B] and B's editor now holds B2, the list becomes [A, B2]
        /// in place and the map points that editor to B2.
        /// </summary>
        private void RebuildModel()
        {
            // The map is copied first because its values are reassigned inside the loop, which
            // would otherwise break enumeration.
            foreach (var kv in vmComponent_.ToList())
            {
                var        vm = kv.Key;
                var        cfg = kv.Value;
                if (vm.ModelObject is IMachineComponentConfig current && !ReferenceEquals(current, cfg))
                {
                    int idx = components_.IndexOf(cfg);
                    if (idx >= 0)
                        components_[idx] = current;
                    vmComponent_[vm] = current;
                }
            }
            // Name, description and debug level come from the editors, while the base path is
            // carried over from the current model. The component list is passed as a copy, so
            // later changes to components_ do not alter it.
            Model = new MachineMainConfig
            (
                MachineNameVm.Value,
                DescriptionVm.Value,
                Model.BaseConfigPath.Value,
                DebugLevelVm.UserInput.Value,
                components_.ToList()
            );
            RefreshValidation();
        }

        /// <summary>
        /// Standard dispose pattern; GC.SuppressFinalize has no effect unless a subclass adds a
        /// finalizer.
        /// </summary>
        public void                                                                             Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once, guarded by disposed_. The value watcher is stopped first, then
        /// disposable leaves and top-level nodes are disposed, and finally the subscriptions and
        /// both source lists.
        /// </summary>
        protected virtual void                                                                  Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    DisconnectCompList();
                    foreach (var child in leafVms_.Items)
                    {
                        if (child is IDisposable d)
                            d.Dispose();
                    }
                    foreach (var child in compsList_.Items)
                    {
                        if (child is IDisposable d)
                            d.Dispose();
                    }
                    this.cleanup_.Dispose();
                    this.leafVms_.Dispose();
                    this.compsList_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
