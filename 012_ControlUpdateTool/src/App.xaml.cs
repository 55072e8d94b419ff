/*
 * Starts the application by giving the command-line arguments to a new bootstrapper, then shows
 * whatever main window the application now has.
 */
using System;
using System.Windows;

namespace ControlUpdateTool {


public partial class App : Application
{
  public static readonly string ConvertLockFilePath = AppDomain.CurrentDomain.BaseDirectory + "/mad-convert.lock";

  private Bootstrapper bootstrapper_;


  protected override void OnStartup(StartupEventArgs e)
  {
    base.OnStartup(e);

    bootstrapper_ = new Bootstrapper();
    bootstrapper_.Start(e.Args);

    // Show throws if no main window has been assigned by the time Start returns.
    Current.MainWindow.Show();
  }
}


}
