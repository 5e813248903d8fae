// Stand-in for the phone: the device program. Loads the app assembly, starts its MainLauncher
// activity on the device engine and takes a person's commands from standard input, one a line.
using System;
using Android.Host;

Console.WriteLine("expo device: commands are screen, type <id> <text>, done <id>, tap <id>, tap <list> <row> [<id>], expand <list> <group>, menu <item>, button <text>, back, scan <code>, wait <ms>, quit");
Device.Start(typeof(expo.Droid.Resource).Assembly);
Console.WriteLine(Device.Run("screen"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(Device.Run(line));
}
