// Starts the game and feeds it the commands, one a line, from the file given as the argument or
// from standard input, until quit, the end of the input or the game quits.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        bool echo = args.Length > 0 || Console.IsInputRedirected;
        var host = new GameHost();
        host.Start();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (echo) Console.WriteLine("> " + line);
            if (!host.Execute(line)) break;
        }
    }
}
