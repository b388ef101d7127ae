/*
 * Prints a greeting, lines holding backslash sequences, a verbatim path joined to the title and
 * version, and the number 42, each through its own WriteLine call.
 */
using System;
using System.ComponentModel;

namespace Sample
{
    [Description("Sample program")]
    class Program
    {
        const string Version = "1.0";

        static string Title { get; set; }

        static void Main(string[] args)
        {
            string greeting = "Hello";
            Title = "Welcome to the sample";
            Console.WriteLine(greeting + "" + "\n");
            Console.WriteLine("Bad \q escape");
            Console.WriteLine("Short \u12 escape");
            Console.WriteLine(@"C:\temp" + Title + Version);
            Console.WriteLine(42);
        }
    }
}
