// Stand-in replacement of the store's back-office server: the program. Serves store.xml (next to
// the program) on 127.0.0.1, port from the first argument (default 4096, the app's default
// HostPort), prints the text whose scan connects the app, and runs until standard input closes.
using System.Globalization;
using LanvaTix.BackOffice;

int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 4096;
using var server = new BackOfficeServer(BackOfficeStore.DefaultPath);
server.Start(port);
Console.WriteLine(server.ConnectText);
Console.In.ReadToEnd();
