/*
 * Carries a numeric rating error code next to the usual message and inner exception, so code that
 * catches it can branch on RatingErrorNumber. The enum overloads cast their value to int and chain
 * to the int overloads, which store it. Constructors that take no number leave it at 0, a value no
 * ExceptionNumber member uses.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.MSIT.Ratings
{
    /// <summary>
    /// Special exception class for the IRService.
    /// </summary>
    [Serializable()]
    public class RatingServiceException : Exception
    {
        /// <summary>The rating error numbers; the ratings service answers ItemNotFound with 404 and
        /// GeneralException with its generic message.</summary>
        public enum ExceptionNumber
        {
            ItemNotFound = 1020,
            CannotSelfEvaluateRating = 1030,
            CannotMultipleEvaluateRating = 1031,
            AlreadyRated = 1040,
            GeneralException = 10000
        }

        /// <summary>
        /// Stored as a plain int rather than the enum, so codes outside ExceptionNumber can be
        /// carried too. The public setter lets a catcher change the code after construction.
        /// </summary>
        private int _ratingErrorNumber;
        public int RatingErrorNumber
        {
            get { return _ratingErrorNumber; }
            set { _ratingErrorNumber = value; }
        }

        /// <summary>
        /// Leaves RatingErrorNumber at 0 and uses the base default message.
        /// </summary>
        public RatingServiceException() 
        {
        }

        public RatingServiceException(string message) 
            : base(message)
        {
        }
       
        public RatingServiceException(string message, int ratingErrorNumber)
       : base(message)
        {
            _ratingErrorNumber = ratingErrorNumber;
        }

        /// <summary>
        /// For example, passing ExceptionNumber.AlreadyRated stores 1040.
        /// </summary>
        public RatingServiceException(string message, ExceptionNumber ratingErrorNumber)
            : this(message, (int)ratingErrorNumber)
        {
        }

        public RatingServiceException(string message, ExceptionNumber ratingErrorNumber, Exception innerException)
            : this(message, (int)ratingErrorNumber, innerException)
        {
        }

        public RatingServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public RatingServiceException(string message, int ratingErrorNumber, Exception innerException)
            :base(message, innerException)
        {
            _ratingErrorNumber = ratingErrorNumber;
        }
        protected RatingServiceException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }      
    }
}
