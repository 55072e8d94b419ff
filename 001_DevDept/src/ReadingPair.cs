/// <summary>
/// Holds an array of readings and returns the first and second components of its first two readings
/// as two-element float arrays; Create fills the array from an entropy source.
/// </summary>
internal sealed class ReadingPair {
    private Reading[] readings;

    public ReadingPair(Reading[] readings) {
        this.readings = readings;
    }

    public float[] GetFirstValues() {
        return new float[] {
            this.readings[0].GetFirstComponent(),
            this.readings[0].GetSecondComponent()
        };
    }

    /// <summary>
    /// Needs at least two readings; a pair made with count below 2 throws IndexOutOfRangeException
    /// here.
    /// </summary>
    public float[] GetSecondValues() {
        return new float[] {
            this.readings[1].GetFirstComponent(),
            this.readings[1].GetSecondComponent()
        };
    }

    public static ReadingPair Create(EntropySource source, int count) {
        Reading[] array = new Reading[count];
        // Calls Reading.Create once per slot, in order; count zero gives an empty pair.
        for (int i = 0; i < count; i++) {
            array[i] = Reading.Create(source);
        }
        return new ReadingPair(array);
    }
}
