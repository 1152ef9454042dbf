// Stand-in for the logging library that Logger wraps, which can't be had here. It writes each
// line with a timestamp and its level to a file in the temp folder named from Init's arguments,
// never to the console, which is the tool's output.
using System;
using System.IO;

class AssistToolLoggerLibWrapper
{
    private const int AssistToolId = 1;
    private string path_;

    public int GetIdForAssistTool()
    {
        return AssistToolId;
    }

    public void Init(int id, string name)
    {
        path_ = Path.Combine(Path.GetTempPath(), "AssistTool" + name + id.ToString() + ".log");
    }

    public void InfoLog(string msg) { Write("INFO", msg); }
    public void ErrorLog(string msg) { Write("ERROR", msg); }
    public void WarnLog(string msg) { Write("WARN", msg); }
    public void DebugLog(string msg) { Write("DEBUG", msg); }

    private void Write(string level, string msg)
    {
        File.AppendAllText(path_, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine);
    }
}
