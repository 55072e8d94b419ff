namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// A top-level component that is gated as a whole by a build-variant radio option. It carries
	/// the same tag as <see cref="IOptionTaggable"/>; the resolver keeps or drops the component
	/// by it and identifies it by its type alone.
	/// </summary>
	public interface IVariantTaggable : IOptionTaggable
	{
	}
}
