namespace Zallevia.Robotics
{
    /// <summary>
    /// A parameter of an FTL command.
    /// </summary>
    public interface IFTLCommandParameter
    {
    }
}
