// Stand-in for Windows Installer (Microsoft.Deployment.WindowsInstaller), the host that loads and
// calls the custom actions: the real assembly calls msi.dll, which can't run here. Only the members
// that the custom actions and stubs/CustomActionRunner call.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// An install session: its properties, its log and its messages to the setup UI
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> properties;

        public Session(IDictionary<string, string> properties)
        {
            this.properties = new Dictionary<string, string>(properties);
        }

        /// <summary>
        /// The property's value, "" when unset
        /// </summary>
        public string this[string property]
        {
            get { return properties.TryGetValue(property, out var value) ? value : ""; }
        }

        /// <summary>
        /// The data that the installer hands to a deferred custom action
        /// </summary>
        public CustomActionData CustomActionData
        {
            get { return new CustomActionData(this["CustomActionData"]); }
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        /// <summary>
        /// Shows the text of an action start; progress messages have nothing to show here
        /// </summary>
        public void Message(InstallMessage messageType, Record record)
        {
            if (messageType == InstallMessage.ActionStart)
            {
                Log(record.GetString(2));
            }
        }
    }

    /// <summary>
    /// Custom action data in the form Key=Value;Key=Value
    /// </summary>
    public class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string keyValueList)
        {
            foreach (string pair in keyValueList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                this[equals < 0 ? pair : pair.Substring(0, equals)] = equals < 0 ? "" : pair.Substring(equals + 1);
            }
        }
    }

    public enum InstallMessage
    {
        ActionStart = 0x08000000,
        Progress = 0x0A000000
    }

    public enum ActionResult
    {
        Success = 0,
        Failure = 3
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
