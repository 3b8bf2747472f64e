namespace SharePodLib.Parsers.Artwork
{
    /// <summary>
    /// The media an artwork format is used for.
    /// </summary>
    public enum FormatType
    {
        Audio,
        Vedio,
        Both
    }
}
