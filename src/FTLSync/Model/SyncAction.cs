namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// determines the direction to synchronize in
    /// </summary>
    public enum SyncAction
    {
        /// <summary>
        /// None leaves the item untouched; the others give the copy direction.
        /// </summary>
        None,
        ToLocal,
        ToTarget
    }
}
