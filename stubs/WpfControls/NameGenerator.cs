// Stand-in for the name generator of the host's WPF control library (Ixvatro.Windows.Controls),
// which is not here.
using System.Globalization;
using Ixvatro.Flow.AST;

namespace Ixvatro.Windows.Controls.Naming
{
    public static class NameGenerator
    {
        /// <summary>
        /// Names a node after its type, less a leading "Ast" and a trailing "Node", and the number:
        /// an AstXmlTaskNode numbered 3 is "XmlTask 3".
        /// </summary>
        public static string Generate(INamedNode node, int number)
        {
            string typeName = node.GetType().Name;

            if (typeName.StartsWith("Ast", System.StringComparison.Ordinal))
            {
                typeName = typeName.Substring("Ast".Length);
            }

            if (typeName.EndsWith("Node", System.StringComparison.Ordinal))
            {
                typeName = typeName.Substring(0, typeName.Length - "Node".Length);
            }

            return typeName + " " + number.ToString(CultureInfo.CurrentCulture);
        }
    }
}
