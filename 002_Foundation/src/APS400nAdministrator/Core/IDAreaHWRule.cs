namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Pravidlo oblasti: průchod čtečkou daným směrem, případně s daným kódem klávesy, vede do oblasti (tabulka OblastiCtecky)
    /// </summary>
    public class IDAreaHWRule
    {
        /// <summary>
        /// Směr průchodu čtečkou (OblastiCtecky.Smer)
        /// </summary>
        public enum Directions
        {
            Entry = 0,
            Exit = 1
        }

        /// <summary>
        /// Konstruktor, parametry v pořadí sloupců procedury GetOblastiCtecky
        /// </summary>
        /// <param name="hwController">adresa řídicího modulu</param>
        /// <param name="hwReader">adresa čtečky v řídicím modulu</param>
        /// <param name="direction">směr průchodu (Directions)</param>
        /// <param name="keyCode">kód klávesy, -1 pro jakýkoli</param>
        /// <param name="idArea">id oblasti, do které průchod vede</param>
        public IDAreaHWRule(int hwController, int hwReader, int direction, int keyCode, int idArea)
        {
            HWController = hwController;
            HWReader = hwReader;
            Direction = (Directions)direction;
            KeyCode = keyCode;
            IdArea = idArea;
        }

        public int HWController { get; }

        public int HWReader { get; }

        public Directions Direction { get; }

        /// <summary>
        /// Kód klávesy, -1 pro jakýkoli
        /// </summary>
        public int KeyCode { get; }

        public int IdArea { get; }
    }
}
