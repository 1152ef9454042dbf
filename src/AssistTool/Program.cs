/*
 * Entry point that runs the port check on the command-line arguments and returns its exit code.
 */
namespace AssistTool
{
    static class Program
    {
        static int Main(string[] args)
        {
            return new src.PortCheckExcuter().PortCheckExecute(args);
        }
    }
}
