/*
 * Base class for the message types, giving each a Guid Id and an int Attempt.
 */
using System;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class VatsMessage {
        public Guid Id { get; set; }

        /// <summary>
        /// текущая попытка 
        /// </summary>
        public int Attempt { get; set; }

    }
}
