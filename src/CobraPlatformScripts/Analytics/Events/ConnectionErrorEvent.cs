/*
 * Reports a connection failure as "Connection_Error" with the error type, device, operating system
 * and connection type, plus link quality figures, every one supplied by the caller.
 */
using Assets.Scripts.Analytics.Events.Base;
using System;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ConnectionErrorEvent : CobraAbstractPlayerEvent
    {
        public ConnectionErrorEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Connection_Error"; }
        }

        public string ErrorType
        {
            get; set;
        }

        public string Device
        {
            get; set;
        }

        public string OperatingSystem
        {
            get; set;
        }

        public string ConnectionType
        {
            get; set;
        }

        /// <summary>
        /// Both quality figures are floats that default to 0 when unset, so a 0 can mean either a
        /// measured value of zero or one never filled in.
        /// </summary>
        public float PacketLossPercentage
        {
            get; set;
        }

        public float AveragePing
        {
            get; set;
        }
    }
}
