// The start of the phone stand-in: loads the app, then reads typed commands, one a line.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var host = new Host(Console.WriteLine))
            {
                host.Start();
                string line;
                while (!host.Closed && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0) host.Do(line);
                }
                if (!host.Closed) host.Do("quit");
            }
            return 0;
        }
    }
}
