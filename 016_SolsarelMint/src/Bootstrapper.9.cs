/*
 * Starts remote services during bootstrap. StartServicesAsync reports progress through a
 * MultipleTaskHandler under one task name and waits for the first launcher from the scope's
 * launcher service. It hands that launcher to RemoteServiceStartupMonitor with the required
 * services and a two-minute limit, and marks the task completed once startup finishes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DynamicData;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core.Tasks;
using Solsarel.Mint.Scopes;

namespace Solsarel.Mint
{
	public partial class Bootstrapper 
	{
		/// <summary>
		/// Win32 MessageBox P/Invoke; the MB_ constants are standard flags that are OR-ed together
		/// into the type argument.
		/// </summary>
		private static class NativeMethods
		{
			public const uint MB_OK = 0x00000000;
			public const uint MB_ICONERROR = 0x00000010;
			public const uint MB_SETFOREGROUND = 0x00010000;
			public const uint MB_TOPMOST = 0x00040000;

			[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MessageBox(
			   IntPtr hWnd,
			   string text,
			   string caption,
			   uint type);
		}

		private async Task StartServicesAsync(MultipleTaskHandler handler, RemoteServiceScope scope)
		{
			var taskName = "Start Services";

			handler.Execute(new TaskCommand(this, taskName, "Waiting for launcher instance"));
			// FirstAsync takes the first change set the launcher cache emits, and FirstOrDefault
			// then picks the first change in that set.
			var launcherChange = (await scope.LauncherService.Launchers.Connect().FirstAsync()).FirstOrDefault();
			var launcher = launcherChange.Current;

			await RemoteServiceStartupMonitor.StartAsync(
					scope.LauncherService,
					launcher,
					scope.RequiredServices,
					TimeSpan.FromSeconds(120),
					(totalCount, percentage) => handler.Execute(new TaskCommand(this, taskName, $"Starting")));

			handler.Execute(new TaskCommand(this, taskName, completed: true));
		}
	}
}
