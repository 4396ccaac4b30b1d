// Stand-in for the game's server: the console start; port from the first argument, ends on Ctrl+C or end of input.
using System;
using System.IO;
using System.Threading;

internal static class Program
{
	static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		GameServer server = new GameServer();
		server.Log = true;
		server.Start(port);
		Console.WriteLine("listening on http://127.0.0.1:" + port);

		ManualResetEventSlim done = new ManualResetEventSlim();
		Console.CancelKeyPress += (sender, e) =>
		{
			e.Cancel = true;
			done.Set();
		};
		Thread input = new Thread(() =>
		{
			while (Console.In.ReadLine() != null)
			{
			}
			if (!InputIsNull())
			{
				done.Set();
			}
		});
		input.IsBackground = true;
		input.Start();

		done.Wait();
		server.Stop();
		return 0;
	}

	/// <summary>
	/// A job started in the background reads /dev/null: its end is no one ending the server.
	/// </summary>
	static bool InputIsNull()
	{
		try
		{
			FileSystemInfo stdin = File.ResolveLinkTarget("/proc/self/fd/0", false);
			return stdin != null && stdin.FullName == "/dev/null";
		}
		catch (Exception)
		{
			return false;
		}
	}
}
