using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Refunctor
{
    /// <summary>
    /// The settings of the console and the program editor, kept between runs in the user's local
    /// application data, and the console's options window.
    /// </summary>
    public static class Options
    {
        static string FSharpFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft F#", "v4.0");

        static string RefunctorFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Refunctor");

        public static FontFamily getFont(string name) => new FontFamily(name);

        /// <summary>How an editor shows its text and indents.</summary>
        [DataContract]
        public sealed class EditorOption
        {
            [DataMember] public string FontName { get; set; }
            [DataMember] public double FontSize { get; set; }
            [DataMember] public double TabSize { get; set; }
            [DataMember] public bool WordWrap { get; set; }
            [DataMember] public bool UseSyntaxHighlighting { get; set; }
            [DataMember] public bool LineNumbering { get; set; }
            [DataMember] public bool ConvertTabsToSpaces { get; set; }
            [DataMember] public bool ShowEndOfLine { get; set; }
            [DataMember] public bool ShowSpaces { get; set; }
            [DataMember] public bool ShowTabs { get; set; }
            public Color FontColor { get; set; }
            public Color BGColor { get; set; }

            // Colours are kept as their "#AARRGGBB" text.
            [DataMember(Name = "FontColor")]
            string FontColorText
            {
                get { return FontColor.ToString(); }
                set { FontColor = (Color)ColorConverter.ConvertFromString(value); }
            }

            [DataMember(Name = "BGColor")]
            string BGColorText
            {
                get { return BGColor.ToString(); }
                set { BGColor = (Color)ColorConverter.ConvertFromString(value); }
            }

            public static EditorOption Default => new EditorOption
            {
                FontName = "Consolas",
                FontSize = 12.0,
                TabSize = 4.0,
                UseSyntaxHighlighting = true,
                ConvertTabsToSpaces = true,
                FontColor = Colors.Black,
                BGColor = Colors.White
            };
        }

        [DataContract]
        public sealed class ProgramEditorOption
        {
            public ProgramEditorOption(string fscPath, string programPath, string compilerOptions, string outputPath, bool loadToReflectAfterCompiled, EditorOption editorOption)
            {
                this.fscPath = fscPath;
                this.programPath = programPath;
                CompilerGlobals = compilerOptions;
                fsharpProgramOutputPath = outputPath;
                this.loadToReflectAfterCompiled = loadToReflectAfterCompiled;
                EditorOption = editorOption;
            }

            /// <summary>The F# compiler.</summary>
            [DataMember] public string fscPath { get; private set; }

            /// <summary>The folder of the source files.</summary>
            [DataMember] public string programPath { get; private set; }

            /// <summary>The arguments passed to the compiler.</summary>
            [DataMember] public string CompilerGlobals { get; private set; }

            /// <summary>The folder of the compiled programs.</summary>
            [DataMember] public string fsharpProgramOutputPath { get; private set; }

            [DataMember] public bool loadToReflectAfterCompiled { get; private set; }

            [DataMember] public EditorOption EditorOption { get; private set; }

            /// <summary>The values the options window falls back on for blank boxes.</summary>
            public static ProgramEditorOption Default => new ProgramEditorOption(
                Path.Combine(FSharpFolder, "Fsc.exe"),
                Path.Combine(RefunctorFolder, "Programs"),
                " -g --debug:full --target:exe --utf8output ",
                Path.Combine(RefunctorFolder, "Output"),
                true,
                EditorOption.Default);

            public static ProgramEditorOption Load() => ReadSettings("ProgramEditor", Default);

            public void Save() => WriteSettings("ProgramEditor", this);
        }

        [DataContract]
        public sealed class InteractiveOption
        {
            public InteractiveOption(string interactivePath, string arguments, EditorOption editorSettings)
            {
                InteractivePath = interactivePath;
                Arguments = arguments;
                EditorSettings = editorSettings;
            }

            /// <summary>F# Interactive, fsi.exe.</summary>
            [DataMember] public string InteractivePath { get; private set; }

            [DataMember] public string Arguments { get; private set; }

            [DataMember] public EditorOption EditorSettings { get; private set; }

            /// <summary>The interpreter beside the default compiler; its console input is piped.</summary>
            public static InteractiveOption Default => new InteractiveOption(Path.Combine(FSharpFolder, "Fsi.exe"), "--readline-", EditorOption.Default);

            /// <summary>The saved settings, else Default.</summary>
            public static InteractiveOption Load() => ReadSettings("Interactive", Default);

            public void Save() => WriteSettings("Interactive", this);
        }

        static T ReadSettings<T>(string name, T fallback)
        {
            var file = Path.Combine(RefunctorFolder, name + ".xml");
            if (File.Exists(file))
                try
                {
                    using (var stream = File.OpenRead(file))
                        return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
                }
                catch (SerializationException)
                {
                }
            return fallback;
        }

        static void WriteSettings<T>(string name, T value)
        {
            Directory.CreateDirectory(RefunctorFolder);
            using (var stream = File.Create(Path.Combine(RefunctorFolder, name + ".xml")))
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
        }

        /// <summary>
        /// The console's options window: the interpreter, its arguments and the editor options.
        /// Reset and OK apply their setting to the console, restarting the session when the
        /// interpreter or its arguments change; Cancel changes nothing.
        /// </summary>
        internal sealed class FSPadOptionsWindow : Window
        {
            readonly InteractiveOption setting;
            readonly InteractiveConsole console;

            internal FSPadOptionsWindow(InteractiveOption setting, InteractiveConsole console)
            {
                this.setting = setting;
                this.console = console;
                Title = "F# Interactive Options";
                WindowStyle = WindowStyle.ToolWindow;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Width = 640.0;
                Height = 540.0;
                ResizeMode = ResizeMode.NoResize;
                FontSize = 12.0;

                var pathText = new TextBox { Text = setting.InteractivePath, MaxLength = 500, Width = 400.0, Height = 25.0, ToolTip = "The path to fsi.exe." };
                var pathButton = new Button { Content = "...", Width = 30.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0) };
                pathButton.Click += (s, e) =>
                {
                    var dialog = new Microsoft.Win32.OpenFileDialog { DefaultExt = ".exe", Filter = "fsi|fsi.exe", RestoreDirectory = true };
                    if (dialog.ShowDialog() == true)
                        pathText.Text = dialog.FileName;
                };
                var argumentsText = new TextBox { Text = setting.Arguments, MaxLength = 500, Width = 400.0, Height = 25.0, ToolTip = "The command line arguments passed to fsi.exe." };
                var editorConfigPad = new EditorConfig.EditorConfigPad(setting.EditorSettings);
                var errorLabel = new Label { FontSize = 10.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 10.0, 0.0), Foreground = Brushes.Red };

                var resetButton = new Button { Content = "Reset", Width = 80.0, Height = 25.0 };
                resetButton.Click += (s, e) => Apply(InteractiveOption.Default);
                var okButton = new Button { Content = "OK", Width = 80.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0), IsDefault = true };
                okButton.Click += (s, e) =>
                {
                    if (!string.IsNullOrWhiteSpace(pathText.Text) && !File.Exists(pathText.Text.Trim()))
                        errorLabel.Content = "The given F# Interactive path is not found!";
                    else
                        Apply(new InteractiveOption(pathText.Text.Trim(), argumentsText.Text.Trim(), editorConfigPad.Settings.Value));
                };
                var cancelButton = new Button { Content = "Cancel", Width = 80.0, Height = 25.0, Margin = new Thickness(5.0, 0.0, 0.0, 0.0), IsCancel = true };
                cancelButton.Click += (s, e) => Close();

                var interactiveGroup = new StackPanel();
                interactiveGroup.Children.Add(UI.buildRow("F# Interactive Path:", pathText, pathButton));
                interactiveGroup.Children.Add(UI.buildRow("F# Interactive Startup:", argumentsText));
                var buttons = UI.buildRow(null, errorLabel, resetButton, okButton, cancelButton);
                buttons.HorizontalAlignment = HorizontalAlignment.Right;

                var grid = new Grid { Margin = new Thickness(10.0) };
                foreach (var height in new[] { GridLength.Auto, new GridLength(1.0, GridUnitType.Star), GridLength.Auto })
                    grid.RowDefinitions.Add(new RowDefinition { Height = height });
                foreach (var part in new UIElement[] { new GroupBox { Header = "F# Interactive Options", Content = interactiveGroup }, editorConfigPad, buttons })
                {
                    Grid.SetRow(part, grid.Children.Count);
                    grid.Children.Add(part);
                }
                Content = grid;
            }

            internal void ShowModalDialog() => ShowDialog();

            void Apply(InteractiveOption option)
            {
                console.SetSetting(option);
                if (option.InteractivePath != setting.InteractivePath || option.Arguments != setting.Arguments)
                    console.RestartFSIProcess();
                Close();
            }
        }
    }
}
