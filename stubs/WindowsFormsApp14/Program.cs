// Stand-in for the cleaner WindowsFormsApp14.exe that the update server releases.
using System;

namespace WindowsFormsApp14
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("WindowsFormsApp14 (stand-in for the cleaner) started.");
        }
    }
}
