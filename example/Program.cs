// The host's part (what Unity's player does with the game's scenes): starts LytLaunch and runs the
// input lines from standard input, or from the file named on the command line. `help` lists them.
using System;
using System.IO;

namespace LayestaExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Host.Start();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Console.Write(Host.Execute(line));
            }
            Host.Quit();
            return 0;
        }
    }
}
