// Stand-in phone: the exe. Starts the app, prints the screen, then runs one command a line from standard input.
using System;

namespace StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Phone phone = new Phone();
            Console.Write(phone.Start());
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                Console.Write(phone.Do(line));
            }
            return 0;
        }
    }
}
