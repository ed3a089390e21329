using System;

namespace Mailer.Core
{
    /// <summary>
    /// Doručení mailu jednomu příjemci (tabulka MailyUlohy)
    /// </summary>
    public class Task
    {
        /// <summary>
        /// Příjemce; adresa je jeho e-mail
        /// </summary>
        public int Id_Person { get; set; }

        public bool Sent { get; set; }

        /// <summary>
        /// Poslední pokus o doručení selhal
        /// </summary>
        public bool Failed { get; set; }

        /// <summary>
        /// Čas posledního pokusu o doručení, null když ještě nebyl
        /// </summary>
        public DateTime? LastAttempt { get; set; }
    }
}
