/*
 * Abstracts storage for shadow capture artifacts: trace streams that are created or reopened,
 * appended and durably flushed, a manifest write, and publishing a partial path under a final one.
 */
using System.IO;

namespace Bellefen.Service.Shadow
{
    internal interface IShadowArtifactStorage
    {
        Stream CreateTrace(string path);
        Stream ReopenTrace(string path);
        void Append(Stream stream, byte[] bytes);
        void FlushDurable(Stream stream);
        void WriteManifest(string path, byte[] bytes);
        bool PublishNoReplace(string partialPath, string finalPath);
    }
}
