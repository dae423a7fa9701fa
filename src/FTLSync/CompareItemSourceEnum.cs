namespace Zallevia.Robotics.FTLSync
{
    /// <summary>
    /// Which version of the Compare Views to open
    /// </summary>
    public enum CompareItemSourceEnum
    {
        /// <summary>
        /// Selects which side's compare view is opened.
        /// </summary>
        Local,
        Remote
    }
}
