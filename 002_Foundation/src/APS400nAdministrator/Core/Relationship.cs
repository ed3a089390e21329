using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Vazba dvou záznamů podle id se sledováním změn: změna id nebo Deleted ji označí jako změněnou
    /// </summary>
    [Serializable]
    public class Relationship
    {
        private int _idLeft;
        private int _idRight;
        private bool _deleted;

        /// <summary>
        /// Nová vazba; změněnou se stane nastavením id
        /// </summary>
        public Relationship()
        {
        }

        /// <summary>
        /// Vazba na uložené záznamy, nezměněná
        /// </summary>
        /// <param name="idLeft">id levého záznamu</param>
        /// <param name="idRight">id pravého záznamu</param>
        public Relationship(int idLeft, int idRight)
        {
            _idLeft = idLeft;
            _idRight = idRight;
        }

        public int IdLeft
        {
            get { return _idLeft; }
            set { _idLeft = value; Changed = true; }
        }

        public int IdRight
        {
            get { return _idRight; }
            set { _idRight = value; Changed = true; }
        }

        /// <summary>
        /// Vazba se má při uložení odstranit
        /// </summary>
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; Changed = true; }
        }

        /// <summary>
        /// Vazba se liší od uložené
        /// </summary>
        public bool Changed { get; set; }
    }
}
