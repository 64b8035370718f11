/*
 * Holds the shared log4net logger that the other classes here write through. Log stays null until
 * one of the InitializeLog overloads runs.
 */
using log4net;
using System.Reflection;
using log4net.Config;
namespace SyriVik.eXplorer.Service
{
    public class LoggingService
    {
        public static ILog Log;

        public static void InitializeLog() {
            BasicConfigurator.Configure();
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public static void InitializeLog(ILog log)
        {
            Log = log;
        }
    }
}
