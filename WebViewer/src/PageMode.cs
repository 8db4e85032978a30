namespace WebViewer
{
    /// <summary>
    /// What the viewer is showing and which set-up drawing its mouse handlers do.
    /// </summary>
    public enum PageMode
    {
        Live,
        Playback,
        PlaybackCard,
        PTZ,
        IVRule,
        IVandMDRule,
        PrivacyZone,
        MaskPolygon,
        VAMaskRect,
        BackLightCompensation,
        ROIArea,
        ImageArea,
        Privacy7000
    }
}
