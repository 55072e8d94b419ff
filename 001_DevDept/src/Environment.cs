/*
 * Picks a byte store by building a ByteStore and checking it with a three-byte write, read and
 * clear round trip. If construction throws a non-critical exception or the check fails,
 * FallbackByteStore is returned instead.
 */
using System;
using System.Threading;

#nullable enable
internal sealed class MarkerAttribute : Attribute { }

internal static class ByteStoreFactory {
    public static IByteStore CreateByteStore() => TryCreate() ?? new FallbackByteStore();

    private static IByteStore? TryCreate() {
        try {
            var store = new ByteStore();
            if (!VerifyStore(store)) {
                // A store that fails the check is disposed here, since the caller never receives
                // it.
                store.Dispose();
                return null;
            }
            return store;
        } catch (Exception e) when (!IsCriticalException(e)) {
            return null;
        }
    }
    private static bool IsCriticalException(Exception e) => e is ThreadAbortException || e is ThreadInterruptedException;

    private static bool VerifyStore(IByteStore store) {
        byte[] pattern = { 0, 130, 255 };
        for (int i = 0; i < pattern.Length; i++) {
            var b = pattern[i];
            store.InjectSequence(i, ref b);
        }
        if (store.SequenceLength() != pattern.Length) return false;
        for (int i = 0; i < pattern.Length; i++) {
            store.RetrieveSequence(i, out var b);
            if (b != pattern[i]) return false;
        }
        store.Clear();
        // Clear must empty the store, so a length of 3 before clearing must become 0.
        if (store.SequenceLength() != 0) return false;
        return true;
    }
}
