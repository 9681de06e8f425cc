// Stand-in for the disassembler host program, which is not to be had: it loads the add-in whose
// assembly is named on its command line, serves it a window manager and an assembly manager, and
// shows the windows. Its own "DisassemblerWindow" lists the loaded assemblies; it disassembles
// nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Reflector.CodeModel;

namespace Reflector
{
    static class Host
    {
        [STAThread]
        static void Main(string[] args)
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var windows = new WindowManager();
            var assemblies = new AssemblyManager();
            windows.Add("DisassemblerWindow", new ListBox { ItemsSource = assemblies.Loaded, DisplayMemberPath = "Location" }, "Disassembler").Visible = true;

            var services = new ServiceContainer();
            services.AddService(typeof(IWindowManager), windows);
            services.AddService(typeof(IAssemblyManager), assemblies);
            var package = Assembly.LoadFrom(args[0]).GetTypes().First(t => typeof(IPackage).IsAssignableFrom(t) && !t.IsAbstract);
            ((IPackage)Activator.CreateInstance(package)).Load(services);
            app.Run();
        }
    }

    sealed class WindowManager : IWindowManager, IWindowCollection
    {
        readonly Dictionary<string, IWindow> windows = new Dictionary<string, IWindow>();

        public IWindowCollection Windows => this;

        public IWindow this[string identifier] => windows[identifier];

        public IWindow Add(string identifier, object content, string caption) => windows[identifier] = new HostWindow(content, caption);
    }

    /// <summary>A WPF window; closing one that is not the main window only hides it.</summary>
    sealed class HostWindow : IWindow
    {
        readonly Window window;

        internal HostWindow(object content, string caption)
        {
            window = new Window { Content = content, Title = caption, Width = 800.0, Height = 600.0 };
            window.Closing += (s, e) =>
            {
                if (window != Application.Current.MainWindow)
                {
                    e.Cancel = true;
                    window.Hide();
                }
            };
        }

        public bool Visible
        {
            get { return window.IsVisible; }
            set
            {
                if (value)
                    window.Show();
                else
                    window.Hide();
            }
        }
    }

    sealed class AssemblyManager : IAssemblyManager
    {
        internal readonly AssemblyList Loaded = new AssemblyList();

        public IAssemblyCollection Assemblies => Loaded;

        /// <summary>Records the assembly at location.</summary>
        public IAssembly LoadFile(string location)
        {
            var assembly = new LoadedAssembly(location);
            Loaded.Add(assembly);
            return assembly;
        }
    }

    sealed class AssemblyList : ObservableCollection<IAssembly>, IAssemblyCollection
    {
    }

    sealed class LoadedAssembly : IAssembly
    {
        internal LoadedAssembly(string location)
        {
            Location = location;
        }

        public string Location { get; }
    }
}
