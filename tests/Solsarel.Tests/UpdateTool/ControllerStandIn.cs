using System;
using System.IO;
using System.Text;
using System.Threading;
using Renci.SshNet;
using Xunit;

namespace Solsarel.Tests.UpdateTool
{
    /// <summary>
    /// The SSH controller stand-in that stubs/ssh-controller/start.sh starts (its login read from
    /// the environment): the connection info built as 012's Bootstrapper builds it, but for
    /// 127.0.0.1 and the run's port, user and password; the device's files set and read over SFTP.
    /// Without the stand-in running, every test that uses it fails.
    /// </summary>
    internal static class ControllerStandIn
    {
        /// <summary>The controller's update folder, as 012's Bootstrapper names it.</summary>
        public const string UpdateFolder = "/home/updateuser/jd2update";

        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        public static ConnectionInfo Login()
        {
            string host = Setting("SOLSAREL_CONTROLLER_SSH_HOST");
            Assert.Equal("127.0.0.1", host);
            string user = Setting("SOLSAREL_CONTROLLER_SSH_USER");
            return new ConnectionInfo(host, int.Parse(Setting("SOLSAREL_CONTROLLER_SSH_PORT")), user,
                new PasswordAuthenticationMethod(user, Setting("SOLSAREL_CONTROLLER_SSH_PASSWORD")));
        }

        public static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            Assert.False(string.IsNullOrEmpty(value),
                $"{name} is not set: start the controller stand-ins first (. stubs/ssh-controller/start.sh)");
            return value;
        }

        /// <summary>Empties the device: its state, /tmp, /flash, /opt, /etc/linuxcnc and the homes.</summary>
        public static void Reset()
        {
            Run("rm -rf /var/lib/controller/* /tmp/* /flash/* /opt/* /etc/linuxcnc/* /home/*/*");
        }

        public static string Run(string command)
        {
            using (var client = new SshClient(Login()))
            {
                client.Connect();
                var result = client.RunCommand(command);
                Assert.True(result.ExitStatus == 0, command + ": " + result.Error);
                return result.Result;
            }
        }

        public static void Put(string path, string text)
        {
            Run("mkdir -p " + Path.GetDirectoryName(path).Replace('\\', '/'));
            using (var client = new SftpClient(Login()))
            {
                client.Connect();
                client.WriteAllText(path, text);
            }
        }

        /// <summary>The file's text, or null when it is not there.</summary>
        public static string Get(string path)
        {
            using (var client = new SftpClient(Login()))
            {
                client.Connect();
                return client.Exists(path) ? client.ReadAllText(path, Encoding.UTF8) : null;
            }
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }
}
