/*
 * Builds a fixed-size WPF options window where the user edits program settings: compiler
 * arguments, compiler path, source folder, output folder, a load-after-build flag and an embedded
 * editor configuration panel. The constructor creates the input controls as fields first, then
 * calls buildProgramOptionGroup, which places those same field instances into a group box, so the
 * fields must exist before that call. Reset, OK and Cancel each record a result in
 * optionDialogResult and close the window. Only OK, and only after its path checks pass, replaces
 * setting with a new ProgramEditorOption built from the boxes, filling blank boxes with defaults.
 * Callers read Settings and DialogResult after the window closes; after Cancel or Reset, Settings
 * still holds the value passed to the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Refunctor
{
    /// <summary>
    /// Has no members of its own; it only holds the nested window class.
    /// </summary>
    public static class ProgramPadOptionDialog
    {
        /// <summary>
        /// The window keeps two outcomes of a session, the chosen setting and how the window was
        /// closed. The button callbacks write them and the Settings and DialogResult properties
        /// read them.
        /// </summary>
        [Serializable]
        public class ProgramOptionWindow : System.Windows.Window
        {
            /// <summary>
            /// Order matters here: every field control is created before buildProgramOptionGroup
            /// runs, because that method adds the field instances to its panels. The boxes are
            /// filled from defaultValue only at the end, after the layout is built.
            /// </summary>
            public ProgramOptionWindow(Options.ProgramEditorOption defaultValue)
            {
                // This sample code implements a custom OK,Cancel,Reset dialog box
                // for Refunctor by using WPF.
                Title = "Options";
                WindowStyle = WindowStyle.ToolWindow;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Width = 640.0;
                Height = 540.0;
                ShowInTaskbar = true;
                SnapsToDevicePixels = true;
                ResizeMode = ResizeMode.NoResize; // fixed dialog size.
                FontSize = 12.0;

                //-------------------------------------
                // UI Controls
                //

                // Layout Grid
                var grid = new System.Windows.Controls.Grid();
                grid.Margin = new Thickness(10, 10, 10, 10);


                // F# Compiler Startup Options
                compilerOptionsText = new System.Windows.Controls.TextBox();
                // MaxLength limits only what the user types. Text assigned from defaultValue at
                // the end is not cut to 500 characters.
                compilerOptionsText.MaxLength = 500;
                compilerOptionsText.Width = 400.0;
                compilerOptionsText.Height = 25.0;
                compilerOptionsText.FontWeight = System.Windows.FontWeights.Normal;
                // TabIndex values 1 to 7 set the keyboard order through the four boxes and three
                // browse buttons. The check box and the dialog buttons have no TabIndex, so they
                // keep the default order after these.
                compilerOptionsText.TabIndex = 1;
                compilerOptionsText.ToolTip = "The command line arguments passed to fsc.exe.";


                // F# Compiler Path:
                fscPathText = new System.Windows.Controls.TextBox();
                fscPathText.MaxLength = 500;
                fscPathText.Width = 400.0;
                fscPathText.Height = 25.0;
                fscPathText.FontWeight = FontWeights.Normal;
                fscPathText.TabIndex = 2;
                fscPathText.ToolTip = "The path to fsc.exe.";
                // This browse button is wired to setFscPath inside buildProgramOptionGroup, not
                // here.
                fscPathButton = new System.Windows.Controls.Button();
                fscPathButton.Content = "...";
                fscPathButton.Height = 25.0;
                fscPathButton.Width = 30.0;
                fscPathButton.Margin = new System.Windows.Thickness(5.0, 0.0, 0.0, 0.0);
                fscPathButton.FontWeight = System.Windows.FontWeights.Normal;
                fscPathButton.TabIndex = 3;


                // Source File Path:
                sourceFilePathText = new System.Windows.Controls.TextBox();
                sourceFilePathText.MaxLength = 500;
                sourceFilePathText.Width = 400.0;
                sourceFilePathText.Height = 25.0;
                sourceFilePathText.FontWeight = FontWeights.Normal;
                sourceFilePathText.TabIndex = 4;
                sourceFilePathText.ToolTip = "The path to save the current program file.";
                // Wired in buildProgramOptionGroup to a folder picker that fills
                // sourceFilePathText.
                saveFilePathButton = new System.Windows.Controls.Button();
                saveFilePathButton.Content = "...";
                saveFilePathButton.Height = 25.0;
                saveFilePathButton.Width = 30.0;
                saveFilePathButton.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
                saveFilePathButton.FontWeight = System.Windows.FontWeights.Normal;
                saveFilePathButton.TabIndex = 5;


                // Output File Path:
                outputPathText = new System.Windows.Controls.TextBox();

                outputPathText.MaxLength = 500;
                outputPathText.Width = 400.0;
                outputPathText.Height = 25.0;
                outputPathText.FontWeight = System.Windows.FontWeights.Normal;
                outputPathText.TabIndex = 6;
                outputPathText.ToolTip = "The path to save the compiled output of current program file.";
                outputPathButton = new System.Windows.Controls.Button();
                outputPathButton.Content = "...";
                outputPathButton.Height = 25.0;
                outputPathButton.Width = 30.0;
                outputPathButton.Margin = new System.Windows.Thickness(5.0, 0.0, 0.0, 0.0);
                outputPathButton.FontWeight = System.Windows.FontWeights.Normal;
                outputPathButton.TabIndex = 7;
                

                // Load this assembly into Reflector after building
                loadToReflectorAfterBuildChkBox = new System.Windows.Controls.CheckBox();
                loadToReflectorAfterBuildChkBox.Content = "Load output assembly into Reflector after building";
                // The 150 left margin matches the 150-wide labels in front of each text box. Both
                // the check box panel and the text box panels have a 5 left margin, so the check
                // box lines up under the boxes.
                loadToReflectorAfterBuildChkBox.Margin = new Thickness(150.0, 0.0, 0.0, 0.0);
                loadToReflectorAfterBuildChkBox.FontWeight = System.Windows.FontWeights.Normal;
                loadToReflectorAfterBuildChkBox.HorizontalAlignment = HorizontalAlignment.Left;


                // Error Label 
                var errorLabel = new System.Windows.Controls.Label();
                errorLabel.FontSize = 10.0;
                errorLabel.Height = 25.0;
                errorLabel.FontWeight = System.Windows.FontWeights.Normal;
                errorLabel.HorizontalAlignment = HorizontalAlignment.Left;
                errorLabel.Margin = new Thickness(5.0, 0.0, 10.0, 0.0);
                errorLabel.Foreground = System.Windows.Media.Brushes.Red;


                // Button Definitions
                var resetButton = new System.Windows.Controls.Button();
                resetButton.Content = "Reset";
                resetButton.Height = 25.0;
                resetButton.Width = 80.0;
                resetButton.HorizontalAlignment = HorizontalAlignment.Left;

                var okButton = new System.Windows.Controls.Button();
                okButton.Content = "OK";
                okButton.Height = 25.0;
                okButton.Width = 80.0;
                okButton.HorizontalAlignment = HorizontalAlignment.Left;
                okButton.Margin = new System.Windows.Thickness( 5.0, 0.0, 0.0, 0.0 );
                // IsDefault makes Enter raise this button's Click, so pressing Enter in any box
                // runs the same validation as clicking OK.
                okButton.IsDefault = true;

                var cancelButton = new System.Windows.Controls.Button();
                cancelButton.Content = "Cancel";
                cancelButton.Height = 25.0;
                cancelButton.Width = 80.0;
                cancelButton.HorizontalAlignment = HorizontalAlignment.Left;
                cancelButton.Margin = new System.Windows.Thickness(5.0, 0.0, 0.0, 0.0);
                // IsCancel makes Escape raise Click on this button, which goes through
                // cancelCallback.
                cancelButton.IsCancel = true;


                // Editor option panel 
                var editorConfigPad = new EditorConfig.EditorConfigPad(defaultValue.EditorOption);


                //-------------------------------------
                // Attributes
                //
                this.setting = defaultValue;
                // Starting at Cancel means closing through the title bar, without pressing any
                // button, reports Cancel to the caller.
                this.optionDialogResult = UI.DialogResult.Cancel;


                //
                // C# code implements Event Handlers for Controls
                //

                // Reset button callback
                Action<RoutedEventArgs> resetCallback = (e) =>
                {
                    this.optionDialogResult = UI.DialogResult.Reset;                    
                    Close();
                };

                // Adapts an Action taking only the event args into a RoutedEventHandler that
                // ignores the sender. The OK and Cancel adapters below follow the same pattern.
                Func<Action<RoutedEventArgs>, RoutedEventHandler> setResetDelegate = (callback) => new System.Windows.RoutedEventHandler((object sender, RoutedEventArgs e) => callback(e));


                // OK button callback
                Action<RoutedEventArgs> okCallback = (e) =>
                {                    

                    // The checks run in order on the trimmed text, skipping a blank box, which
                    // takes its default below. Only the first one that fails writes its message
                    // to the error label. The window then stays open with
                    // the previous values, so the user can correct the entry and press OK again.
                    if (!string.IsNullOrWhiteSpace(fscPathText.Text) && !System.IO.File.Exists(fscPathText.Text.Trim()))
                    {
                        errorLabel.Content = "The given F# compiler path is not found!";
                    }
                    else if (!string.IsNullOrWhiteSpace(outputPathText.Text) && !FileUtility.isValidPath(outputPathText.Text.Trim()))
                    {
                        errorLabel.Content = "Output File Path is invalid or doesn't exist!";
                    }
                    else if (!string.IsNullOrWhiteSpace(sourceFilePathText.Text) && !FileUtility.isValidPath(sourceFilePathText.Text.Trim()))
                    {
                        errorLabel.Content = "Source File Path is invalid or doesn't exist!";
                    }
                    else
                    {
                        // Each of the four values follows one rule: blank or whitespace-only text
                        // takes a fixed default, and any other text is used trimmed. For example,
                        // "  --optimize+  " becomes "--optimize+", while "   " gives the default.
                        string compilerOptions;
                        if (string.IsNullOrWhiteSpace(compilerOptionsText.Text))
                        {
                            // The default arguments keep their leading and trailing spaces, unlike
                            // typed arguments, which are trimmed.
                            compilerOptions = " -g --debug:full --target:exe --utf8output ";
                        }
                        else
                        {
                            compilerOptions = compilerOptionsText.Text.Trim();
                        }

                        string fscPath;
                        if (string.IsNullOrWhiteSpace(fscPathText.Text))
                        {
                            // The default compiler path is a fixed location under the Program
                            // Files folder. Only a typed path is checked with File.Exists above,
                            // so this default passes even if no file exists there.
                            fscPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\Microsoft F#\\v4.0\\Fsc.exe");
                        }
                        else
                        {
                            fscPath = fscPathText.Text.Trim();
                        }

                        string sourceFilePath;
                        if (string.IsNullOrWhiteSpace(sourceFilePathText.Text))
                        {
                            // The default source folder sits under the local application data
                            // folder. Like the output default, it skips the isValidPath check that
                            // applies to typed paths.
                            sourceFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Refunctor\\Programs");
                        }
                        else
                        {
                            sourceFilePath = sourceFilePathText.Text.Trim();
                        }

                        string outputPath;
                        if (string.IsNullOrWhiteSpace(outputPathText.Text))
                        {
                            outputPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Refunctor\\Output");
                        }
                        else
                        {
                            outputPath = outputPathText.Text.Trim();
                        }

                        // The argument order is compiler path, source path, compiler arguments,
                        // output path, load flag, editor settings. This differs from the order of
                        // the boxes on screen, so it must stay matched to the constructor's
                        // parameters if either changes.
                        this.setting = new Options.ProgramEditorOption(
                                            fscPath,
                                            sourceFilePath,
                                            compilerOptions,
                                            outputPath,
                                            loadToReflectorAfterBuildChkBox.IsChecked.Value,
                                            (editorConfigPad.Settings).Value );
                        // The result is set before Close, so it is already in place when the
                        // caller reads DialogResult after the window closes.
                        this.optionDialogResult = UI.DialogResult.OK;
                        Close();
                    }

                    
                };

                Func<Action<RoutedEventArgs>, RoutedEventHandler> setOKDelegate = (callback) => new System.Windows.RoutedEventHandler((object sender, RoutedEventArgs e) => callback(e));


                // Cancel button callback
                Action<RoutedEventArgs> cancelCallback = (e) =>
                {
                    // Cancel leaves setting untouched, matching the initial Cancel state used when
                    // the window is closed from the title bar.
                    this.optionDialogResult = UI.DialogResult.Cancel;

                    Close();
                };


                Func<Action<RoutedEventArgs>, System.Windows.RoutedEventHandler> setCancelDelegate = (callback) => new System.Windows.RoutedEventHandler((object sender, RoutedEventArgs e) => callback(e));


                //-------------------------------------
                // UI Layout
                //

                // RowDefinitions
                var autoRowHeight = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Auto);
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = autoRowHeight });
                var starRowHeight = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = starRowHeight });
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = autoRowHeight });
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = autoRowHeight });


                // Program Option Group Control
                var programOptionGroup = buildProgramOptionGroup();
                System.Windows.Controls.Grid.SetRow(programOptionGroup, 0);
                grid.Children.Add(programOptionGroup);


                // Editor option panel 
                System.Windows.Controls.Grid.SetRow(editorConfigPad, 1);
                grid.Children.Add(editorConfigPad);


                // Rectangle control
                var rect = new System.Windows.Shapes.Rectangle();
                rect.StrokeThickness = 1.0;
                rect.Stroke = System.Windows.Media.Brushes.Silver;
                rect.Margin = new System.Windows.Thickness(0.0, 7.0, 0.0, 5.0);
                System.Windows.Controls.Grid.SetRow(rect, 2);
                grid.Children.Add(rect);


                // Buttons
                var buttonStackPanel = new System.Windows.Controls.StackPanel();
                buttonStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                buttonStackPanel.Margin = new System.Windows.Thickness(0.0, 5.0, 0.0, 5.0);
                buttonStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                System.Windows.Controls.Grid.SetRow(buttonStackPanel, 3);
                buttonStackPanel.Children.Add(errorLabel);

                // Each dialog button gets exactly one Click handler, attached here.
                resetButton.Click += setResetDelegate(resetCallback);
                buttonStackPanel.Children.Add(resetButton);

                okButton.Click += setOKDelegate(okCallback);
                buttonStackPanel.Children.Add(okButton);

                cancelButton.Click += setCancelDelegate(cancelCallback);
                buttonStackPanel.Children.Add(cancelButton);

                grid.Children.Add(buttonStackPanel);


                //-------------------------------------
                // Set OptionPanel Values
                //

                compilerOptionsText.Text = defaultValue.CompilerGlobals;
                fscPathText.Text = defaultValue.fscPath;
                sourceFilePathText.Text = defaultValue.programPath;
                outputPathText.Text = defaultValue.fsharpProgramOutputPath;
                loadToReflectorAfterBuildChkBox.IsChecked = defaultValue.loadToReflectAfterCompiled;


                //
                // Make the UI display
                //
                Content = grid;
            }

            /// <summary>
            /// Returns defaultValue until an OK passes its checks, then the newly built option.
            /// </summary>
            public Options.ProgramEditorOption Settings
            {
                get
                {
                    return this.setting;
                }
            }


            /// <summary>
            /// Returns the value recorded by the button callbacks. Code that reaches the window
            /// through this class's type gets this property rather than the bool? DialogResult
            /// inherited from Window.
            /// </summary>
            public UI.DialogResult DialogResult
            {
                get
                {
                    return this.optionDialogResult;
                }
            }

            /// <summary>
            /// Opens a file picker filtered to files named fsc.exe. Only a confirmed choice writes
            /// its full path into the box. ShowDialog returns bool?, and the == true test treats
            /// both false and null as a cancel that leaves the box unchanged.
            /// </summary>
            internal void setFscPath()
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.Filter = "fsc|fsc.exe";
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == true)
                {
                    this.fscPathText.Text = openFileDialog.FileName;
                }
            }

            /// <summary>
            /// Builds five auto-height rows, one horizontal panel per row: compiler arguments,
            /// compiler path, source path, output path and the check box. It adds the shared field
            /// controls, so it must be called only once per window. A WPF element already placed in
            /// one parent cannot be added to a second one.
            /// </summary>
            internal GroupBox buildProgramOptionGroup()
            {
                var groupControl = new GroupBox();
                groupControl.Header = "Program Options";
                groupControl.FontSize = 11.5;
                groupControl.FontWeight = FontWeights.SemiBold;

                Grid grid = new System.Windows.Controls.Grid();

                // Only the count of five matters. Each value adds one Auto row, and the value
                // itself is unused.
                var rowDefinitions = from x in Enumerable.Range(1, 5) select x;
                rowDefinitions.ToList().ForEach(delegate(System.Int32 row)
                                                    {
                                                        grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Auto) });
                                                    });


                System.Windows.Controls.StackPanel compilerOptionsStackPanel = new System.Windows.Controls.StackPanel();
                compilerOptionsStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                compilerOptionsStackPanel.Margin = new System.Windows.Thickness(5.0, 5.0, 0.0, 0.0);
                System.Windows.Controls.Grid.SetRow(compilerOptionsStackPanel, 0);

                System.Windows.Controls.Label compilerOptionsLabel = new System.Windows.Controls.Label();
                compilerOptionsLabel.Content = "F# Compiler Startup:";
                compilerOptionsLabel.Width = 150.0;
                compilerOptionsLabel.FontWeight = System.Windows.FontWeights.Normal;
                compilerOptionsStackPanel.Children.Add(compilerOptionsLabel);
                compilerOptionsStackPanel.Children.Add(this.compilerOptionsText);
                grid.Children.Add(compilerOptionsStackPanel);


                System.Windows.Controls.StackPanel fscPathStackPanel = new System.Windows.Controls.StackPanel();
                fscPathStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                fscPathStackPanel.Margin = new System.Windows.Thickness(5.0, 5.0, 0.0, 0.0);
                System.Windows.Controls.Grid.SetRow(fscPathStackPanel, 1);

                System.Windows.Controls.Label fscPathLabel = new System.Windows.Controls.Label();
                fscPathLabel.Content = "F# Compiler Path:";
                fscPathLabel.Width = 150.0;
                fscPathLabel.FontWeight = System.Windows.FontWeights.Normal;
                fscPathStackPanel.Children.Add(fscPathLabel);

                fscPathStackPanel.Children.Add(this.fscPathText);
                // A curried helper: given a button, it returns an action that attaches a callback
                // to that button's Click. For example, setCallback(fscPathButton)(cb) adds one
                // handler that calls cb with the event args.
                Func<System.Windows.Controls.Button, Action<Action<RoutedEventArgs>>> setCallback = (System.Windows.Controls.Button eventTarget) =>
                    (Action<RoutedEventArgs> callback) =>
                        eventTarget.Click += new RoutedEventHandler((object sender, RoutedEventArgs e) => callback(e));

                setCallback(fscPathButton)(e => this.setFscPath());
                fscPathStackPanel.Children.Add(this.fscPathButton);
                grid.Children.Add(fscPathStackPanel);


                System.Windows.Controls.StackPanel saveFilePathStackPanel = new System.Windows.Controls.StackPanel();
                saveFilePathStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                saveFilePathStackPanel.Margin = new System.Windows.Thickness(5.0, 5.0, 0.0, 0.0);
                System.Windows.Controls.Grid.SetRow(saveFilePathStackPanel, 2);

                System.Windows.Controls.Label saveFilePathLabel = new System.Windows.Controls.Label();

                saveFilePathLabel.Content = "Source File Path:";
                saveFilePathLabel.Width = 150.0;
                saveFilePathLabel.FontWeight = System.Windows.FontWeights.Normal;
                saveFilePathStackPanel.Children.Add(saveFilePathLabel);
                saveFilePathStackPanel.Children.Add(this.sourceFilePathText);
                // Uses a folder picker rather than a file picker. A null result leaves the box
                // unchanged; otherwise the box gets the result's Value.
                setCallback(this.saveFilePathButton)(delegate(RoutedEventArgs e)
                {
                    var _value = UI.getFolderPath();
                    if (_value != null)
                    {
                        var path = _value.Value;
                        this.sourceFilePathText.Text = path;
                    }
                });

                saveFilePathStackPanel.Children.Add(this.saveFilePathButton);
                grid.Children.Add(saveFilePathStackPanel);


                System.Windows.Controls.StackPanel outputFilePathStackPanel = new System.Windows.Controls.StackPanel();
                outputFilePathStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                outputFilePathStackPanel.Margin = new System.Windows.Thickness(5.0, 5.0, 0.0, 0.0);
                System.Windows.Controls.Grid.SetRow(outputFilePathStackPanel, 3);

                System.Windows.Controls.Label outputFilePathLabel = new System.Windows.Controls.Label();

                outputFilePathLabel.Content = "Output File Path:";
                outputFilePathLabel.Width = 150.0;
                outputFilePathLabel.FontWeight = System.Windows.FontWeights.Normal;
                outputFilePathStackPanel.Children.Add(outputFilePathLabel);
                outputFilePathStackPanel.Children.Add(this.outputPathText);


                // Same folder-picker pattern as the source path, writing into the output box
                // instead.
                setCallback(outputPathButton)(delegate(RoutedEventArgs e)
                {
                    var _value = UI.getFolderPath();
                    if (_value != null)
                    {
                        var path = _value.Value;
                        this.outputPathText.Text = path;
                    }

                });

                outputFilePathStackPanel.Children.Add(outputPathButton);

                grid.Children.Add(outputFilePathStackPanel);

                // Row 4 holds only the check box. Its own 150 margin aligns it with the text boxes
                // above.
                System.Windows.Controls.StackPanel loadCheckBoxStackPanel = new System.Windows.Controls.StackPanel();
                loadCheckBoxStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                loadCheckBoxStackPanel.Margin = new System.Windows.Thickness(5.0, 5.0, 0.0, 0.0);
                System.Windows.Controls.Grid.SetRow(loadCheckBoxStackPanel, 4);
                loadCheckBoxStackPanel.Children.Add(loadToReflectorAfterBuildChkBox);
                grid.Children.Add(loadCheckBoxStackPanel);


                groupControl.Content = grid;
                return groupControl;
            }


            /// <summary>
            /// These control fields are shared state. The constructor creates them and fills them,
            /// buildProgramOptionGroup places them, and the OK callback reads them.
            /// </summary>
            internal System.Windows.Controls.TextBox compilerOptionsText;

            internal System.Windows.Controls.TextBox fscPathText;

            internal System.Windows.Controls.Button fscPathButton;

            internal System.Windows.Controls.TextBox sourceFilePathText;

            internal System.Windows.Controls.Button saveFilePathButton;

            internal System.Windows.Controls.TextBox outputPathText;

            internal System.Windows.Controls.Button outputPathButton;

            internal System.Windows.Controls.CheckBox loadToReflectorAfterBuildChkBox;


            /// <summary>
            /// Holds defaultValue from construction. Only a successful OK replaces it, with a new
            /// ProgramEditorOption.
            /// </summary>
            internal Options.ProgramEditorOption setting;

            /// <summary>
            /// Starts at Cancel, and each of the three button callbacks overwrites it just before
            /// closing.
            /// </summary>
            internal UI.DialogResult optionDialogResult;
        }
    }
}
