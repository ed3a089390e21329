using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Odkaz na záznam podle id se sledováním změn: změna Id nebo Deleted ho označí jako změněný
    /// </summary>
    [Serializable]
    public class Link
    {
        private int _id;
        private bool _deleted;

        /// <summary>
        /// Nový odkaz; změněným se stane nastavením Id
        /// </summary>
        public Link()
        {
        }

        /// <summary>
        /// Odkaz na uložený záznam, nezměněný
        /// </summary>
        /// <param name="id">id záznamu</param>
        public Link(int id)
        {
            _id = id;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; Changed = true; }
        }

        /// <summary>
        /// Odkaz se má při uložení odstranit
        /// </summary>
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; Changed = true; }
        }

        /// <summary>
        /// Odkaz se liší od uloženého
        /// </summary>
        public bool Changed { get; set; }

        public object Tag { get; set; }
    }
}
