using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Uživatelské funkce a zobrazované prostředky osob
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Uživatelské funkce přiřazené osobě; pro null prázdný seznam
        /// </summary>
        /// <param name="person">osoba</param>
        public List<AssignedUserEvent> GetAssignedUserEvents(IDPerson person)
        {
            List<AssignedUserEvent> events = new List<AssignedUserEvent>();
            if (person == null)
            {
                return events;
            }

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select f.IDUzivatelskaFunkce, f.Nazev, f.Popis, f.HW_RidiciModul, f.KodFunkce, f.Poradi from UzivatelskeFunkce f join OsobyUzivatelskeFunkce o on o.ID_UzivatelskaFunkce = f.IDUzivatelskaFunkce where o.ID_Osoba = @IdOsoba";
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        AssignedUserEvent evt = new AssignedUserEvent();
                        evt.Id = reader.GetInt32(0);
                        evt.Name = ReadString(reader, 1);
                        evt.Description = ReadString(reader, 2);
                        evt.SystemId = reader.GetInt32(3);
                        evt.EventCode = reader.GetInt32(4);
                        evt.Order = reader.GetInt32(5);
                        events.Add(evt);
                    }
                }
            }

            return events;
        }

        /// <summary>
        /// Skupiny zobrazovaných prostředků přiřazených osobě, každá s jejími prostředky
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        public List<DRResourceFamily> LoadDisplayResources(int idPerson)
        {
            List<DRResourceFamily> families = new List<DRResourceFamily>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select s.IDSkupina, s.Nazev, p.IDProstredek, p.Nazev from DRProstredky p join DRSkupiny s on s.IDSkupina = p.ID_Skupina join OsobyDRProstredky o on o.ID_Prostredek = p.IDProstredek where o.ID_Osoba = @IdOsoba order by s.Nazev, s.IDSkupina, p.Nazev";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (families.Count == 0 || families[families.Count - 1].Id != reader.GetInt32(0))
                        {
                            DRResourceFamily family = new DRResourceFamily();
                            family.Id = reader.GetInt32(0);
                            family.Name = ReadString(reader, 1);
                            families.Add(family);
                        }

                        DRResource resource = new DRResource();
                        resource.Id = reader.GetInt32(2);
                        resource.Name = ReadString(reader, 3);
                        families[families.Count - 1].Resources.Add(resource);
                    }
                }
            }

            return families;
        }
    }
}
