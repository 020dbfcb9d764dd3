using System;

namespace UpdateCheck
{
    public class Program
    {
        // Does a calling program's part: Example.exe name version listAddress [lastCheck]
        [STAThread]
        static void Main(string[] args) {
            DateTime lastCheck = args.Length > 3 ? DateTime.Parse(args[3]) : DateTime.MinValue;
            DateTime newlastCheck;
            new UpdateCheck(new Version(args[1]), lastCheck, args[2]).CheckNewerVersion(args[0], out newlastCheck);
            // A program stores this value for its next start.
            Console.WriteLine(newlastCheck.ToString("o"));
        }
    }
}
