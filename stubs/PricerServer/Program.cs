// Stand-in replacement of the Pricer electronic-shelf-label web service: a console program that
// serves PricerServerHost on http://127.0.0.1:<port>/ until standard input closes or it is killed.
// Usage: PricerServer [port (default 4097)] [user] [password]
using PricerServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 4097;
string user = args.Length > 1 ? args[1] : PricerServerHost.DefaultUser;
string password = args.Length > 2 ? args[2] : PricerServerHost.DefaultPassword;

using var host = new PricerServerHost(user, password);
host.Log = line => Console.WriteLine("[pricer] " + line);
host.Start(port);
Console.WriteLine(host.BaseUrl);
Console.WriteLine($"[pricer] SecurityBaseURL/BaseURL {host.BaseUrl}, SecurityAPIURL {PricerServerHost.AuthPath}" +
                  $" (empty for Basic), APIURL {PricerServerHost.ApiPath}, user {user}, password {password}");
while (Console.In.ReadLine() != null) { }
