using System.Collections.Generic;

namespace Zallevia.Robotics
{
    /// <summary>
    /// A view model that keeps an error message per invalid property.
    /// </summary>
    public interface ICustomErrorMessages
    {
        Dictionary<string, string> ErrorMessages { get; }
    }
}
