using System.Collections.Generic;

namespace SharedCS.FileTypes
{
    /// <summary>
    /// Which files a run optimises.
    /// </summary>
    public interface IFileTypesValuesImmutable
    {
        bool IncludeReadOnlyFiles { get; }
        bool IncludeFilesInZip { get; }

        /// <summary>Days an item must be old before it is optimised.</summary>
        int ImgOptOlderThan { get; }

        IEnumerable<ExtensionType> SelectedFileExtensions { get; }
    }

    public interface IFileTypesValuesMutable : IFileTypesValuesImmutable
    {
        new int ImgOptOlderThan { get; set; }
    }
}
