// Usage: dotnet run --project example -- SERVICE_URL TARGET_ID [found | lost | tap X Y | wait SECONDS | scan TARGET_ID]...
using System;

if (args.Length < 2)
{
	Console.WriteLine("usage: example SERVICE_URL TARGET_ID [found | lost | tap X Y | wait SECONDS | scan TARGET_ID]...");
	return 1;
}
Host host = new Host(args[0]);
host.Recognise(args[1]);
Console.WriteLine("== target " + args[1] + "\n" + host.Screenshot());
for (int at = 2; at < args.Length;)
{
	int from = at;
	at = host.Step(args, at);
	Console.WriteLine("== " + string.Join(" ", args[from..at]) + "\n" + host.Screenshot());
}
return 0;
