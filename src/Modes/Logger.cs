using System;
using System.Diagnostics;

namespace Modes
{
    /// <summary>
    /// Уровень сообщения журнала.
    /// </summary>
    public enum ELevel
    {
        debug,
        debug_,
        l_debug,
        Info,
        INFORM,
        Message,
        levInformation,
        log_info,
        Warn,
        Warning,
        Error,
        error,
        levError,
        log_error
    }

    /// <summary>
    /// Подсистема, от имени которой пишется сообщение.
    /// </summary>
    public enum ETaskType
    {
        Unknown,
        UNKNOWN,
        Other,
        modes,
        System,
        LogClient,
        GDP,
        Maket53500,
        ReceiveV_53500,
        SDC,
        TS_SYNC,
        tskDataAccess,
        tskServiceProvider
    }

    /// <summary>
    /// Client log: one line per message to System.Diagnostics.Trace.
    /// </summary>
    public static class Logger
    {
        public static void LogWrite(ELevel level, ETaskType task, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, task, message));
        }
    }
}
