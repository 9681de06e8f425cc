using System;
using System.Windows.Controls;
using Reflector;

namespace Refunctor
{
    /// <summary>The add-in's start: the class the host loads.</summary>
    public sealed class RefunctorPackage : IPackage
    {
        /// <summary>Registers the "Refunctor" window, holding both pads, and shows it.</summary>
        public void Load(IServiceProvider serviceProvider)
        {
            var pads = new TabControl();
            pads.Items.Add(new TabItem { Header = "F# Interactive", Content = new InteractiveConsole() });
            pads.Items.Add(new TabItem { Header = "F# Program", Content = new FileEditing.ProgramEditor(serviceProvider) });
            var windowManager = (IWindowManager)serviceProvider.GetService(typeof(IWindowManager));
            windowManager.Windows.Add("Refunctor", pads, "Refunctor").Visible = true;
        }
    }
}
