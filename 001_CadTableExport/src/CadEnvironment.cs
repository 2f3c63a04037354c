/*
 * Reads and writes CAD environment variables through NativeCadInterop, and appends a path to a
 * semicolon-separated variable only if it isn't already listed. AddPath calls GetEnv and SetEnv on
 * a new instance, so reading, checking and writing all go through the same native get/set pair.
 */
using System.Collections.Generic;
using System.Text;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;

namespace CadTableExport
{
    public class CadEnvironment : AbstractEnv
    {
        public override void AddPath(string environmentName, string path)
        {
            var environment = new CadEnvironment();
            var builder = new StringBuilder(environment.GetEnv(environmentName));
            var entries = new List<string>(builder.ToString().Split(';'));
            foreach (var entry in entries)
            {
                // The match ignores case through ToLower, so "C:\Lib" and "c:\lib" count as the
                // same entry. A match returns early and leaves the variable as it was.
                if (entry.ToLower() == path.ToLower())
                {
                    return;
                }
            }

            builder.Append(";" + path);
            environment.SetEnv(environmentName, builder.ToString());
        }

        public override string GetEnv(string envName)
        {
            var buffer = new StringBuilder(16536);
            var interop = new NativeCadInterop();
            interop.CadGetEnv(envName, buffer);
            return buffer.ToString();
        }

        public override void SetEnv(string envName, string envVal)
        {
            var interop = new NativeCadInterop();
            interop.CadSetEnv(envName, envVal);
        }
    }
}
