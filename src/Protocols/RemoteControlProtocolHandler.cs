/*
 * Contract for protocol decoders that take pin transitions and raise CommandReceived with decoded
 * commands.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DrateNia.Infrared
{
    interface IRemoteControlProtocolHandler
    {
        void PinChanged(double time, bool newState);
        event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;
    }
}
