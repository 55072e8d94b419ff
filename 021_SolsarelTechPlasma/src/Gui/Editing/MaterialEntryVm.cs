/*
 * Keeps a nested gauge-table editor in step with the material selected in this entry, and passes
 * gauge edits on to the material repository. Each time SelectedVm changes, the gauge editor gets
 * the selected material's GaugeTable, or null when the selection is not a MaterialVm, and the
 * previous gauge subscription is disposed. A new subscription then watches that table's entities
 * and calls NotifyEntitiesChanged on this entry's Model for every changeset after the first.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Unique;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class MaterialEntryVm : UniqueEntityEntryVm<Material>
    {
        public UniqueEntityEntryVm<MaterialGauge> SelectedMaterialGaugesVm { get; }

        public MaterialEntryVm(PlasmaTechEditingVmCommonServices vmScope) :
            base(vmScope)
        {
            Title = Translator.Translate(@"Materials");
            SelectedMaterialGaugesVm = new UniqueEntityEntryVm<MaterialGauge>(vmScope)
                {
                    Title = Translator.Translate(@"Imperial Thickness Gauge Table"),
                };

            this.WhenAnyValue(x => x.SelectedVm)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(vm =>
                    {
                        IUniqueEntityRepository<MaterialGauge> asgt = null;
                        if (vm is MaterialVm amvm)
                        {
                            asgt = amvm.Model.GaugeTable;
                        }

                        SelectedMaterialGaugesVm.AssignModel(asgt);

                        // Disposing the old table's subscription first stops edits in a material
                        // that is no longer selected from still notifying.
                        if (selectedVmSub_ != null)
                        {
                            selectedVmSub_.Dispose();
                            selectedVmSub_ = null;
                        }

                        if (SelectedMaterialGaugesVm.Model != null &&
                            Model != null)
                        {
                            // Set again for each new subscription, so the first changeset Connect
                            // delivers for the table's existing contents does not count as a
                            // change.
                            firstLoad_ = true;
                            selectedVmSub_ = SelectedMaterialGaugesVm.Model.Entities
                                .Connect()
                                .Subscribe(_=>
                                    {
                                        if (!firstLoad_)
                                        {
                                            Model.NotifyEntitiesChanged();
                                        }

                                        firstLoad_ = false;
                                    });
                        }
                    });
        }

        private IDisposable selectedVmSub_;
        private bool firstLoad_;
    }
}
