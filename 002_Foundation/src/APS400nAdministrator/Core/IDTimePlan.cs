namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Časový plán (tabulka CasovePlany): pro každý den dva intervaly od-do
    /// </summary>
    public class IDTimePlan
    {
        /// <summary>
        /// Čas v plánu: hodina a minuta
        /// </summary>
        public class Time
        {
            public byte Hour { get; set; }

            public byte Minute { get; set; }
        }

        /// <summary>
        /// Dny plánu: pondělí až pátek, sobota, neděle, svátek
        /// </summary>
        private const int Days = 8;

        /// <summary>
        /// Časy dne: od a do prvního intervalu, od a do druhého intervalu
        /// </summary>
        private const int TimesPerDay = 4;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="id">id plánu</param>
        /// <param name="number">číslo plánu</param>
        /// <param name="text">název plánu</param>
        /// <param name="definition">definice plánu, 64 bajtů: po dnech čtyři časy, každý hodina a minuta</param>
        public IDTimePlan(int id, int number, string text, byte[] definition)
        {
            Id = id;
            Number = number;
            Text = text;

            AllDays = new Time[Days, TimesPerDay];
            for (int day = 0; day < Days; day++)
            {
                for (int i = 0; i < TimesPerDay; i++)
                {
                    int offset = (day * TimesPerDay + i) * 2;
                    AllDays[day, i] = new Time();
                    AllDays[day, i].Hour = definition[offset];
                    AllDays[day, i].Minute = definition[offset + 1];
                }
            }
        }

        /// <summary>
        /// CasovePlany.IDCasovyPlan
        /// </summary>
        public int Id { get; }

        public int Number { get; }

        public string Text { get; }

        /// <summary>
        /// Plán má neuložené změny
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Časy plánu [den 0-7, čas 0-3]
        /// </summary>
        public Time[,] AllDays { get; }

        /// <summary>
        /// Definice plánu, 64 bajtů ve stejném uspořádání jako v konstruktoru
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
                byte[] data = new byte[Days * TimesPerDay * 2];
                for (int day = 0; day < Days; day++)
                {
                    for (int i = 0; i < TimesPerDay; i++)
                    {
                        int offset = (day * TimesPerDay + i) * 2;
                        data[offset] = AllDays[day, i].Hour;
                        data[offset + 1] = AllDays[day, i].Minute;
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Všechny časy jsou platné (hodina 0-23, minuta 0-59) a žádný interval nekončí dřív, než začíná
        /// </summary>
        public bool IsValid
        {
            get
            {
                for (int day = 0; day < Days; day++)
                {
                    for (int i = 0; i < TimesPerDay; i++)
                    {
                        if (AllDays[day, i].Hour > 23 || AllDays[day, i].Minute > 59)
                        {
                            return false;
                        }
                    }

                    for (int i = 0; i < TimesPerDay; i += 2)
                    {
                        if (Minutes(AllDays[day, i]) > Minutes(AllDays[day, i + 1]))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        private static int Minutes(Time time)
        {
            return time.Hour * 60 + time.Minute;
        }
    }
}
