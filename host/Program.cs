/*
 * Runs one workflow file from the command line, logs each step, then prints every variable. The
 * exit code is 0 on success, 1 when a step throws and 2 on wrong usage.
 */
using System;

namespace WorkflowHost
{
    /// <summary>The start: does the engine's part for one workflow file.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono WorkflowHost.exe FLOW.xml");
                return 2;
            }
            // Loading sits outside the try, so an unreadable file or an unknown type ends the
            // process with an unhandled exception rather than exit code 1.
            Workflow workflow = WorkflowLoader.Load(args[0]);
            int result = 0;
            try
            {
                workflow.Run(Console.Out);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("step failed: " + e.Message);
                result = 1;
            }
            // The variables print even after a failure, showing what the earlier steps left in the
            // data.
            Console.WriteLine("variables:");
            WorkflowLoader.PrintVariables(workflow.Data, Console.Out);
            return result;
        }
    }
}
