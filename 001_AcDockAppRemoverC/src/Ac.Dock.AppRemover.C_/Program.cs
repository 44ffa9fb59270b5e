/*
 * Uninstalls each app named on the command line in turn, ignoring every failure.
 */
using Ac.Dock.AppRemover.Controllers;

namespace Ac.Dock.AppRemover
{
  internal class Program
  {
    static void Main(string[] args)
    {
      try
      {
        foreach (string _arg in args)
        {
          // The inner catch keeps one failing app from stopping the rest.
          try
          {
            UninstallAppController _controller = new UninstallAppController(_arg, "");
            _controller.UninstallApp(null, false);
          }
          catch { }
        }
      }
      catch { }
    }
  }
}
