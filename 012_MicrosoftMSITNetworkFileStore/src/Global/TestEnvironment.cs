/*
 * A lazily created singleton IEnvironment with no logger, built behind a double-checked lock;
 * EnvironmentFactory returns SPEnvironment instead of this.
 */
using Microsoft.MSIT.NetworkFileStore.ErrorHandling;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public class TestEnvironment : IEnvironment
    {
        private static TestEnvironment _instance = null;
        private static object _syncRoot = new object();

        public static TestEnvironment Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new TestEnvironment();
                        }
                    }
                }

                return _instance;
            }
        }

        public Logger ErrorLogger
        {
            get
            {
                // Always null, so any ErrorLogger.Write call made through this environment would
                // throw a NullReferenceException.
                return null;
            }
        }
    }
}
