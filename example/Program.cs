// The start: builds the scenes as Unity would load them, runs the frame loop and passes the
// user's typed commands on, one a line (see README.md). The first argument names the scene to
// start in; the splash screen otherwise.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        var host = new Host(Console.Out) { realTime = true };
        host.start(args.Length > 0 ? args[0] : Scenes.splashScreen);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!host.execute(line))
                    break;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }
}
