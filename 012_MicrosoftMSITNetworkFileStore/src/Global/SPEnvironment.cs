using Microsoft.SharePoint.Administration;
using Microsoft.MSIT.NetworkFileStore.ErrorHandling;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    /// <summary>
    /// Process-wide singleton that holds the logger all code writes through.
    /// </summary>
    public class SPEnvironment : IEnvironment
    {
        private Logger _errorLogger;
        private static SPEnvironment _instance = null;
        private static object _syncRoot = new object();

        public Logger ErrorLogger
        {
            get
            {
                return _errorLogger;
            }
        }

        public static SPEnvironment Instance
        {
            get
            {
                // Double-checked lock, so concurrent first calls create only one instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            // To make sure we only create a new instance if it does not already exist we will use a syncRoot object and lock it before
                            // we attempt to create a new instance.
                            _instance = new SPEnvironment();
                        }
                    }
                }

                return _instance;
            }
        }

        private SPEnvironment()
        {
            _errorLogger = new Logger();
            // ULS is written before the event log. A ULS exception skips the event log write.
            _errorLogger.AddLog(new ULSLog());
            _errorLogger.AddLog(new AppEventLog());
        }
    }
}
