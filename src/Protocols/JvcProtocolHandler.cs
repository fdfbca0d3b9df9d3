/*
 * Decodes a pulse-distance infrared stream into 16-bit commands from pin transitions passed to
 * PinChanged. Each burst length is stored and added to the following gap to form one bit period,
 * and a long start burst clears the decoding state. Once sixteen bits are collected, the next
 * burst ends the frame and CommandReceived fires, counting as a repeat if it arrives within 130 ms
 * of the previous event.
 */
using System;
using System.Linq.Expressions;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
    class JvcProtocolHandler : IRemoteControlProtocolHandler
    {
        const double MinimumStartBurstLength = 0.0079; // seconds
        const double MaximumStartBurstLength = 0.0089; // seconds
        /// <summary>
        /// Burst plus gap is compared with this value: 0.5 ms + 1.6 ms = 2.1 ms gives a 1, and 0.5
        /// ms + 0.5 ms = 1.0 ms gives a 0.
        /// </summary>
        const double DataBitLengthThreshold = 1.575 / 1000.0; // seconds: when higher -> bit 1, when lower -> bit 0
        const double RepeatCommandMaxLength = 130.0/1000.0;
        /// <summary>
        /// A bit period longer than this drops the partial command; it is also the wait limit for
        /// the trailing low level.
        /// </summary>
        const double IntraBitMaxLength = 3.0 / 1000.0;

        RemoteControlReceiver Receiver;

        double BurstLength = 0.0;

        bool ReceivingStartBit = false;

        JvcCommand Command = null;
        JvcCommand LastCommand = null;
        int LastCommandRepeatCount = 0;

        /// <summary>
        /// Measures the time since the last raised event, to choose between a repeat and a new
        /// command.
        /// </summary>
        Stopwatch RepeatTimer = null;

        public JvcProtocolHandler(RemoteControlReceiver receiver)
        {
            Receiver = receiver;

            RepeatTimer = new Stopwatch();
            RepeatTimer.Start();
        }

        public void PinChanged(double time, bool newState)
        {
            if (newState) // Burst
            {
                BurstLength = time;

                // Clearing LastCommand here means the frame after a start burst is never counted
                // as a repeat.
                if (time > MinimumStartBurstLength && time < MaximumStartBurstLength) // Start burst
                {
                    Command = null;
                    LastCommand = null;
                    ReceivingStartBit = true;
                }
                else
                {
                    ReceivingStartBit = false; // No, not a start bit burst

                    // With 16 bits collected, this burst is the frame's trailing mark; the event
                    // fires only when WaitForSignalLevel returns false within 3 ms.
                    if (Command != null && Command.Count == 16)
                    {

                        if (!Receiver.WaitForSignalLevel(false, IntraBitMaxLength))
                        {
                            if (LastCommand == Command && (RepeatTimer.ElapsedTicks / (double)Stopwatch.Frequency) < RepeatCommandMaxLength)
                                OnCommandReceived(new InfraredCommandReceivedEventArgs(Command, ++LastCommandRepeatCount));
                            else
                            {
                                LastCommand = Command;
                                OnCommandReceived(new InfraredCommandReceivedEventArgs(Command, LastCommandRepeatCount=1));
                            }

                            RepeatTimer.Reset();
                            RepeatTimer.Start();
                        }
                        Command = null;
                    }
                    else
                    {
                        // The first burst after the start sequence begins a new bit collection.
                        if (Command == null)
                            Command = new JvcCommand();
                    }
                }
            }
            else // Gap
            {
                // The gap after the start burst carries no data and is skipped.
                if (!ReceivingStartBit)
                {
                    double total = BurstLength + time;
                    
                    if (total > IntraBitMaxLength)
                        Command = null;

                    if (Command != null)
                        Command.AddMostSignificantBit(total > DataBitLengthThreshold);
                }
            }
        }

        public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;
        protected virtual void OnCommandReceived(InfraredCommandReceivedEventArgs e)
        {
            if (CommandReceived != null)
                CommandReceived(this, e);
        }
    }
}
