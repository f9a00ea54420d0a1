// Stand-in for the Lovense Remote app: dotnet run --project stubs/LovenseRemote -- PORT TOY...
using System;
using System.Linq;
using System.Threading;
using LovenseRemote;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.WriteLine("usage: LovenseRemote PORT TOY...");
    return 2;
}

using var listener = new LovenseRemoteListener(port, args.Skip(1).ToArray());
listener.Start();
Console.WriteLine($"Lovense Remote stand-in on http://127.0.0.1:{port}/ with toys: {string.Join(", ", args.Skip(1))}");
Thread.Sleep(Timeout.Infinite);
return 0;
