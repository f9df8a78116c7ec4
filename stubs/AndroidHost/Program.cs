// The phone stand-in (stubs/AndroidHost): a console program that does Android's part for LanvaTix.
// It starts the app's own MainActivity, prints the screen, then runs the commands read one a line
// from standard input (the commands README.md lists), printing the screen after each. Device output
// (speech, vibration, sound, printer bytes, opened links, toasts) is printed as it happens.
//   dotnet run --project stubs/AndroidHost [-- --printer NAME] [--printer-file PATH]
using System;
using System.IO;
using System.Text;
using StandIns;

string printerFile = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--printer" && i + 1 < args.Length) Phone.PrinterName = args[++i];
    else if (args[i] == "--printer-file" && i + 1 < args.Length) printerFile = Path.GetFullPath(args[++i]);
    else { Console.Error.WriteLine("usage: AndroidHost [--printer NAME] [--printer-file PATH] < commands"); return 2; }
}
if (printerFile != null)
    Phone.Printed = bytes =>
    {
        Phone.Say("printer", Encoding.UTF8.GetString(bytes));
        lock (printerFile) File.AppendAllBytes(printerFile, bytes);
    };

PhoneDriver.EnsureDataFolder();
var phone = new PhoneDriver();
phone.Start();
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    Console.WriteLine("> " + line);
    if (line.Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
    Console.Write(phone.Run(line));
}
phone.Quit();
Console.Out.Flush();
// The app may leave foreground threads and timers running; the phone is switched off.
Environment.Exit(0);
return 0;
