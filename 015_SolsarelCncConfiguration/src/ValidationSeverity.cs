/*
 * Severity of a validation result: info, warning, or error.
 */
namespace Solsarel.Cnc.Configuration
{
	public enum ValidationSeverity
	{
		Info,
		Warning,
		Error
	}
}
