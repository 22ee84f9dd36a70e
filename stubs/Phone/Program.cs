// Stand-in for the phone: starts the app and shows its screen as text; each line typed is the user's touch.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Phone;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Phone <path of the app's assembly>");
                return 2;
            }
            PhoneDevice phone = PhoneDevice.Start(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            Console.WriteLine("Type a number to tap it, or back, ok, cancel, home, resume, quit; an empty line shows the screen again.");
            Console.WriteLine(phone.Screen());
            string line;
            while (!phone.IsClosed && (line = Console.ReadLine()) != null)
            {
                phone.Input(line);
                Console.WriteLine(phone.Screen());
            }
            return phone.Error == null ? 0 : 1;
        }
    }
}
