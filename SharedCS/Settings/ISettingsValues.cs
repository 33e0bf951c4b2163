namespace SharedCS.Settings
{
    /// <summary>
    /// The optimisation settings a run reads.
    /// </summary>
    public interface ISettingsValuesImmutable
    {
        bool HidContMSODiscardCropped { get; }
        bool HidContMSOFlattenEmbedded { get; }
        bool HidContPDFDeletePrivateData { get; }
        bool HidContJPEGRemoveEXIF { get; }
        bool HidContRemoveHidCont { get; }
        bool ImgOptMSOResize { get; }
        bool ImgOptPDFResize { get; }
        int ImgOptMSOSize { get; }
        int ImgOptMSOJPEGQuality { get; }
        int ImgOptPDFSize { get; }
        int ImgOptPDFJPEGQuality { get; }
        int ImgOptJPEGJPEGQuality { get; }
        int JPEGMinPixelSize { get; }

        /// <summary>Months an item must be old before hidden content is removed.</summary>
        int HidContOlderThan { get; }
    }

    public interface ISettingsValuesMutable : ISettingsValuesImmutable
    {
        new int JPEGMinPixelSize { get; set; }
    }
}
