namespace Zallevia.Robotics.FTLSync
{
    /// <summary>
    /// Different modes to differentiate between the compare dialog wishes
    /// Full -> Compares everything
    /// SelectedObject -> Compares only the selected object
    /// </summary>
    public enum CompareMode
    {
        /// <summary>
        /// Full compares everything; SelectedObject compares only the chosen object.
        /// </summary>
        Full,
        SelectedObject
    }
}
