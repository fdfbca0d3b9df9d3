using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

// The playback thread of stubs/SerialPort.cs spins in real time: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrateNia.Infrared.Tests
{
	public class JobTests
	{
		// Plays the signal through RemoteControlReceiver and the stand-in port, as Program does, and
		// returns the lines that Program would print
		static List<string> Play(Signal signal)
		{
			string path = signal.Write();
			List<string> received = new List<string>();
			using (RemoteControlReceiver receiver = new RemoteControlReceiver(path))
			{
				// Type name then the event's text, the format the expected lines use.
				receiver.CommandReceived += (sender, e) => received.Add(string.Format("{0} {1}", e.Command.GetType().Name, e));
				// The signal's length plus half a second, so the last frame is decoded before
				// disposing stops playback.
				Thread.Sleep(signal.Milliseconds + 500);
			}
			File.Delete(path);
			return received;
		}

		// A machine that takes the playback thread off its core for a millisecond stretches an interval
		// and loses a frame: a signal gets three plays to give the lines expected
		internal static void AssertPlays(Signal signal, params string[] expected)
		{
			List<string> received = Play(signal);
			// At most three plays in all; the loop stops at the first play that gives the expected
			// lines.
			for (int play = 1; play < 3 && !received.SequenceEqual(expected); play++)
				received = Play(signal);
			Assert.Equal(expected, received);
		}

		[Fact]
		public void DecodesSircs()
		{
			// A second identical frame within the period counts as a repeat, giving Repeat=2.
			AssertPlays(new Signal().Sircs(1, 21, 12).Sircs(1, 21, 12),
				"SircsCommand Address=1, Command=21, Length=12, Repeat=1", "SircsCommand Address=1, Command=21, Length=12, Repeat=2");
		}

		[Fact]
		public void DecodesRC5()
		{
			AssertPlays(new Signal().RC5(5, 33, false).RC5(5, 33, false),
				"RC5Command Address=5, Command=33, Repeat=False, Repeat=1", "RC5Command Address=5, Command=33, Repeat=False, Repeat=2");
		}

		[Fact]
		public void DecodesOldPanasonic()
		{
			AssertPlays(new Signal().OldPanasonic(9, 40).OldPanasonic(9, 40),
				"OldPanasonicCommand Address=9, Command=40, Repeat=1", "OldPanasonicCommand Address=9, Command=40, Repeat=2");
		}

		[Fact]
		public void DecodesNewPanasonic()
		{
			string line = "NewPanasonicCommand OEM Device 1=2, OEM Device 2=32, Device=128, Sub-Device=0, Command=61, Repeat=";
			AssertPlays(new Signal().NewPanasonic(2, 32, 128, 0, 61).NewPanasonic(2, 32, 128, 0, 61), line + 1, line + 2);
		}

		// Exactly these two lines: JvcProtocolHandler must not take the NEC frame for one of its own
		[Fact]
		public void DecodesNec()
		{
			AssertPlays(new Signal().Nec(4, 12).NecRepeat(),
				"NecCommand Address=4, Command=12, Extended=False, Repeat=1", "NecCommand Address=4, Command=12, Extended=False, Repeat=2");
		}

		[Fact]
		public void DecodesJvc()
		{
			// The headerless second frame is the held key's repeat.
			AssertPlays(new Signal().Jvc(3, 23, true).Jvc(3, 23, false),
				"JvcCommand Address=3, Command=23, Repeat=1", "JvcCommand Address=3, Command=23, Repeat=2");
		}

		// The program reads COM1 in its working folder and waits for a key in a terminal: script gives it
		// one. Two frames of a key: the first may be lost to the first calls' compile in a new process
		[Fact]
		public void ProgramPrintsCommandsAndQuitsAtAKey()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			File.Move(new Signal().Nec(4, 12).Nec(4, 12).Write(), Path.Combine(folder, "COM1"));
			// script runs the program under a pseudo-terminal so its key read works; -e returns
			// the program's exit code, which the ExitCode assertion depends on, and /dev/null
			// discards the typescript.
			ProcessStartInfo start = new ProcessStartInfo("script", "-qec \"dotnet '" + typeof(RemoteControlReceiver).Assembly.Location + "'\" /dev/null");
			start.WorkingDirectory = folder;
			start.RedirectStandardInput = start.RedirectStandardOutput = true;
			StringBuilder output = new StringBuilder();
			ManualResetEventSlim printed = new ManualResetEventSlim();
			using (Process program = Process.Start(start))
			{
				program.OutputDataReceived += (sender, e) =>
				{
					output.AppendLine(e.Data);
					if (e.Data != null && e.Data.Contains("NecCommand"))
						printed.Set();
				};
				program.BeginOutputReadLine();
				// A timeout is not checked here: the Contains assertion fails instead.
				printed.Wait(20000);
				program.StandardInput.Write('q');
				program.StandardInput.Flush();
				// Kill(true) takes the whole tree, including the dotnet process under script.
				if (!program.WaitForExit(10000))
					program.Kill(true);
				// The untimed WaitForExit also waits for the redirected output to drain, so every
				// line is in output before the assertions.
				program.WaitForExit();
				Assert.Contains("NecCommand Address=4, Command=12, Extended=False, Repeat=1", output.ToString());
				Assert.Equal(0, program.ExitCode);
			}
			Directory.Delete(folder, true);
		}
	}
}
