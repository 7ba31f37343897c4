using DRAVALIN.CommonUtility;
using System;

namespace DRAVALIN.Diagnostics
{
    public enum LOG_TYPE
    {
        LOG_TYPE_MESSAGE,
        LOG_TYPE_WARNING
    }

    /// <summary>
    /// Writes each log entry as one line with the time, the type and the message to the standard
    /// error stream.
    /// </summary>
    public class UtLogHandler
    {
        private static readonly UtLogHandler m_Instance = new UtLogHandler();

        public static UtLogHandler Instance()
        {
            return m_Instance;
        }

        public void HandleLog(LOG_TYPE aType, UtException aException, object aSender)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, aType, aException.Message);
        }

        public void HandleWarning(UtException aException, object aSender)
        {
            HandleLog(LOG_TYPE.LOG_TYPE_WARNING, aException, aSender);
        }

        public void HandleMessage(string aMessage, object aSender)
        {
            HandleLog(LOG_TYPE.LOG_TYPE_MESSAGE, new UtException(aMessage), aSender);
        }
    }
}
