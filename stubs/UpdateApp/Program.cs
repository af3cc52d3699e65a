// Stand-in for the maker's update checker, which can't be had. MainWindow.LoadSettings starts it
// on every launch; it reports what it was given, checks for no update and exits.
using System;

namespace UpdateApp
{
    class Program
    {
        /// <summary>
        /// Called as: UpdateApp.exe product "1" version site "false" auto-install.
        /// </summary>
        static int Main(string[] args)
        {
            Console.WriteLine("Product: " + args[0]);
            Console.WriteLine("Version: " + args[2]);
            Console.WriteLine("Site: " + args[3]);
            Console.WriteLine("Auto-install: " + args[5]);
            Console.WriteLine("This stand-in checks for no update.");
            return 0;
        }
    }
}
