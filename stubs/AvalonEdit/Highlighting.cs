// Stand-in for AvalonEdit's highlighting registry and .xshd loader
// (ICSharpCode.AvalonEdit.Highlighting, .Xshd), which the package registry does not serve:
// definitions are read and looked up by name; drawing their colours is out of its scope.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        readonly Dictionary<string, IHighlightingDefinition> definitions = new Dictionary<string, IHighlightingDefinition>();

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        /// <summary>The definition registered under name, or null.</summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            return definitions.TryGetValue(name, out definition) ? definition : null;
        }

        /// <summary>Registers a definition under name; the file extensions are not looked up here.</summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            definitions[name] = highlighting;
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>Reads an .xshd SyntaxDefinition.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            var root = XElement.Load(reader);
            if (root.Name.LocalName != "SyntaxDefinition")
                throw new XmlException("Not an .xshd SyntaxDefinition: " + root.Name);
            return new XshdDefinition((string)root.Attribute("name"));
        }

        sealed class XshdDefinition : IHighlightingDefinition
        {
            internal XshdDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }
}
