namespace Foundation
{
    /// <summary>
    /// One navigation entry for GetMobileNavBar and GetSideNavBar. The two flags decide which bars
    /// include it.
    /// </summary>
    public class MenuItem
    {
        private string _leftName; // poplisek v levém panelu
        private string _mobileName; // popisek v mobilním panelu
        /// <summary>
        /// Goes into href, or into RedirectIfNotChanged('...') when change checking is on.
        /// </summary>
        private string _link; // link na web
        /// <summary>
        /// Written into the class attribute of the side bar's &lt;i&gt; element, so it holds CSS
        /// icon classes.
        /// </summary>
        private string _iconRef; // icon url
        private bool _useInMobileMenu; // určuje jestli se bude stránka zobrazovat v mobilním rozhraní
        private bool _useInLeftMenu; // určuje jestli se bude stránka zobrazovat v levém rozhraní

        /// <summary>
        /// Konstruktor bez parametrů
        /// </summary>
        public MenuItem() { }

        /// <summary>
        /// Popisek v levém panelu na PC
        /// </summary>
        public string LeftName { get { return _leftName; } set { _leftName = value; } }

        /// <summary>
        /// Popisek v mobilním panelu
        /// </summary>
        public string MobileName { get { return _mobileName; } set { _mobileName = value; } }

        /// <summary>
        /// Link
        /// </summary>
        public string Link { get { return _link; } set { _link = value; } }

        /// <summary>
        ///  Icon reference
        /// </summary>
        public string IconRef { get { return _iconRef; } set { _iconRef = value; } }

        /// <summary>
        /// Použít v mobilním menu
        /// </summary>
        public bool UseInMobileMenu { get { return _useInMobileMenu; } set { _useInMobileMenu = value ; } }

        /// <summary>
        /// Použít v levém menu
        /// </summary>
        public bool UseInLeftMenu { get { return _useInLeftMenu; } set { _useInLeftMenu = value; } }

        /// <summary>
        /// ToString metoda
        /// </summary>
        /// <returns>String s fulzávou reprezentací</returns>
        public override string ToString()
        {
            // Returns the type name from object, not the item's values.
            return base.ToString();
        }

        /// <summary>
        /// Konstruktor s hodnotami
        /// </summary>
        /// <param name="leftName">Popisek v levém panelu na PC</param>
        /// <param name="mobileName">Popisek v mobilním panelu</param>
        /// <param name="link">Link</param>
        /// <param name="iconRef"> Icon reference</param>
        /// <param name="useInMobileMenu"> Použít v mobilním menu</param>
        /// <param name="useInLeftMenu"> Použít v levém menu</param>
        public MenuItem(string leftName, string mobileName, string link, string iconRef, bool useInMobileMenu, bool useInLeftMenu)
        {
            // No validation is done here. Null strings are rendered as empty by string.Format.
            _leftName = leftName;
            _mobileName = mobileName;
            _link = link;
            _iconRef = iconRef;
            _useInMobileMenu = useInMobileMenu;
            _useInLeftMenu = useInLeftMenu;
        }
    }
}
