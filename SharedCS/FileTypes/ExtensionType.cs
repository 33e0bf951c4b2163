using System.Collections.Generic;
using System.Linq;

namespace SharedCS.FileTypes
{
    /// <summary>
    /// A file extension the user selected, without its dot ("docx").
    /// </summary>
    public class ExtensionType
    {
        public string _extension;

        public ExtensionType(string extension)
        {
            _extension = extension;
        }
    }

    public static class ExtensionTypeHelper
    {
        /// <summary>
        /// The optimiser's archive entry filter: the extensions without dots, joined by ";"
        /// ("docx;pdf").
        /// </summary>
        public static string ExtensionsToFilterString(IEnumerable<ExtensionType> selected)
        {
            return string.Join(";", selected.Select(e => e._extension));
        }
    }
}
