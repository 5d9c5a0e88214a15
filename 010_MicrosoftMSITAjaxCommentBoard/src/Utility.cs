using Microsoft.SharePoint;
using Microsoft.MSIT.Ratings;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Utility helper for Sharepoint webpart
    /// </summary>
    public static class Utility
    {
        private static string CTRLPATH = string.Empty;
        private static readonly object CTRLPATHLock = new object();
        
        static Utility()
        {
            Init();
        }

        /// <summary>
        /// Gets the root path of the website collection.This will insert a '/' char 
        /// if the root path is not '/'. This will allow to mix site path urls directly
        /// without having to worry about /' char at the end
        /// </summary>
        public static string GetCTRLPath(SPContext spcontext)
        {
            // Shared static field: requests from different site collections take the lock so each
            // returns the path it wrote.
            lock (CTRLPATHLock)
            {
                if (spcontext.Site.ServerRelativeUrl != null)
                {
                    // "/sites/a" becomes "/sites/a/" while "/" stays "/", so every result ends in
                    // exactly one slash and relative paths can be appended directly.
                    if (spcontext.Site.ServerRelativeUrl.Length > 1)
                        CTRLPATH = spcontext.Site.ServerRelativeUrl + '/';
                    else
                        CTRLPATH = spcontext.Site.ServerRelativeUrl;
                }

                return CTRLPATH.ToString();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private static void Init()
        {

        }     
    }
}
