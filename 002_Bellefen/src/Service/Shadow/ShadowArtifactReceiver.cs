/*
 * Receives one capture by moving a few fields forward in one direction: captureId_ is fixed by the
 * first accepted Open, traceBytes_ grows with each accepted data frame, finished_ is set when
 * Finish verifies the hash, and CompletedCapture is set when the manifest is accepted. Process
 * parses each transport frame with ShadowTransportFrame, dispatches on its type and returns the
 * encoded frame from Ack, whose offset is the current traceBytes_. Creating, writing, flushing and
 * publishing go through IShadowArtifactStorage, while existence checks and hashing use the file
 * system directly. Any breach of the protocol leaves Process as a ShadowProtocolException. Calls
 * must follow the order Open, Data, Finish, Manifest, though a resent frame of an earlier step is
 * acked again.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// Receiving end of one shadow capture, one frame at a time (stop and wait): open, trace data,
    /// finish, manifest. Each frame is answered with an ack frame naming the trace bytes stored.
    /// The trace is written to "&lt;capture id&gt;.trace.partial" in the bundle directory, made
    /// durable after every write, and published as "&lt;capture id&gt;.trace" beside its manifest
    /// once the manifest matches it. A frame sent again (a lost ack) is answered again without
    /// being applied twice; an open for the capture in progress resumes it at the bytes stored.
    /// </summary>
    internal sealed class ShadowArtifactReceiver : IDisposable
    {
        /// <summary>
        /// Every path the receiver builds lies in this directory, named from captureName_.
        /// </summary>
        private readonly string bundleDirectory_;
        private readonly IShadowArtifactStorage storage_;
        /// <summary>
        /// Null until an Open is accepted and never reassigned after that, so one receiver handles
        /// a single capture.
        /// </summary>
        private byte[] captureId_;
        /// <summary>
        /// Lowercase hex of the 16-byte id, so 32 characters; the three path properties below
        /// depend on it and only make sense after Open.
        /// </summary>
        private string captureName_;
        /// <summary>
        /// Open from Open until Finish disposes it, and null before and after.
        /// </summary>
        private Stream trace_;
        /// <summary>
        /// Bytes durably stored in the partial file; seeded from the file's length on resume and
        /// sent as the offset of every ack.
        /// </summary>
        private ulong traceBytes_;
        private bool finished_;
        /// <summary>
        /// Computed by Finish from the file on disk; Manifest compares its lowercase hex with the
        /// manifest's value.
        /// </summary>
        private byte[] traceSha256_;

        public ShadowArtifactReceiver(string bundleDirectory)
            : this(bundleDirectory, new FileStorage())
        {
        }

        /// <summary>
        /// Open checks File.Exists and Finish hashes with File.OpenRead directly, so any storage
        /// passed here must keep its files at the real paths.
        /// </summary>
        internal ShadowArtifactReceiver(string bundleDirectory, IShadowArtifactStorage storage)
        {
            // Null, empty or whitespace-only directories are refused; CreateDirectory does nothing
            // if the directory already exists.
            if (string.IsNullOrWhiteSpace(bundleDirectory))
                throw new ArgumentException("a bundle directory is required", nameof(bundleDirectory));
            bundleDirectory_ = bundleDirectory;
            storage_ = storage;
            Directory.CreateDirectory(bundleDirectory_);
        }

        /// <summary>
        /// Set once the manifest has been accepted and the trace published.
        /// </summary>
        public ShadowCaptureResult CompletedCapture { get; private set; }

        private string PartialPath => Path.Combine(bundleDirectory_, captureName_ + ".trace.partial");
        private string TracePath => Path.Combine(bundleDirectory_, captureName_ + ".trace");
        private string ManifestPath => Path.Combine(bundleDirectory_, captureName_ + ".manifest");

        /// <summary>
        /// Applies one transport frame and returns the ack frame to send back.
        /// </summary>
        public byte[] Process(byte[] transport)
        {
            // Parse rejects a malformed frame before any receiver state is touched.
            var frame = ShadowTransportFrame.Parse(transport);
            if (frame.Type == ShadowFrameType.Ack)
                throw new ShadowProtocolException("shadow receiver was sent an ack");
            // Open is routed before the id check because it is the frame that sets captureId_.
            if (frame.Type == ShadowFrameType.Open)
                return Open(frame);
            // Data, Finish and Manifest frames must carry the id of the open capture.
            if (captureId_ == null || !ShadowTransportFrame.EqualBytes(frame.CaptureId, captureId_))
                throw new ShadowProtocolException("shadow frame is for a capture that is not open");

            // Any type other than Data and Finish that reaches this switch is handled as a
            // manifest.
            switch (frame.Type)
            {
                case ShadowFrameType.Data:
                    return Data(frame);
                case ShadowFrameType.Finish:
                    return Finish(frame);
                default:
                    return Manifest(frame);
            }
        }

        private byte[] Open(ShadowTransportFrame frame)
        {
            // A repeated Open for the same capture reopens nothing and acks Ready with the bytes
            // already stored, which tells a sender that lost an ack where to resume; a different
            // id is refused.
            if (captureId_ != null)
            {
                if (!ShadowTransportFrame.EqualBytes(frame.CaptureId, captureId_))
                    throw new ShadowProtocolException("shadow receiver already holds another capture");
                return Ack(frame, ShadowAckType.Ready);
            }
            if (Array.TrueForAll(frame.CaptureId, b => b == 0))
                throw new ShadowProtocolException("shadow capture id is zero");
            captureId_ = frame.CaptureId;
            // ToHexString yields uppercase; lowering it keeps file names and the manifest
            // comparison in the same form.
            captureName_ = Convert.ToHexString(captureId_).ToLowerInvariant();
            // A published trace is never reopened, so a finished capture cannot be extended or
            // overwritten.
            if (File.Exists(TracePath))
                throw new ShadowProtocolException("shadow capture is already published");
            // An existing partial file is resumed; otherwise CreateNew makes a fresh one.
            trace_ = File.Exists(PartialPath) ? storage_.ReopenTrace(PartialPath) : storage_.CreateTrace(PartialPath);
            // Seeking to the end makes appends follow the stored bytes. Example: a 131072-byte
            // partial file sets traceBytes_ to 131072, and the Ready ack tells the sender to
            // continue from there.
            trace_.Seek(0, SeekOrigin.End);
            traceBytes_ = (ulong)trace_.Length;
            return Ack(frame, ShadowAckType.Ready);
        }

        private byte[] Data(ShadowTransportFrame frame)
        {
            if (finished_)
                throw new ShadowProtocolException("shadow data arrived after finish");
            ulong end = frame.Offset + (ulong)frame.Payload.Length;
            if (frame.Offset > traceBytes_)
                throw new ShadowProtocolException("shadow data leaves a gap in the trace");
            // Example with traceBytes_ at 65536: offset 0 with 65536 bytes ends at 65536 and is a
            // resend, acked without writing; offset 65536 with 1000 bytes is appended and sets
            // traceBytes_ to 66536; offset 32768 with 65536 bytes ends past the stored length
            // without starting at it and is refused.
            if (end > traceBytes_)
            {
                if (frame.Offset != traceBytes_)
                    throw new ShadowProtocolException("shadow data overlaps the stored trace");
                storage_.Append(trace_, frame.Payload);
                // The write is flushed to disk before the count advances, so no ack reports bytes
                // that are not yet durable.
                storage_.FlushDurable(trace_);
                traceBytes_ = end;
            }
            return Ack(frame, ShadowAckType.Data);
        }

        private byte[] Finish(ShadowTransportFrame frame)
        {
            // A resent Finish skips verification and only acks Complete again.
            if (!finished_)
            {
                // In a finish frame the offset carries the trace length, which must equal what was
                // stored.
                if (frame.Offset != traceBytes_)
                    throw new ShadowProtocolException("shadow finish length does not match the stored trace");
                // The stream is flushed and closed before hashing so the hash covers the file as
                // it lies on disk; trace_ is nulled so Dispose leaves it alone.
                storage_.FlushDurable(trace_);
                trace_.Dispose();
                trace_ = null;
                using (var stream = File.OpenRead(PartialPath))
                    traceSha256_ = SHA256.HashData(stream);
                // On a mismatch finished_ stays unset and the exception leaves Process.
                if (!ShadowTransportFrame.EqualBytes(frame.Hash, traceSha256_))
                    throw new ShadowProtocolException("shadow trace SHA-256 does not match");
                finished_ = true;
            }
            return Ack(frame, ShadowAckType.Complete);
        }

        private byte[] Manifest(ShadowTransportFrame frame)
        {
            if (!finished_)
                throw new ShadowProtocolException("shadow manifest arrived before finish");
            // A resent manifest frame finds CompletedCapture already set and is only acked.
            if (CompletedCapture == null)
            {
                var manifest = ShadowManifest.Parse(frame.Payload);
                // The manifest must name this capture and state both the stored byte count and the
                // lowercase hex SHA-256 computed in Finish.
                if (manifest.CaptureId != captureName_ ||
                    manifest.TraceBytes != traceBytes_ ||
                    manifest.TraceSha256 != Convert.ToHexString(traceSha256_).ToLowerInvariant())
                    throw new ShadowProtocolException("shadow manifest does not describe the received trace");
                // The manifest is written before the trace is moved into place, so a published
                // .trace file has its manifest beside it.
                storage_.WriteManifest(ManifestPath, frame.Payload);
                // Publishing fails rather than replace an existing .trace file.
                if (!storage_.PublishNoReplace(PartialPath, TracePath))
                    throw new ShadowProtocolException("shadow trace could not be published");
                // A structurally invalid source gives SourceUnusable when the trace is closed and
                // FailedDiagnostic otherwise; a valid source gives Complete when the capture is
                // complete and ValidPartial otherwise.
                var disposition = !manifest.SourceStructurallyValid
                    ? (manifest.TraceClosed ? ShadowCaptureDisposition.SourceUnusable : ShadowCaptureDisposition.FailedDiagnostic)
                    : manifest.CaptureComplete ? ShadowCaptureDisposition.Complete : ShadowCaptureDisposition.ValidPartial;
                CompletedCapture = new ShadowCaptureResult(captureName_, TracePath, ManifestPath, disposition,
                    manifest.CaptureComplete, manifest.BundleMetadataComplete);
            }
            return Ack(frame, ShadowAckType.Manifest);
        }

        private byte[] Ack(ShadowTransportFrame frame, ShadowAckType type)
        {
            // Echoes the frame's id and sequence so the sender can match the ack, puts the ack
            // type in Flags and carries no payload; Hash stays null, so Encode hashes the empty
            // payload.
            return new ShadowTransportFrame
            {
                Type = ShadowFrameType.Ack,
                Flags = (uint)type,
                CaptureId = frame.CaptureId,
                Sequence = frame.Sequence,
                Offset = traceBytes_,
            }.Encode();
        }

        public void Dispose()
        {
            // Closes an open trace without publishing it; the partial file stays on disk for a
            // later Open to resume.
            trace_?.Dispose();
            trace_ = null;
        }

        /// <summary>
        /// Plain files; durable means flushed through to the disk.
        /// </summary>
        private sealed class FileStorage : IShadowArtifactStorage
        {
            /// <summary>
            /// CreateNew throws if the file already exists; FileShare.Read lets others read the
            /// file while it is written.
            /// </summary>
            public Stream CreateTrace(string path) =>
                new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read);

            /// <summary>
            /// Opens an existing file for writing at position 0; Open then seeks to the end before
            /// anything is appended.
            /// </summary>
            public Stream ReopenTrace(string path) =>
                new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read);

            public void Append(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

            public void FlushDurable(Stream stream)
            {
                // Flush(true) also flushes the operating system's buffers to the disk; any other
                // stream gets a plain Flush.
                if (stream is FileStream file)
                    file.Flush(true);
                else
                    stream.Flush();
            }

            /// <summary>
            /// WriteAllBytes replaces any manifest already at the path.
            /// </summary>
            public void WriteManifest(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

            public bool PublishNoReplace(string partialPath, string finalPath)
            {
                try
                {
                    // With overwrite false, File.Move throws IOException when the destination
                    // exists; any IOException becomes false, while other exceptions propagate.
                    File.Move(partialPath, finalPath, false);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }
    }
}
