/*
 * Carries one decoded command and how many times in a row it has been received; both values are
 * set once in the constructor.
 */
using System;

namespace DrateNia.Infrared
{
	public class InfraredCommandReceivedEventArgs : EventArgs
	{
		InfraredCommand command;

		public InfraredCommand Command
		{
			get
			{
				return command;
			}
			private set
			{
				command = value;
			}
		}

		int repeat;

		/// <summary>
		/// Handlers pass 1 for a fresh command and count up for each repeat that arrives within
		/// their repeat window.
		/// </summary>
		public int Repeat
		{
			get
			{
				return repeat;
			}
			private set
			{
				repeat = value;
			}
		}

		public InfraredCommandReceivedEventArgs(InfraredCommand command, int repeat)
		{
			this.Command = command;
			this.Repeat = repeat;
		}

		public override string ToString()
		{
			return string.Format("{0}, Repeat={1}", Command, Repeat);
		}
	}
}
