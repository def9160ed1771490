// Stand-in for the app's installer (the newer version's download that the title starts before it quits): it installs
// nothing; it says which file was started and exits.
using System;

namespace Installer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("installer stand-in: started as " + Environment.GetCommandLineArgs()[0] + "; nothing is installed");
            return 0;
        }
    }
}
