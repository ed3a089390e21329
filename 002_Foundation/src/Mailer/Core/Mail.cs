using System;

namespace Mailer.Core
{
    /// <summary>
    /// Mail ve frontě k odeslání (tabulka Maily)
    /// </summary>
    public class Mail
    {
        public int IdMail { get; set; }

        /// <summary>
        /// Stažen z fronty před odesláním
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Právě se odesílá
        /// </summary>
        public bool Sending { get; set; }

        public bool Sent { get; set; }

        /// <summary>
        /// Některému příjemci se mail nepodařilo doručit
        /// </summary>
        public bool AnyTaskFailed { get; set; }

        /// <summary>
        /// Kdy se má mail odeslat
        /// </summary>
        public DateTime DateTimeSendAt { get; set; }
    }
}
