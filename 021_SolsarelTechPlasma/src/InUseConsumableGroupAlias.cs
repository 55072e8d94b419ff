using ReactiveUI;
using System;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// <para>
    /// Helper class for consumables inventory and usage.
    /// </para><para>
    /// <see cref="ConsumableGroupAlias.PierceCount"/> and <see cref="ConsumableGroupAlias.CutTimeMs"/> are dynamic values of the inventory levels (as determined by what GUI display is using). This list must start with the same list as ConsumableGroups, but that list will change only by adding/deleting values.
    /// </para><para>
    /// The value will be calculated in the following way:
    /// </para>
    /// <code>
    /// PierceCount == <see cref="ConsumableGroupAlias.PierceCount"/> + <see cref="PierceCountDelta"/>
    /// CutTimeMs == <see cref="ConsumableGroupAlias.CutTimeMs"/> + <see cref="CutTimeMsDelta"/> + <see cref="CutTimeMsDisplayDelta"/>
    /// </code>
    /// <para>
    /// Where the Delta == use amount that needs to be subtracted and <see cref="ConsumableGroupAlias.PierceCount"/>/<see cref="ConsumableGroupAlias.CutTimeMs"/> == inventory count (pulled from repository).
    /// </para>
    /// <para>
    /// Example:
    /// </para>
    /// <code>
    /// To undo 1000 pierce with 5 Tips and 900 CutSeconds with 4 Tips
    ///     <see cref="PierceCountDelta"/> == Remove Past <see cref="ConsumableGroupAlias.PierceCount"/>
    ///     <see cref="CutTimeMsDelta"/> == Previous <see cref="ConsumableGroupAlias.CutTimeMs"/>
    ///     PierceCount == <see cref="ConsumableGroupAlias.PierceCount"/>(pulled from repository) - (1000 + past_pierce_consumables_removed)
    ///     CutTimeMs == <see cref="ConsumableGroupAlias.CutTimeMs"/>(pulled from repository) - old_consumable_time_value
    /// </code>
    /// </summary>
    public class InUseConsumableGroupAlias : ReactiveObject
    {
        public FileConsumableGroupAliasRepository Repository { get; }

        public ConsumableGroupAlias RepoAlias { get; }

        private int pierceCountDelta_ = 0;

        /// <summary>
        /// Setting the delta also raises a change for PierceCount, because that value is computed
        /// and has no setter of its own to notify.
        /// </summary>
        public int PierceCountDelta
        {
            get { return pierceCountDelta_; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref pierceCountDelta_, value);
                this.RaisePropertyChanged(nameof(PierceCount));
            }
        }

        public int PierceCount
        {
            // The repository count is read on every get, so a change in RepoAlias is not announced
            // by this object until a delta changes. Example: repository 5000 with delta -1000
            // gives 4000.
            get => RepoAlias.PierceCount + PierceCountDelta;
        }

        private long cutTimeMsDelta_ = 0;

        public long CutTimeMsDelta
        {
            get { return cutTimeMsDelta_; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref cutTimeMsDelta_, value);
                this.RaisePropertyChanged(nameof(CutTimeMs));
            }
        }

        /// <summary>
        /// This backing field is public, so assigning it directly skips both change notifications.
        /// </summary>
        public long cutTimeMsDisplayDelta_ = 0;

        public long CutTimeMsDisplayDelta
        {
            get { return cutTimeMsDisplayDelta_; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref cutTimeMsDisplayDelta_, value);
                this.RaisePropertyChanged(nameof(CutTimeMs));
            }
        }

        public long CutTimeMs
        {
            // Both deltas add to the repository time. Example: 900000 ms with a delta of -100000
            // and a display delta of 20000 gives 820000 ms.
            get => RepoAlias.CutTimeMs + CutTimeMsDelta + CutTimeMsDisplayDelta;
        }

        public InUseConsumableGroupAlias(FileConsumableGroupAliasRepository repository, ConsumableGroupAlias repoAlias)
        {
            // Both references are required because the computed counts read RepoAlias on every
            // access.
            Repository = repository ?? throw new ArgumentNullException(nameof(repository));
            RepoAlias = repoAlias ?? throw new ArgumentNullException(nameof(repoAlias));
        }

    }
}
