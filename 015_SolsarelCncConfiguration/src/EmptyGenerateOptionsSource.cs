/*
 * Supplies a fresh default GenerateOptions on every GetCurrent call.
 */
namespace Solsarel.Cnc.Configuration;

public class EmptyGenerateOptionsSource : IGenerateOptionsSource
{
    public GenerateOptions GetCurrent() => new GenerateOptions();
}
