// Stand-in for the phone: `PhoneHost.exe APP.dll [--storage DIR] [--activated]`, then one command a line.
using System;
using System.Linq;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        var storage = args.SkipWhile(a => a != "--storage").Skip(1).FirstOrDefault() ?? "IsolatedStore";
        var phone = new Phone(Assembly.LoadFrom(args[0]), storage, args.Contains("--activated"));
        Console.Write(phone.Screen);
        string line;
        while (!phone.Closed && (line = Console.ReadLine()) != null)
        {
            var command = line.Trim().Split(new[] { ' ' }, 2);
            var rest = command.Length > 1 ? command[1] : "";
            switch (command[0])
            {
                case "tap":
                    if (!phone.Tap(rest)) Console.WriteLine("nothing to tap: " + rest);
                    break;
                case "type":
                    var parts = rest.Split(new[] { ' ' }, 2);
                    phone.Type(parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                case "back": phone.Back(); break;
                case "open": phone.Open(rest); break;
                case "deactivate": phone.Deactivate(); break;
                case "quit": return;
                default:
                    Console.WriteLine("commands: tap TEXT, type NAME TEXT, back, open URI, deactivate, quit");
                    continue;
            }
            Console.WriteLine("----");
            Console.Write(phone.Closed ? "(the app has closed)\n" : phone.Screen);
        }
    }
}
