/*
 * Turns CTS transitions on a serial port into interval lengths and feeds them to six protocol
 * decoders. Every decoded command is forwarded through one CommandReceived event. The decoders are
 * created and wired before PinChanged is subscribed, and each CTS change reaches them in a fixed
 * order with the same interval and new level. SircsHandler and JvcHandler receive this instance so
 * they can poll the line through WaitForSignalLevel.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using DrateNia.Infrared.Protocols;

namespace DrateNia.Infrared
{
	public class RemoteControlReceiver : IDisposable
	{
		SerialPort Port = null;
		Stopwatch PinChangedTimer = null;
		long LastPinChangedTime = 0;

		SircsProtocolHandler SircsHandler = null;
		RC5ProtocolHandler RC5Handler = null;
		OldPanasonicProtocolHandler OldPanasonicHandler = null;
		NewPanasonicProtocolHandler NewPanasonicHandler = null;
		NecProtocolHandler NecHandler = null;
		JvcProtocolHandler JvcHandler = null;

		bool OldState = false;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public RemoteControlReceiver(string portName)
		{
			PinChangedTimer = new Stopwatch();
			PinChangedTimer.Start();

			SircsHandler = new SircsProtocolHandler(this);
			SircsHandler.CommandReceived += (sender, e) => OnCommandReceived(e);

			RC5Handler = new RC5ProtocolHandler();
			RC5Handler.CommandReceived += (sender, e) => OnCommandReceived(e);

			OldPanasonicHandler = new OldPanasonicProtocolHandler();
			OldPanasonicHandler.CommandReceived += (sender, e) => OnCommandReceived(e);

			NewPanasonicHandler = new NewPanasonicProtocolHandler();
			NewPanasonicHandler.CommandReceived += (sender, e) => OnCommandReceived(e);

			NecHandler = new NecProtocolHandler();
			NecHandler.CommandReceived += (sender, e) => OnCommandReceived(e);

			JvcHandler = new JvcProtocolHandler(this);
			JvcHandler.CommandReceived += (sender, e) => OnCommandReceived(e);

			Port = new SerialPort(portName);
			Port.Open();
			// DTR and RTS are raised after opening; CTS is the only line read.
			Port.DtrEnable = Port.RtsEnable = true;
			Port.PinChanged += PortPinChanged;
		}

		public void Dispose()
		{
			// Setting Port to null makes a second call, including the one from the finalizer, do
			// nothing.
			if (Port != null)
			{
				Port.Dispose();
				Port = null;
			}
		}

		~RemoteControlReceiver()
		{
			Dispose();
		}

		/// <summary>
		/// SerialPort raises PinChanged on a separate thread, so decoders and subscribers run
		/// there. time is the length in seconds of the level that just ended. The first interval
		/// counts from construction, so it is normally long enough to act as an idle gap.
		/// </summary>
		void PortPinChanged(object sender, SerialPinChangedEventArgs e)
		{
			bool newState = Port.CtsHolding;
			long currentTime = PinChangedTimer.ElapsedTicks;

			if (e.EventType == SerialPinChange.CtsChanged)
			{
				double time = (currentTime - LastPinChangedTime) / (double)Stopwatch.Frequency;
				LastPinChangedTime = currentTime;

				SircsHandler.PinChanged(time, newState);
				RC5Handler.PinChanged(time, newState);
				OldPanasonicHandler.PinChanged(time, newState);
				NewPanasonicHandler.PinChanged(time, newState);
				NecHandler.PinChanged(time, newState);
				JvcHandler.PinChanged(time, newState);
			}

			OldState = newState;
		}

		/// <summary>
		/// Busy-polls CTS until it matches level or timeOut seconds pass, blocking the calling
		/// thread; for example 0.8e-3 s at a 10 MHz Stopwatch frequency allows 8000 ticks.
		/// </summary>
		internal bool WaitForSignalLevel(bool level, double timeOut)
		{
			long now = PinChangedTimer.ElapsedTicks;
			long waitUntil = now + (long)(timeOut * Stopwatch.Frequency);

			while (PinChangedTimer.ElapsedTicks < waitUntil)
			{
				if (Port.CtsHolding == level)
					return true;
			}

			return false;
		}

		protected virtual void OnCommandReceived(InfraredCommandReceivedEventArgs e)
		{
			if (CommandReceived != null)
				CommandReceived(this, e);
		}
	}
}
