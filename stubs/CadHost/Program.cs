// Stand-in of the CAD host program: loads the plug-in and runs its commands and LISP functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;

namespace CadHost
{
    // CadHost.exe <plug-in assembly> [drawing]. Each input line is a command name, a system
    // variable ("FILEDIA 0") or a LISP call (NAME "arg" ...); prompts read the following lines.
    internal static class Program
    {
        private static readonly Dictionary<string, MethodInfo> Commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, MethodInfo> LispFunctions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<IExtensionApplication> Applications = new List<IExtensionApplication>();

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CadHost.exe <plug-in assembly> [drawing]");
                return 2;
            }
            if (args.Length > 1)
            {
                Application.DocumentManager.Open(args[1], false);
            }
            else
            {
                Application.DocumentManager.Add("");
            }
            Load(Assembly.LoadFrom(args[0]));
            string line;
            while ((line = Editor.ReadLine("\nCommand: ")) != null)
            {
                Run(line);
                while (Document.Pending.Count > 0)
                {
                    foreach (string queued in Document.Pending.Dequeue().Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0))
                    {
                        Console.WriteLine("\nCommand: " + queued);
                        Run(queued);
                    }
                }
            }
            foreach (IExtensionApplication application in Applications)
            {
                Try(application.Terminate);
            }
            return 0;
        }

        private static void Load(Assembly plugin)
        {
            Type[] types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
                Try(() =>
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        foreach (CommandMethodAttribute command in method.GetCustomAttributes<CommandMethodAttribute>())
                        {
                            Commands[command.GlobalName] = method;
                        }
                        foreach (LispFunctionAttribute function in method.GetCustomAttributes<LispFunctionAttribute>())
                        {
                            LispFunctions[function.GlobalName] = method;
                        }
                    }
                });
            }
            foreach (Type type in types.Where(IsApplication))
            {
                Try(() =>
                {
                    var application = (IExtensionApplication)Activator.CreateInstance(type);
                    Applications.Add(application);
                    application.Initialize();
                });
            }
        }

        // A type whose fields cannot load here (WPF under Mono) is not an application to start.
        private static bool IsApplication(Type type)
        {
            try
            {
                return typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
                return false;
            }
        }

        private static object Invoke(MethodInfo method, params object[] arguments)
        {
            // Here an instance command or LISP method gets a new object of its class on every
            // call, whereas the CAD host creates one instance per document and reuses it.
            return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), arguments);
        }

        private static void Run(string line)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            if (line.Length == 0)
            {
                return;
            }
            if (line.StartsWith("("))
            {
                // Only calls whose arguments are all double-quoted strings are accepted here,
                // whereas real LISP takes any expression as an argument.
                Match call = Regex.Match(line, @"^\(\s*([^\s()""]+)((?:\s+""(?:[^""\\]|\\.)*"")*)\s*\)$");
                if (!call.Success || !LispFunctions.TryGetValue(call.Groups[1].Value, out MethodInfo function))
                {
                    Console.WriteLine("; error: no function definition: " + line);
                    document?.OnLispCancelled();
                    return;
                }
                TypedValue[] values = Regex.Matches(call.Groups[2].Value, @"""((?:[^""\\]|\\.)*)""").Cast<Match>()
                    .Select(m => new TypedValue((int)LispDataType.Text, Regex.Unescape(m.Groups[1].Value))).ToArray();
                ResultBuffer result = null;
                if (Try(() => result = (ResultBuffer)Invoke(function, values.Length == 0 ? null : new ResultBuffer(values))))
                {
                    TypedValue[] items = result?.AsArray() ?? new TypedValue[0];
                    string text = string.Join(" ", items.Select(v => v.TypeCode == (int)LispDataType.Text ? "\"" + Convert.ToString(v.Value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : Convert.ToString(v.Value)));
                    Console.WriteLine(items.Length == 0 ? "nil" : items.Length == 1 ? text : "(" + text + ")");
                    document?.OnLispEnded();
                }
                else
                {
                    document?.OnLispCancelled();
                }
                return;
            }
            string[] words = line.Split(new[] { ' ' }, 2);
            // CommandFlags on CommandMethod are not looked at here, whereas the host applies them,
            // for example for modal, session or UsePickSet commands.
            if (Commands.TryGetValue(words[0], out MethodInfo command))
            {
                if (!Try(() => Invoke(command)))
                {
                    document?.OnCommandCancelled(words[0]);
                }
            }
            else
            {
                try
                {
                    Application.GetSystemVariable(words[0]);
                    if (words.Length == 2)
                    {
                        Application.SetSystemVariable(words[0], short.TryParse(words[1], out short number) ? (object)number : words[1].Trim('"'));
                    }
                    Console.WriteLine(words[0].ToUpperInvariant() + " = " + Application.GetSystemVariable(words[0]));
                }
                catch (ArgumentException)
                {
                    Console.WriteLine("Unknown command \"" + words[0].ToUpperInvariant() + "\".");
                }
            }
        }
    }
}
