/*
 * A mutable key and value string pair, printed as key=value.
 */
using System;

namespace Solsarel.Cnc.Configuration;

public class ConfigKvp
{
	public string Key { get; set; }

	public string Value { get; set; }

	public ConfigKvp()
	{
	}

	public ConfigKvp(string key, string value)
	{
		Key = key;
		Value = value;
	}

	public override string ToString()
	{
		// A null key or value prints as empty text.
		return FormattableString.Invariant($"{Key}={Value}");
	}
}
