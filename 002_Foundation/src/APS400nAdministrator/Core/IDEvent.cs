using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Událost, kterou osoba vstoupila do oblasti
    /// </summary>
    public class IDEvent
    {
        public DateTime EventDateTime { get; set; }
    }
}
