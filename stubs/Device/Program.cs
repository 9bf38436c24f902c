// The console device that plays the Android phone for the app (a stand-in): reads commands from stdin and prints
// the screen after each. Commands: show, tap ID, long ID, pull ID (pull-to-refresh), type ID TEXT, check ID, enter ID, item LIST N [ID] (rows
// from 1), back, tab NAME, menu N|ID|TITLE (context menu), dialog ok|cancel|N, time HH:MM, date D.M.YYYY,
// scan [TEXT] (\t = TAB; no text cancels), nfc TEXT, file [PATH] (no path cancels), jobs, boot, notify N (tap notification N: its id or
// its place from 1), quit.
// ID is a resource id name (IDLogin). Lines starting with # are skipped.
using System;
using System.Text;

namespace Lantano.Maintenance.Device
{
    static class Program
    {
        static int Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            var phone = Phone.Start();
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Run(line));
            }
            return 0;
        }
    }
}
