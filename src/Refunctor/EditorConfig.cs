using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FSharp.Core;

namespace Refunctor
{
    public static class EditorConfig
    {
        /// <summary>
        /// A panel with one control per editor option. Settings is always Some of what it shows;
        /// an entry that does not parse keeps the value the pad started with.
        /// </summary>
        public sealed class EditorConfigPad : GroupBox
        {
            readonly Options.EditorOption start;
            readonly WrapPanel panel = new WrapPanel();
            readonly TextBox fontName, fontSize, tabSize, fontColor, bgColor;
            readonly CheckBox wordWrap, syntaxHighlighting, lineNumbering, convertTabsToSpaces, showEndOfLine, showSpaces, showTabs;

            public EditorConfigPad(Options.EditorOption option)
            {
                start = option;
                Header = "Editor Options";
                FontSize = 11.5;
                FontWeight = FontWeights.SemiBold;
                fontName = AddText("Font:", option.FontName);
                fontSize = AddText("Font Size:", option.FontSize.ToString(CultureInfo.CurrentCulture));
                tabSize = AddText("Tab Size:", option.TabSize.ToString(CultureInfo.CurrentCulture));
                fontColor = AddText("Font Colour:", option.FontColor.ToString());
                bgColor = AddText("Background Colour:", option.BGColor.ToString());
                wordWrap = AddCheck("Word wrap", option.WordWrap);
                syntaxHighlighting = AddCheck("Syntax highlighting", option.UseSyntaxHighlighting);
                lineNumbering = AddCheck("Line numbers", option.LineNumbering);
                convertTabsToSpaces = AddCheck("Convert tabs to spaces", option.ConvertTabsToSpaces);
                showEndOfLine = AddCheck("Show end of line", option.ShowEndOfLine);
                showSpaces = AddCheck("Show spaces", option.ShowSpaces);
                showTabs = AddCheck("Show tabs", option.ShowTabs);
                Content = panel;
            }

            public FSharpOption<Options.EditorOption> Settings => FSharpOption<Options.EditorOption>.Some(new Options.EditorOption
            {
                FontName = string.IsNullOrWhiteSpace(fontName.Text) ? start.FontName : fontName.Text.Trim(),
                FontSize = ParseSize(fontSize.Text, start.FontSize),
                TabSize = ParseSize(tabSize.Text, start.TabSize),
                FontColor = ParseColor(fontColor.Text, start.FontColor),
                BGColor = ParseColor(bgColor.Text, start.BGColor),
                WordWrap = wordWrap.IsChecked == true,
                UseSyntaxHighlighting = syntaxHighlighting.IsChecked == true,
                LineNumbering = lineNumbering.IsChecked == true,
                ConvertTabsToSpaces = convertTabsToSpaces.IsChecked == true,
                ShowEndOfLine = showEndOfLine.IsChecked == true,
                ShowSpaces = showSpaces.IsChecked == true,
                ShowTabs = showTabs.IsChecked == true
            });

            static double ParseSize(string text, double fallback)
            {
                double size;
                return double.TryParse(text, out size) && size > 0 ? size : fallback;
            }

            static Color ParseColor(string text, Color fallback)
            {
                var brush = FileEditing.ConsoleCommands.TryParseBrush(text.Trim());
                return brush == null ? fallback : ((SolidColorBrush)brush.Value).Color;
            }

            TextBox AddText(string label, string value)
            {
                var box = new TextBox { Text = value, Width = 120.0, Height = 25.0, FontWeight = FontWeights.Normal };
                panel.Children.Add(UI.buildRow(label, box));
                return box;
            }

            CheckBox AddCheck(string label, bool value)
            {
                var box = new CheckBox { Content = label, IsChecked = value, Width = 275.0, Margin = new Thickness(10.0, 5.0, 0.0, 0.0), FontWeight = FontWeights.Normal };
                panel.Children.Add(box);
                return box;
            }
        }
    }
}
