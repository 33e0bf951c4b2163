using System;
using System.Collections.Generic;

namespace SharedCS.Counters
{
    /// <summary>
    /// The file types the optimiser handles, found from a file's extension.
    /// </summary>
    public static class SupportedFileType
    {
        /// <summary>
        /// The ToString of the seven supported types are database keys. The three "not supported"
        /// names are one value, since callers test the result of FromExtension against each.
        /// </summary>
        public enum Type
        {
            Excel,
            JPEG,
            PDF,
            PowerPoint,
            TIFF,
            Word,
            ZIP,
            NoExtension,
            NOT_SUPPORTED = NoExtension,
            Unsupported = NoExtension
        }

        private static readonly Dictionary<string, Type> _types = CreateTypes();

        /// <summary>
        /// The file name's extension in lower case with its dot (".docx"), or empty when it has none.
        /// </summary>
        public static string GetCanonicalExtension(string name)
        {
            int dot = name.LastIndexOf('.');
            return (dot < 0 || dot == name.Length - 1) ? string.Empty : name.Substring(dot).ToLowerInvariant();
        }

        /// <summary>
        /// The type of a canonical extension; Unsupported for any other.
        /// </summary>
        public static Type FromExtension(string ext)
        {
            Type type;
            return _types.TryGetValue(ext, out type) ? type : Type.Unsupported;
        }

        private static Dictionary<string, Type> CreateTypes()
        {
            var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            Add(types, Type.Word, ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm");
            Add(types, Type.Excel, ".xls", ".xlsx", ".xlsm", ".xlt", ".xltx", ".xltm");
            Add(types, Type.PowerPoint, ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".ppsm", ".pot", ".potx", ".potm");
            Add(types, Type.PDF, ".pdf");
            Add(types, Type.JPEG, ".jpg", ".jpeg", ".jpe", ".jfif");
            Add(types, Type.TIFF, ".tif", ".tiff");
            Add(types, Type.ZIP, ".zip");
            return types;
        }

        private static void Add(Dictionary<string, Type> types, Type type, params string[] extensions)
        {
            foreach (string ext in extensions)
            {
                types.Add(ext, type);
            }
        }
    }
}
