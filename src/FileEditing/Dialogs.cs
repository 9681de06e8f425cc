using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Refunctor;

namespace FileEditing
{
    /// <summary>Asks for the name and the folder of a new source file.</summary>
    internal sealed class OpenNewFileDialog : Window
    {
        internal OpenNewFileDialog(string folder)
        {
            Title = "New File";
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            FontSize = 12.0;

            var nameText = new TextBox { MaxLength = 500, Width = 400.0, Height = 25.0, ToolTip = "The file name; .fs is added when it has no extension." };
            var folderText = new TextBox { Text = folder, MaxLength = 500, Width = 400.0, Height = 25.0 };
            var folderButton = new Button { Content = "...", Width = 30.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0) };
            folderButton.Click += (s, e) =>
            {
                var picked = UI.getFolderPath();
                if (picked != null)
                    folderText.Text = picked.Value;
            };
            var errorLabel = new Label { FontSize = 10.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 10.0, 0.0), Foreground = Brushes.Red };
            var okButton = new Button { Content = "OK", Width = 80.0, Height = 25.0, IsDefault = true };
            okButton.Click += (s, e) =>
            {
                var name = nameText.Text.Trim();
                var path = folderText.Text.Trim();
                if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    errorLabel.Content = "Please enter a valid file name!";
                else if (!FileUtility.isValidPath(path))
                    errorLabel.Content = "The folder is invalid or doesn't exist!";
                else
                {
                    FullFileName = Path.Combine(path, Path.HasExtension(name) ? name : name + ".fs");
                    DialogResult = UI.DialogResult.OK;
                    Close();
                }
            };
            var cancelButton = new Button { Content = "Cancel", Width = 80.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0), IsCancel = true };
            cancelButton.Click += (s, e) => Close();

            var buttons = UI.buildRow(null, errorLabel, okButton, cancelButton);
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            var panel = new StackPanel { Margin = new Thickness(10.0) };
            panel.Children.Add(UI.buildRow("File Name:", nameText));
            panel.Children.Add(UI.buildRow("Folder:", folderText, folderButton));
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>OK once a valid name and folder are accepted, else Cancel.</summary>
        public new UI.DialogResult DialogResult { get; private set; } = UI.DialogResult.Cancel;

        public string FullFileName { get; private set; }
    }

    /// <summary>
    /// Edits the program's assembly references on its own copy, which AsmRefCollection returns.
    /// </summary>
    internal sealed class AsmRefDialog : Window
    {
        internal AsmRefDialog(List<AsmRef> references)
        {
            Title = "References";
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 540.0;
            Height = 360.0;
            FontSize = 12.0;
            AsmRefCollection = new ObservableCollection<AsmRef>(references);

            var list = new ListBox { ItemsSource = AsmRefCollection, DisplayMemberPath = "Path", SelectionMode = SelectionMode.Extended, Margin = new Thickness(5.0) };
            var addButton = new Button { Content = "Add...", Width = 80.0, Height = 25.0 };
            addButton.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog { Filter = "Assemblies|*.dll", Multiselect = true, RestoreDirectory = true };
                if (dialog.ShowDialog() == true)
                    foreach (var file in dialog.FileNames)
                        AsmRefCollection.Add(new AsmRef(file));
            };
            var removeButton = new Button { Content = "Remove", Width = 80.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0) };
            removeButton.Click += (s, e) =>
            {
                foreach (var reference in list.SelectedItems.Cast<AsmRef>().ToList())
                    AsmRefCollection.Remove(reference);
            };
            var closeButton = new Button { Content = "Close", Width = 80.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0), IsCancel = true };
            closeButton.Click += (s, e) => Close();

            var buttons = UI.buildRow(null, addButton, removeButton, closeButton);
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            DockPanel.SetDock(buttons, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(list);
            Content = panel;
        }

        public ObservableCollection<AsmRef> AsmRefCollection { get; }
    }

    /// <summary>An assembly the program references.</summary>
    internal sealed class AsmRef
    {
        internal AsmRef(string path)
        {
            Path = path;
        }

        /// <summary>The assembly's path.</summary>
        public string Path { get; }
    }
}
