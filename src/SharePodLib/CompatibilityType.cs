namespace SharePodLib
{
    /// <summary>
    /// Whether a music database read from the phone may be written back.
    /// </summary>
    public enum CompatibilityType
    {
        Compatible,
        NotCompatible
    }
}
