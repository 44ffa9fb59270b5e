using System;

namespace Ac.Logging
{
  /// <summary>
  /// Log of the installer and remover: each line goes to standard output
  /// </summary>
  public static class CommonMemLog
  {
    public static void WriteLine(string message)
    {
      Console.WriteLine(message);
    }
  }
}
