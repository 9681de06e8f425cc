// Stand-in for the disassembler host's add-in API (Reflector, Reflector.CodeModel), which is not to
// be had: the members this add-in calls, and what the host needs to load it.
using System;
using System.Collections;

namespace Reflector
{
    /// <summary>An add-in: the host creates it and calls Load.</summary>
    public interface IPackage
    {
        void Load(IServiceProvider serviceProvider);
    }

    public interface IWindowManager
    {
        IWindowCollection Windows { get; }
    }

    public interface IWindowCollection
    {
        IWindow this[string identifier] { get; }

        /// <summary>Registers a window showing content; it stays hidden until made visible.</summary>
        IWindow Add(string identifier, object content, string caption);
    }

    public interface IWindow
    {
        bool Visible { get; set; }
    }
}

namespace Reflector.CodeModel
{
    public interface IAssemblyManager
    {
        IAssemblyCollection Assemblies { get; }

        IAssembly LoadFile(string location);
    }

    public interface IAssemblyCollection : IEnumerable
    {
        bool Remove(IAssembly value);
    }

    public interface IAssembly
    {
        string Location { get; }
    }
}
