using System;
using System.Runtime.Serialization;


namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// <para>The exception that is thrown when we post a ratable item into the web without any ratings.</para>
    /// </summary>
    [Serializable()]
    public class MethodNotAllowedException : RatingServiceException
    {
        /// <summary>
        /// <para>Initializes a new instance of the MethodNotAllowedException class.</para>
        /// </summary>
        public MethodNotAllowedException()
        {

        }

        /// <summary>
        /// <para>Initializes a new instance of the MethodNotAllowedException class with a specified error message.</para>
        /// </summary>
        /// <param name="msg">
        /// <para>Error message.</para>
        /// </param>
        /// <param name="ratingErrorNumber">
        /// <para>Error code in the rating service.</para>
        /// </param>
        public MethodNotAllowedException(string msg, int ratingErrorNumber)
            : base(msg, ratingErrorNumber)
        {

        }

        /// <summary>
        /// <para>Initializes a new instance of the MethodNotAllowedException class with a specified error message and a reference to the inner exception that is the cause of this exception.</para>
        /// </summary>
        /// <param name="msg">
        /// <para>Error message.</para>
        /// </param>
        /// <param name="ratingErrorNumber">
        /// <para>Error code in the rating service.</para>
        /// </param>
        /// <param name="innerException">
        /// <para>Reference to the inner exception.</para>
        /// </param>
        public MethodNotAllowedException(string msg, int ratingErrorNumber, Exception innerException)
            : base(msg, ratingErrorNumber, innerException)
        {

        }

        /// <summary>
        /// <para>Initializes a new instance of the MethodNotAllowedException class with serialized data.</para>
        /// </summary>
        /// <param name="info">
        /// <para>SerializationInfo</para>
        /// </param>
        /// <param name="context">
        /// <para>StreamingContext</para>
        /// </param>
        protected MethodNotAllowedException(SerializationInfo info,
                StreamingContext context)
            : base(info, context)
        {

        }

    }
}
