namespace Solsarel.Cnc.Interp
{
    using DynamicData;

    /// <summary>
    /// The interpreter parameters known to the application: numbered ones by address, named ones
    /// by name.
    /// </summary>
    public interface INcParameterProvider
    {
        IObservableCache<NcParameter, int> NumberedParameters { get; }

        IObservableCache<NcParameter, string> NamedParameters { get; }
    }
}
