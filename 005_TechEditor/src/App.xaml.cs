/*
 * Builds the application through Bootstrapper at startup, then shows the main window that Start
 * assigned.
 */
using System.Windows;
using TechEditor.Startup;

namespace TechEditor
{
	public partial class App : Application
	{
		private Bootstrapper bootstrapper_;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			bootstrapper_ = new Bootstrapper();
			bootstrapper_.Start();

			Current.MainWindow.Show();
		}
	}
}
