// Stand-in for the startup assembly that the web service serves.
using System;

namespace Elephant.Startup
{
    public class Startup
    {
        public void DoStartup(string[] args)
        {
            Console.WriteLine("Elephant.Startup.DoStartup: " + string.Join(" ", args));
        }
    }
}
