// Stand-in for the Windows Installer host (msiexec), which can't run here: it does the host's part for
// one custom action. Loads the custom-action assembly, makes a Session from NAME=VALUE arguments, calls
// the named [CustomAction] method; the session logs to standard output; the exit code is 0 on Success.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace CustomActionRunner
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CustomActionRunner.exe <custom action assembly> <custom action> [NAME=VALUE]...");
                return 2;
            }

            MethodInfo action = Assembly.LoadFrom(args[0]).GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(method => method.Name == args[1] && method.IsDefined(typeof(CustomActionAttribute)));
            if (action == null)
            {
                Console.Error.WriteLine($"No custom action {args[1]} in {args[0]}");
                return 2;
            }

            var session = new Session(args.Skip(2).Select(arg => arg.Split(new[] { '=' }, 2))
                                          .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : ""));
            var result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine($"{args[1]} returned {result}");
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
