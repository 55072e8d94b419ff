using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellefen.Service;

namespace Bellefen.Core
{
    /// <summary>
    /// Makes the controller's EtherCAT master use the configuration generated on this side: the
    /// local file is uploaded under its content-hashed name, the controller's listing shows whether
    /// it arrived, and the controller is told which file its master "local-master" is to use.
    /// </summary>
    public static class BellefenDependencyResolver
    {
        public const string LocalMasterName = "local-master";

        /// <summary>
        /// Throws when the local file is missing or the file service refuses it.
        /// </summary>
        public static async Task UploadEthercatConfigsAsync(IRemoteFileService fileClient, FileInfo localConfig, EthercatRemoteConfig remoteConfig)
        {
            if (fileClient == null) throw new ArgumentNullException(nameof(fileClient));
            if (localConfig == null) throw new ArgumentNullException(nameof(localConfig));
            if (remoteConfig == null) throw new ArgumentNullException(nameof(remoteConfig));
            if (!localConfig.Exists)
            {
                throw new FileNotFoundException("The EtherCAT configuration was not generated.", localConfig.FullName);
            }

            var item = RemoteFileItem.FromLocalFile(localConfig);
            var contents = await File.ReadAllBytesAsync(localConfig.FullName).ConfigureAwait(false);
            if (!await fileClient.UploadFileContentsAsync(remoteConfig.ConfigDir + "/" + item.Id, contents, null).ConfigureAwait(false))
            {
                throw new IOException($"The file service did not take '{item.Id}'.");
            }
        }

        /// <summary>
        /// Throws when the file service gives no listing.
        /// </summary>
        public static async Task<List<RemoteFileItem>> GetListingResponseAsync(IRemoteFileService fileClient, EthercatRemoteConfig remoteConfig)
        {
            if (fileClient == null) throw new ArgumentNullException(nameof(fileClient));
            if (remoteConfig == null) throw new ArgumentNullException(nameof(remoteConfig));
            var names = await fileClient.DownloadFileList(remoteConfig.ConfigDir).ConfigureAwait(false)
                ?? throw new IOException($"The file service gave no listing of '{remoteConfig.ConfigDir}'.");
            return names
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => new RemoteFileItem(Path.GetFileName(n.Trim())))
                .ToList();
        }

        /// <summary>
        /// Sent as a comment line through the command channel, naming the uploaded file for the
        /// controller's master "local-master".
        /// </summary>
        public static void AnnounceRemoteEthercatConfig(ICommandService command, RemoteFileItem item)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (item == null) throw new ArgumentNullException(nameof(item));
            command.SendEmcTaskPlanExecute($"(ETHERCAT,{LocalMasterName},{item.Id})");
        }
    }
}
