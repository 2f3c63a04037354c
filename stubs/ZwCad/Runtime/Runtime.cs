// Stand-in of the CAD host's API (ZwSoft.ZwCAD.Runtime), written from the plug-in's calls.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CadHost")]

namespace ZwSoft.ZwCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 1
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        /// <summary>
        /// This stub drops the flags argument; the host's CommandMethodAttribute keeps them in its
        /// Flags property.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName)
        {
        }

        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
