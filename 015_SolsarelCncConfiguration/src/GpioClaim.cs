namespace Solsarel.Cnc.Configuration
{
    // ── Component-installation model ────────────────────────────────────────
    // One GPIO pin a component claims at runtime. Instance "" = the default /
    // primary GPIO unit; anything else names a secondary unit.
    public class GpioClaim
    {
        // Null-normalizes a component's declared instance so a claim, the
        // conflict detector and the per-instance pin map all agree on "".
        public string Instance { get; }
        public int Pin { get; }
        public string Source { get; }

        public GpioClaim(string instance, int pin, string source)
        {
            // Instance is stored without trimming or case folding. The detector folds it again, so
            // " A" and "a" land in the same conflict group.
            Instance = instance ?? string.Empty;
            Pin = pin;
            Source = source;
        }

        // Builds a claim from a component's tokenized gpio props;
        // a missing pin number becomes pin 0.
        public static GpioClaim From(MachineGpioConfig gpio, string source)
        {
            string instance = gpio?.GpioInstanceOverride?.Value;
            int? pin = gpio?.GpioNum?.Value;
            // A gpio with no pin number becomes a claim on pin 0, so two such components conflict
            // with each other on pin 0.
            return new GpioClaim(instance, pin.GetValueOrDefault(), source);
        }
    }
}
