/*
 * Turns a capture's loose files into one zip and then deletes them, returning where the zip went.
 * Create builds the archive inside a using block and deletes the trace, the manifest and the
 * evidence directory only after that block has closed the zip. A failure while writing therefore
 * leaves the loose files in place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Packs a received capture into one zip in the bundle directory, named after the capture id:
    /// the trace, the manifest, the evidence collected from the controller (the directory
    /// "&lt;id&gt;.evidence") and a note of the controller program that ran. The loose files are
    /// removed once the archive is written.
    /// </summary>
    internal sealed class TpShadowCaptureArchiver : ITpShadowCaptureArchiver
    {
        public TpShadowCaptureArchiveResult Create(string bundleDirectory, string controllerNcPath, TpShadowReceivedCapture capture)
        {
            if (string.IsNullOrWhiteSpace(bundleDirectory)) throw new ArgumentException("The bundle directory is required.", nameof(bundleDirectory));
            if (capture == null) throw new ArgumentNullException(nameof(capture));

            // A relative bundle directory is made absolute against the current directory, so the
            // returned archive path is always a full path.
            var directory = Path.GetFullPath(bundleDirectory);
            var archivePath = Path.Combine(directory, capture.CaptureId + ".zip");
            var evidenceDirectory = Path.Combine(directory, capture.CaptureId + ".evidence");

            // CreateNew throws if a zip for this capture id already exists, so archiving the same
            // id a second time fails before anything is deleted.
            using (var stream = new FileStream(archivePath, FileMode.CreateNew, FileAccess.Write))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                AddFile(zip, capture.TracePath);
                AddFile(zip, capture.ManifestPath);
                // Only files directly inside the evidence directory are added, each under
                // "evidence/" by its file name. Subdirectories are not walked here, though the
                // recursive delete below removes them.
                if (Directory.Exists(evidenceDirectory))
                {
                    foreach (var file in Directory.GetFiles(evidenceDirectory))
                    {
                        zip.CreateEntryFromFile(file, "evidence/" + Path.GetFileName(file));
                    }
                }

                var program = zip.CreateEntry("program.txt");
                using (var writer = new StreamWriter(program.Open(), new UTF8Encoding(false)))
                {
                    // UTF-8 without a byte order mark, holding one newline-terminated line; a null
                    // path gives an empty line.
                    writer.Write((controllerNcPath ?? string.Empty) + "\n");
                }
            }

            DeleteFile(capture.TracePath);
            DeleteFile(capture.ManifestPath);
            if (Directory.Exists(evidenceDirectory))
            {
                Directory.Delete(evidenceDirectory, true);
            }

            return new TpShadowCaptureArchiveResult(archivePath, true);
        }

        private static void AddFile(ZipArchive zip, string path)
        {
            // A null, empty or missing path is skipped, so a capture without a manifest or trace
            // file still archives. The same test guards the deletes.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                zip.CreateEntryFromFile(path, Path.GetFileName(path));
            }
        }

        private static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
