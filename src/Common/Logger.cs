/*
 * Static front end to AssistToolLoggerLibWrapper that prefixes each message with the caller's file
 * name, method and line number. The static constructor sets up the wrapper once. Every level
 * method takes the same lock, so messages from several threads are written one at a time.
 */
using System.Diagnostics;
using System.Reflection;

namespace AssistTool.src.Common
{
    class Logger
    {
        private enum LogLevel
        {
            Error,
            Warning,
            Info,
            Debug
        }

        static AssistToolLoggerLibWrapper debug_;
        static System.Object lock_obj_;
        static Logger()
        {
            lock_obj_ = new System.Object();
            debug_ = new AssistToolLoggerLibWrapper();
            int id = debug_.GetIdForAssistTool();        // Ran when first member of class is accessed
            debug_.Init(id, "_dbg_");
        }

        public static void Info(string msg)
        {
            lock (lock_obj_)
            {
                debug_.InfoLog(createLogMessage(msg));
            }
        }
        public static void Error(string msg)
        {
            lock (lock_obj_)
            {
                debug_.ErrorLog(createLogMessage(msg));
            }
        }
        public static void Warn(string msg)
        {
            lock (lock_obj_)
            {
                debug_.WarnLog(createLogMessage(msg));
            }
        }
        public static void Debug(string msg)
        {
            lock (lock_obj_)
            {
                debug_.DebugLog(createLogMessage(msg));
            }
        }
        private static string createLogMessage(string msg)
        {
            int levelOffset = 2;
            // Offset 2 skips createLogMessage and the public level method, so the frame is the
            // code that called Logger.
            var st = new StackFrame(levelOffset, true);
            // File name and line number are available only when debug symbols are present; the
            // path is split on backslashes to keep the last segment.
            var filePaths = st.GetFileName() != null ? st.GetFileName().Split('\\') : null;
            var fileName = filePaths != null ? filePaths[filePaths.Length - 1] : "";
            var method = st.GetMethod();
            var lineNumber = st.GetFileLineNumber();

            // Empty parts are dropped. With symbols this gives "PortCheckExcuter.cs," then the
            // method signature, a comma, the line number and ": msg". Without symbols it gives
            // "Int32 PortCheckExecute(System.String[]),: msg".
            return string.Format("{0}{1}{2}", (fileName == "" ? fileName : fileName + "," ), (method == null ? "" : method + ","), (lineNumber == 0 ? "" : lineNumber.ToString())) + ": " + msg;
        }
    }
}
