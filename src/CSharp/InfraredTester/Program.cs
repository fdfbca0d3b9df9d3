/*
 * Runs the receiver on COM1 at real-time process priority and prints each command's type name and
 * fields until a key is pressed.
 */
using System;
using DrateNia.Infrared;

namespace DrateNia.InfraredTester
{
	class Program
	{
		static void Main(string[] args)
		{
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;

			using (var infrared = new RemoteControlReceiver("COM1"))
			{
				infrared.CommandReceived += (sender, e) => Console.WriteLine("{0} {1}", e.Command.GetType().Name, e);
				Console.ReadKey(true);
			}
		}
	}
}
