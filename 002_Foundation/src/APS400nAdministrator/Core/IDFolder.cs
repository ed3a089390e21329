namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Složka stromu osob (tabulka Uzly), případně s údaji firmy
    /// </summary>
    public class IDFolder
    {
        /// <summary>
        /// Nová složka pod zadaným rodičem; řádek v databázi vznikne až uložením
        /// </summary>
        /// <param name="parent">nadřazená složka, null pro kořen</param>
        public IDFolder(IDFolder parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Uzly.IDUzel, 0 pro novou složku
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public IDFolder Parent { get; set; }

        /// <summary>
        /// Pomocná hodnota volajícího (hloubka ve stromu)
        /// </summary>
        public object Tag { get; set; }

        public bool CompanyFolder { get; set; }

        public string CompanyName { get; set; }

        public string CompanyBranch { get; set; }

        public string CompanyFieldOfActivity { get; set; }

        public string CompanyId { get; set; }

        public string CompanyVatId { get; set; }

        public string CompanyCountry { get; set; }

        public string CompanyCity { get; set; }

        public string CompanyStreet { get; set; }

        public string CompanyPostalCode { get; set; }

        public string CompanyNote { get; set; }
    }
}
