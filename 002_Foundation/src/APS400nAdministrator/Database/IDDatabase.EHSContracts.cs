/*
 * Reads and writes EHS visits in EHSNavstevy and their status rows in EHSNavstevyStavy over
 * SqlClient. Every method opens and disposes its own connection, so calls share no state beyond
 * the connection string. A visit is saved by insert or update depending on its Id, and ending it
 * sets flags rather than removing the row. History queries build one SQL text from shared
 * fragments: the history condition, an optional current-status subquery, optional filters, and
 * optional sorting and paging, with every value sent as a parameter. Status rows are only ever
 * inserted here and are listed per visit in time order.
 */
using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// EHS: registrované návštěvy (tabulka EHSNavstevy), jejich stavy (EHSNavstevyStavy) a historie
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Sloupce návštěvy čtené metodou EHSContractLoad, v tomto pořadí
        /// </summary>
        private const string ContractColumns = "IDNavsteva, Nazev, Misto, Popis, PlatnostOd, PlatnostDo, ID_Uzel, ID_Trasa, ID_OdpovednaOsoba, ID_Zadavatel, ID_MailVytvoreni, ID_MailZahajeni, ID_MailBlizkyKonec, ID_MailVyprseni, ID_MailUkonceni, Uzavreno, Zmeneno";

        /// <summary>
        /// Návštěvy historie: ukončené, smazané nebo prošlé, kromě zrušených (stav Deleted)
        /// </summary>
        private const string HistoryCondition = "(Smazano = 1 or PlatnostDo < GetDate()) and not exists (select * from EHSNavstevyStavy s where s.ID_Navsteva = n.IDNavsteva and s.Stav = @Zrusena)";

        /// <summary>
        /// Aktuální stav návštěvy: nejnovější záznam, který není úpravou
        /// </summary>
        private const string CurrentStatus = "(select max(s.Stav) from EHSNavstevyStavy s where s.ID_Navsteva = n.IDNavsteva and s.Stav <> @Upravena and s.DatumCas = (select max(t.DatumCas) from EHSNavstevyStavy t where t.ID_Navsteva = n.IDNavsteva and t.Stav <> @Upravena))";

        /// <summary>
        /// Id návštěv
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných (ukončených)</param>
        /// <param name="onlyValid">jen ty, které ještě neskončily</param>
        /// <param name="includeClosed">včetně uzavřených</param>
        public List<int> EHSContractGetIdList(bool includeDeleted, bool onlyValid, bool includeClosed)
        {
            // The "where 1 = 1" lets each optional filter begin with "and". For example, (false,
            // true, false) gives "where 1 = 1 and Smazano = 0 and PlatnostDo >= GetDate() and
            // Uzavreno = 0 order by PlatnostOd". The null parameter name means ReadIdList adds no
            // parameter to the command.
            return ReadIdList("select IDNavsteva from EHSNavstevy where 1 = 1"
                + (includeDeleted ? string.Empty : " and Smazano = 0")
                + (onlyValid ? " and PlatnostDo >= GetDate()" : string.Empty)
                + (includeClosed ? string.Empty : " and Uzavreno = 0")
                + " order by PlatnostOd", null, 0);
        }

        /// <summary>
        /// Návštěva podle id; návštěva s Id 0, když není
        /// </summary>
        /// <param name="id">id návštěvy</param>
        public EHSContract EHSContractLoad(int id)
        {
            // If no row matches, this object is returned exactly as constructed.
            EHSContract contract = new EHSContract();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The reader indexes used below follow the column order of ContractColumns, so
                // that list and these indexes must change together.
                cmd.CommandText = "select " + ContractColumns + " from EHSNavstevy where IDNavsteva = @IdNavsteva";
                cmd.Parameters.AddWithValue("@IdNavsteva", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        contract.Id = reader.GetInt32(0);
                        contract.Name = ReadString(reader, 1);
                        contract.Place = ReadString(reader, 2);
                        contract.Description = ReadString(reader, 3);
                        contract.From = reader.GetDateTime(4);
                        contract.To = reader.GetDateTime(5);
                        // The folder, route and person ids are read with GetInt32, so they must be
                        // non-null in the table; GetInt32 throws on DBNull.
                        contract.Id_Folder = reader.GetInt32(6);
                        contract.Id_Route = reader.GetInt32(7);
                        contract.Id_ResponsiblePerson = reader.GetInt32(8);
                        contract.Id_ContractingPerson = reader.GetInt32(9);
                        // The five mail ids may be NULL, which is mapped to 0. Save never writes
                        // them, so they keep whatever values the table holds.
                        contract.Id_MailCreated = reader.IsDBNull(10) ? 0 : reader.GetInt32(10);
                        contract.Id_MailStarted = reader.IsDBNull(11) ? 0 : reader.GetInt32(11);
                        contract.Id_MailNearEnd = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
                        contract.Id_MailExpired = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
                        contract.Id_MailEnded = reader.IsDBNull(14) ? 0 : reader.GetInt32(14);
                        // Closed and Changed are read here, but Save does not write them; Uzavreno
                        // is changed only by EHSContractDelete in this file.
                        contract.Closed = reader.GetBoolean(15);
                        contract.Changed = reader.GetBoolean(16);
                    }
                }
            }

            return contract;
        }

        /// <summary>
        /// Uloží návštěvu; nové návštěvě nastaví Id. Stavy, účastníky, činnosti, místa a pracoviště ukládají vlastní metody.
        /// </summary>
        /// <param name="contract">návštěva</param>
        public void EHSContractSave(EHSContract contract)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Only an Id of exactly 0 inserts. Any other value, negative included, goes to the
                // update branch.
                if (contract.Id == 0)
                {
                    // The insert and the identity select run as one batch on one command, so
                    // SCOPE_IDENTITY sees this insert. It is cast to int because SQL returns it as
                    // numeric, and the unboxing cast after ExecuteScalar needs a boxed int.
                    cmd.CommandText = "insert into EHSNavstevy (Nazev, Misto, Popis, PlatnostOd, PlatnostDo, ID_Uzel, ID_Trasa, ID_OdpovednaOsoba, ID_Zadavatel) "
                        + "values (@Nazev, @Misto, @Popis, @PlatnostOd, @PlatnostDo, @IdUzel, @IdTrasa, @IdOdpovednaOsoba, @IdZadavatel); select cast(SCOPE_IDENTITY() as int)";
                }
                else
                {
                    // The update ends by selecting @IdNavsteva, so both branches return a scalar
                    // for the same assignment. If the id has no matching row, nothing changes and
                    // the Id stays as it was.
                    cmd.CommandText = "update EHSNavstevy set Nazev = @Nazev, Misto = @Misto, Popis = @Popis, PlatnostOd = @PlatnostOd, PlatnostDo = @PlatnostDo, ID_Uzel = @IdUzel, "
                        + "ID_Trasa = @IdTrasa, ID_OdpovednaOsoba = @IdOdpovednaOsoba, ID_Zadavatel = @IdZadavatel where IDNavsteva = @IdNavsteva; select @IdNavsteva";
                    cmd.Parameters.AddWithValue("@IdNavsteva", contract.Id);
                }
                cmd.Parameters.AddWithValue("@Nazev", contract.Name);
                // Place and Description pass through DbText, but Name is bound as it is.
                cmd.Parameters.AddWithValue("@Misto", DbText(contract.Place));
                cmd.Parameters.AddWithValue("@Popis", DbText(contract.Description));
                cmd.Parameters.AddWithValue("@PlatnostOd", contract.From);
                cmd.Parameters.AddWithValue("@PlatnostDo", contract.To);
                cmd.Parameters.AddWithValue("@IdUzel", contract.Id_Folder);
                cmd.Parameters.AddWithValue("@IdTrasa", contract.Id_Route);
                cmd.Parameters.AddWithValue("@IdOdpovednaOsoba", contract.Id_ResponsiblePerson);
                cmd.Parameters.AddWithValue("@IdZadavatel", contract.Id_ContractingPerson);

                // Sets the new identity after an insert, and writes back the unchanged Id after an
                // update.
                contract.Id = (int)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Ukončí návštěvu: zůstane jen v historii
        /// </summary>
        /// <param name="id">id návštěvy</param>
        public void EHSContractDelete(int id)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // A single true parameter sets both Smazano and Uzavreno. Afterwards the visit
                // drops out of EHSContractGetIdList unless deleted and closed rows are requested,
                // and it meets the Smazano = 1 part of the history condition.
                cmd.CommandText = "update EHSNavstevy set Smazano = @Smazano, Uzavreno = @Smazano where IDNavsteva = @IdNavsteva";
                cmd.Parameters.AddWithValue("@IdNavsteva", id);
                cmd.Parameters.AddWithValue("@Smazano", true);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Firmy (složky) návštěv v historii: id a firma, jinak název složky
        /// </summary>
        public List<Tuple<int, string>> EHSContractHistoryGetContractorList()
        {
            List<Tuple<int, string>> contractors = new List<Tuple<int, string>>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The company name is used unless it is NULL or empty, in which case the folder's
                // Nazev is used. The "in" subquery returns each folder once, even when several
                // history visits point to it.
                cmd.CommandText = "select IDUzel, case when IsNull(FirmaNazev, '') = '' then Nazev else FirmaNazev end from Uzly "
                    + "where IDUzel in (select n.ID_Uzel from EHSNavstevy n where " + HistoryCondition + ")";
                // The history condition refers to @Zrusena, so every query that embeds it must
                // bind this parameter.
                cmd.Parameters.AddWithValue("@Zrusena", (int)EHSStatuses.Deleted);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        contractors.Add(new Tuple<int, string>(reader.GetInt32(0), reader.GetString(1)));
                    }
                }
            }

            return contractors;
        }

        /// <summary>
        /// Počet návštěv historie podle filtru (null: bez omezení)
        /// </summary>
        /// <param name="from">začátek nejdříve</param>
        /// <param name="to">konec nejpozději</param>
        /// <param name="idFolder">složka firmy</param>
        /// <param name="status">aktuální stav</param>
        public int EHSContractHistoryGetCount(DateTime? from, DateTime? to, int? idFolder, EHSStatuses? status)
        {
            // An empty order and a pageSize of 0 leave out sorting and paging. count(*) always
            // returns exactly one row, so element 0 exists. It is cast to int because ReadHistory
            // reads the first column with GetInt32.
            List<int> count = ReadHistory("select cast(count(*) as int) from EHSNavstevy n", string.Empty, from, to, idFolder, status, 0, 0);
            return count[0];
        }

        /// <summary>
        /// Id návštěv jedné stránky historie podle filtru, případně podle počtu členů, jinak od nejpozději končících
        /// </summary>
        /// <param name="from">začátek nejdříve</param>
        /// <param name="to">konec nejpozději</param>
        /// <param name="idFolder">složka firmy</param>
        /// <param name="status">aktuální stav</param>
        /// <param name="page">stránka od 1</param>
        /// <param name="pageSize">návštěv na stránku</param>
        /// <param name="membersDescending">podle počtu členů sestupně (true) nebo vzestupně (false); null: bez řazení podle členů</param>
        public List<int> EHSContractHistoryGetIdList(DateTime? from, DateTime? to, int? idFolder, EHSStatuses? status, int page, int pageSize, bool? membersDescending)
        {
            // With true this gives " (select count(*) ...) desc,"; with false it gives the same
            // subquery with only a comma (ascending). The trailing comma joins it to the fixed
            // keys that follow.
            string members = membersDescending.HasValue ? " (select count(*) from EHSNavstevyOsoby o where o.ID_Navsteva = n.IDNavsteva)" + (membersDescending.Value ? " desc," : ",") : string.Empty;
            // PlatnostDo desc, then IDNavsteva desc, give a stable order for paging. For example,
            // page 3 with pageSize 20 skips (3 - 1) * 20 = 40 rows and fetches 20. pageSize must
            // be positive, because @Preskocit and @Pocet are bound only in that case.
            return ReadHistory("select IDNavsteva from EHSNavstevy n",
                " order by" + members + " PlatnostDo desc, IDNavsteva desc offset @Preskocit rows fetch next @Pocet rows only",
                from, to, idFolder, status, (page - 1) * pageSize, pageSize);
        }

        /// <summary>
        /// Builds and runs one history query, returning the int in the first column of each row. It
        /// serves both the count and the id page.
        /// </summary>
        private List<int> ReadHistory(string select, string order, DateTime? from, DateTime? to, int? idFolder, EHSStatuses? status, int skip, int pageSize)
        {
            List<int> ids = new List<int>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The select must alias EHSNavstevy as n, because the history and status fragments
                // refer to n.IDNavsteva. A folder id of 0 and a status of 0 are treated like null
                // and add no filter. From bounds the start date (PlatnostOd >= from) and to bounds
                // the end date (PlatnostDo <= to). The order text is appended last, after all
                // filters.
                cmd.CommandText = select + " where " + HistoryCondition
                    + (from.HasValue ? " and PlatnostOd >= @Od" : string.Empty)
                    + (to.HasValue ? " and PlatnostDo <= @Do" : string.Empty)
                    + (idFolder.HasValue && idFolder.Value != 0 ? " and ID_Uzel = @IdUzel" : string.Empty)
                    + (status.HasValue && status.Value != 0 ? " and " + CurrentStatus + " = @Stav" : string.Empty)
                    + order;
                // Bound on every call, because the history condition is always part of the text.
                cmd.Parameters.AddWithValue("@Zrusena", (int)EHSStatuses.Deleted);
                if (from.HasValue)
                {
                    cmd.Parameters.AddWithValue("@Od", from.Value);
                }
                if (to.HasValue)
                {
                    cmd.Parameters.AddWithValue("@Do", to.Value);
                }
                if (idFolder.HasValue && idFolder.Value != 0)
                {
                    cmd.Parameters.AddWithValue("@IdUzel", idFolder.Value);
                }
                // @Upravena appears only in the current-status subquery. That subquery takes the
                // latest DatumCas among rows that are not Upravena, and uses max(Stav) if several
                // rows share that time. For example, a row at 10:00 and one at 11:00, plus an
                // Upravena row at 12:00, yield the 11:00 status. A visit with no such rows gives
                // NULL, so it never equals @Stav.
                if (status.HasValue && status.Value != 0)
                {
                    cmd.Parameters.AddWithValue("@Upravena", (int)EHSStatuses.Edited);
                    cmd.Parameters.AddWithValue("@Stav", (int)status.Value);
                }
                // Bound only for the paged caller; the count query's text has no offset clause.
                if (pageSize > 0)
                {
                    cmd.Parameters.AddWithValue("@Preskocit", skip);
                    cmd.Parameters.AddWithValue("@Pocet", pageSize);
                }

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Id záznamů stavů návštěvy
        /// </summary>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<int> EHSContractStatusGetIdList_idContract(int idContract, bool includeDeleted)
        {
            // Ordered by DatumCas, with IDStav breaking ties between rows that have the same time.
            return ReadIdList("select IDStav from EHSNavstevyStavy where ID_Navsteva = @IdNavsteva" + (includeDeleted ? string.Empty : " and Smazano = 0") + " order by DatumCas, IDStav", "@IdNavsteva", idContract);
        }

        /// <summary>
        /// Záznam stavu podle id
        /// </summary>
        /// <param name="id">id záznamu</param>
        public EHSContractStatus EHSContractStatusLoad(int id)
        {
            // If no row matches, this object is returned exactly as constructed.
            EHSContractStatus status = new EHSContractStatus();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select ID_Navsteva, Stav, DatumCas, Popis, ID_Osoba from EHSNavstevyStavy where IDStav = @IdStav";
                cmd.Parameters.AddWithValue("@IdStav", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        status.Id_EHSContract = reader.GetInt32(0);
                        // The stored int is cast to EHSStatuses without checking that it is a
                        // defined member.
                        status.EHSStatus = (EHSStatuses)reader.GetInt32(1);
                        status.DateTime = reader.GetDateTime(2);
                        status.Description = ReadString(reader, 3);
                        status.Id_Person = reader.GetInt32(4);
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Zapíše nový stav návštěvy
        /// </summary>
        /// <param name="status">stav</param>
        public void EHSContractStatusSave(EHSContractStatus status)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Always inserts a new row and does not read back its id, so existing status rows
                // are never modified by this method.
                cmd.CommandText = "insert into EHSNavstevyStavy (ID_Navsteva, Stav, DatumCas, Popis, ID_Osoba) values (@IdNavsteva, @Stav, @DatumCas, @Popis, @IdOsoba)";
                cmd.Parameters.AddWithValue("@IdNavsteva", status.Id_EHSContract);
                cmd.Parameters.AddWithValue("@Stav", (int)status.EHSStatus);
                cmd.Parameters.AddWithValue("@DatumCas", status.DateTime);
                cmd.Parameters.AddWithValue("@Popis", DbText(status.Description));
                cmd.Parameters.AddWithValue("@IdOsoba", status.Id_Person);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
