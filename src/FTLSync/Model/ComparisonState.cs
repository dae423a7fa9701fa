namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// Result of comparing one item between local and target.
    /// </summary>
    public enum ComparisonState
    {
        Unchecked,  // no check yet executed
        LocalOnly,  // does exist local only
        TargetOnly, // does exist target only
        Equal,      // local matches target
        Unequal,    // object differs
        None        // compare nothing
    }
}
