using System;

namespace Microsoft.MSIT.Ratings
{
    /// <summary>
    /// Global configuration constants
    /// </summary>
    public class GlobalConstants
    {
        /// <summary>Error code for the Spp Ratings Date Evaluations error message.</summary>
        public const int EVALUATIONERROR = 50001;
        /// <summary>Error code for rating's parent was deleted error message </summary>
        public const int PARENTDELETEDERROR = 50002;
        /// <summary>Error code for update error message</summary>
        public const int UPDATEERROR = 50003;
        /// <summary>Error code for registration error message</summary>
        public const int REGISTRATIONERROR = 50004;
        /// <summary>Error code for deletion error message</summary>
        public const int DELETIONERROR = 50005;
        /// <summary>Error code for the record was deleted error message.</summary>
        public const int RECORDDELETEDERROR = 50006;
        /// <summary>
        /// Guid separator string
        /// </summary>
        public const string GuidSeparator = "}@{";
    }
}
