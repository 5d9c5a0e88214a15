using System;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    /// <summary>
    /// Entity is the concept of the object that you are trying to rate
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Returns the rating output for the entity as a string.
        /// </summary>
        String Process();
    }
}
