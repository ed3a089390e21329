using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// EHS: účastníci, činnosti, místa a pracoviště obsluhy registrovaných návštěv; trasy a odpovědné osoby
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Účastníci návštěvy jako vazby návštěva (IdLeft) - osoba (IdRight)
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných osob</param>
        /// <param name="idContract">id návštěvy</param>
        public List<Relationship> EHSContractMemberGetIdList_idContract(bool includeDeleted, int idContract)
        {
            return ReadPairList("select m.ID_Navsteva, m.ID_Osoba from EHSNavstevyOsoby m join Osoby o on o.IDOsoba = m.ID_Osoba where m.ID_Navsteva = @Id"
                + (includeDeleted ? string.Empty : " and (o.Priznaky & 0x01) = 0x00"), "@Id", idContract);
        }

        /// <summary>
        /// Účastníci všech návštěv jako vazby návštěva (IdLeft) - osoba (IdRight)
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných osob</param>
        public List<Relationship> EHSContractMemberGetIdList(bool includeDeleted)
        {
            return ReadPairList("select m.ID_Navsteva, m.ID_Osoba from EHSNavstevyOsoby m join Osoby o on o.IDOsoba = m.ID_Osoba"
                + (includeDeleted ? string.Empty : " where (o.Priznaky & 0x01) = 0x00") + " order by m.ID_Navsteva", null, 0);
        }

        /// <summary>
        /// Účastník návštěvy, nezměněný
        /// </summary>
        /// <param name="id">vazba návštěva (IdLeft) - osoba (IdRight)</param>
        public EHSContractMember EHSContractMemberLoad(Relationship id)
        {
            EHSContractMember member = new EHSContractMember();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select ID_Navsteva, ID_Osoba, PlatnostOd, PlatnostDo, Popis, Vstoupil from EHSNavstevyOsoby where ID_Navsteva = @IdLeft and ID_Osoba = @IdRight";
                cmd.Parameters.AddWithValue("@IdLeft", id.IdLeft);
                cmd.Parameters.AddWithValue("@IdRight", id.IdRight);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        member.Id = new Relationship(reader.GetInt32(0), reader.GetInt32(1));
                        member.Id_EHSContract = reader.GetInt32(0);
                        member.Id_Person = reader.GetInt32(1);
                        member.From = reader.GetDateTime(2);
                        member.To = reader.GetDateTime(3);
                        member.Description = ReadString(reader, 4);
                        member.Entered = reader.GetBoolean(5);
                        member.Changed = false;
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Uloží účastníka návštěvy (vloží nebo změní)
        /// </summary>
        /// <param name="member">účastník</param>
        public void EHSContractMemberSave(EHSContractMember member)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "update EHSNavstevyOsoby set PlatnostOd = @PlatnostOd, PlatnostDo = @PlatnostDo, Popis = @Popis where ID_Navsteva = @IdLeft and ID_Osoba = @IdRight; "
                    + "insert into EHSNavstevyOsoby (ID_Navsteva, ID_Osoba, PlatnostOd, PlatnostDo, Popis) select @IdLeft, @IdRight, @PlatnostOd, @PlatnostDo, @Popis "
                    + "where not exists (select * from EHSNavstevyOsoby where ID_Navsteva = @IdLeft and ID_Osoba = @IdRight)";
                cmd.Parameters.AddWithValue("@IdLeft", member.Id.IdLeft);
                cmd.Parameters.AddWithValue("@IdRight", member.Id.IdRight);
                cmd.Parameters.AddWithValue("@PlatnostOd", member.From);
                cmd.Parameters.AddWithValue("@PlatnostDo", member.To);
                cmd.Parameters.AddWithValue("@Popis", DbText(member.Description));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Odebere účastníka návštěvy
        /// </summary>
        /// <param name="id">vazba návštěva (IdLeft) - osoba (IdRight)</param>
        public void EHSContractMemberDelete(Relationship id)
        {
            ExecutePair("delete from EHSNavstevyOsoby where ID_Navsteva = @IdLeft and ID_Osoba = @IdRight", id.IdLeft, id.IdRight);
        }

        /// <summary>
        /// Činnosti návštěvy jako vazby činnost (IdLeft) - návštěva (IdRight)
        /// </summary>
        /// <param name="idContract">id návštěvy</param>
        public List<Relationship> EHSWork_ContractLoad_Contract(int idContract)
        {
            return ReadPairList("select ID_Prace, ID_Navsteva from EHSPraceNavstevy where ID_Navsteva = @Id", "@Id", idContract);
        }

        /// <summary>
        /// Přiřadí činnost návštěvě
        /// </summary>
        /// <param name="relationship">vazba činnost (IdLeft) - návštěva (IdRight)</param>
        public void EHSWork_ContractSave(Relationship relationship)
        {
            ExecutePair("insert into EHSPraceNavstevy (ID_Prace, ID_Navsteva) select @IdLeft, @IdRight where not exists (select * from EHSPraceNavstevy where ID_Prace = @IdLeft and ID_Navsteva = @IdRight)", relationship.IdLeft, relationship.IdRight);
        }

        /// <summary>
        /// Odebere činnost návštěvě
        /// </summary>
        /// <param name="idWork">id činnosti</param>
        /// <param name="idContract">id návštěvy</param>
        public void EHSWork_ContractDelete(int idWork, int idContract)
        {
            ExecutePair("delete from EHSPraceNavstevy where ID_Prace = @IdLeft and ID_Navsteva = @IdRight", idWork, idContract);
        }

        /// <summary>
        /// Id míst návštěvy
        /// </summary>
        /// <param name="idNavsteva">id návštěvy</param>
        public List<int> EHSMistoGetIdList_idNavsteva(int idNavsteva)
        {
            return ReadIdList("select ID_Misto from EHSNavstevyMista where ID_Navsteva = @IdNavsteva", "@IdNavsteva", idNavsteva);
        }

        /// <summary>
        /// Id všech míst
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<int> EHSPlaceGetIdList(bool includeDeleted)
        {
            return ReadIdList("select IDMisto from EHSMista" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev", null, 0);
        }

        /// <summary>
        /// Místo podle id, nezměněné
        /// </summary>
        /// <param name="id">id místa</param>
        public EHSPlace EHSPlaceLoad(int id)
        {
            EHSPlace place = new EHSPlace();
            place.Name = ReadName("select Nazev from EHSMista where IDMisto = @Id", id);
            place.Id = place.Name == null ? 0 : id;
            place.Changed = false;

            return place;
        }

        /// <summary>
        /// Přiřadí místo návštěvě
        /// </summary>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="idPlace">id místa</param>
        public void EHSContract_EHSPlaceSave(int idContract, int idPlace)
        {
            ExecutePair("insert into EHSNavstevyMista (ID_Navsteva, ID_Misto) select @IdLeft, @IdRight where not exists (select * from EHSNavstevyMista where ID_Navsteva = @IdLeft and ID_Misto = @IdRight)", idContract, idPlace);
        }

        /// <summary>
        /// Odebere místo návštěvě
        /// </summary>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="idPlace">id místa</param>
        public void EHSContract_EHSPlaceDelete(int idContract, int idPlace)
        {
            ExecutePair("delete from EHSNavstevyMista where ID_Navsteva = @IdLeft and ID_Misto = @IdRight", idContract, idPlace);
        }

        /// <summary>
        /// Pracoviště obsluhy návštěvy jako vazby návštěva (IdLeft) - pracoviště (IdRight); žádné: návštěva je na všech
        /// </summary>
        /// <param name="idContract">id návštěvy</param>
        public List<Relationship> IDAttendantWorkplace_EHSContractLoad_Workplace(int idContract)
        {
            return ReadPairList("select ID_Navsteva, ID_Pracoviste from EHSNavstevyPracoviste where ID_Navsteva = @Id", "@Id", idContract);
        }

        /// <summary>
        /// Přiřadí pracoviště obsluhy návštěvě
        /// </summary>
        /// <param name="relationship">vazba návštěva (IdLeft) - pracoviště (IdRight)</param>
        public void IDAttendantWorkplace_EHSContractSave(Relationship relationship)
        {
            ExecutePair("insert into EHSNavstevyPracoviste (ID_Navsteva, ID_Pracoviste) select @IdLeft, @IdRight where not exists (select * from EHSNavstevyPracoviste where ID_Navsteva = @IdLeft and ID_Pracoviste = @IdRight)", relationship.IdLeft, relationship.IdRight);
        }

        /// <summary>
        /// Odebere pracoviště obsluhy návštěvě
        /// </summary>
        /// <param name="relationship">vazba návštěva (IdLeft) - pracoviště (IdRight)</param>
        public void IDAttendantWorkplace_EHSContractDelete(Relationship relationship)
        {
            ExecutePair("delete from EHSNavstevyPracoviste where ID_Navsteva = @IdLeft and ID_Pracoviste = @IdRight", relationship.IdLeft, relationship.IdRight);
        }

        /// <summary>
        /// Pracoviště obsluhy podle id
        /// </summary>
        /// <param name="id">id pracoviště</param>
        /// <param name="includeDeleted">i smazané</param>
        public IDAttendantWorkplace LoadIDAttendanceWorkplace(int id, bool includeDeleted)
        {
            IDAttendantWorkplace workplace = new IDAttendantWorkplace();
            workplace.Name = ReadName("select Nazev from PracovisteObsluhy where IDPracoviste = @Id" + (includeDeleted ? string.Empty : " and Smazano = 0"), id);
            workplace.Id = workplace.Name == null ? 0 : id;

            return workplace;
        }

        /// <summary>
        /// Všechna pracoviště obsluhy
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<IDAttendantWorkplace> LoadIDAttendanceWorkplaceList(bool includeDeleted)
        {
            List<IDAttendantWorkplace> workplaces = new List<IDAttendantWorkplace>();
            foreach (int id in ReadIdList("select IDPracoviste from PracovisteObsluhy" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev", null, 0))
            {
                workplaces.Add(LoadIDAttendanceWorkplace(id, true));
            }

            return workplaces;
        }

        /// <summary>
        /// Všechny trasy
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<IDTrasa> LoadIDTrasaList(bool includeDeleted)
        {
            List<IDTrasa> routes = new List<IDTrasa>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDTrasa, Nazev, Smazano, Zakazana from Trasy" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDTrasa route = new IDTrasa();
                        route.Id = reader.GetInt32(0);
                        route.Name = ReadString(reader, 1);
                        route.Deleted = reader.GetBoolean(2);
                        route.IsDisabled = reader.GetBoolean(3);
                        routes.Add(route);
                    }
                }
            }

            return routes;
        }

        /// <summary>
        /// Osoby, které mohou být odpovědné za návštěvu: EHS manažeři a schvalovatelé
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných osob</param>
        public List<IDPerson> GetResponsiblePersons(bool includeDeleted)
        {
            List<IDPerson> persons = new List<IDPerson>();
            foreach (int id in ReadIdList("select IDOsoba from Osoby where (EHSManager = 1 or IDOsoba in (select ID_Osoba from EHSSchvalovatele where Smazano = 0))"
                + (includeDeleted ? string.Empty : " and (Priznaky & 0x01) = 0x00"), null, 0))
            {
                persons.Add(GetIDPerson(id));
            }

            return persons;
        }

        /// <summary>
        /// Dvojice id z prvních dvou sloupců dotazu s nejvýš jedním parametrem, jako nezměněné vazby
        /// </summary>
        private List<Relationship> ReadPairList(string sql, string parameter, int value)
        {
            return ReadList(sql, parameter, value, reader => new Relationship(reader.GetInt32(0), reader.GetInt32(1)));
        }

        /// <summary>
        /// Text z dotazu s parametrem @Id, null když řádek není
        /// </summary>
        private string ReadName(string sql, int id)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@Id", id);

                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Příkaz s parametry @IdLeft a @IdRight
        /// </summary>
        private void ExecutePair(string sql, int idLeft, int idRight)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@IdLeft", idLeft);
                cmd.Parameters.AddWithValue("@IdRight", idRight);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
