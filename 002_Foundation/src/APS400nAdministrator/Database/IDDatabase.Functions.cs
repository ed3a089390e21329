/*
 * Reads, for one person, the user functions assigned to them and the display resources they may
 * watch. That covers resources grouped into families, display rules that map a resource value to a
 * status and an optional user function, the icon images of those statuses, and the statuses of
 * resources changed since a given moment. LoadDisplayResources and LoadDisplayResourceIcons give
 * the static picture. LoadDisplayResourceStatuses is called repeatedly, passing the readAt it
 * returned last time as the next changedSince. ReadDRStatus and ReadAssignedUserEvent decode
 * columns from a given starting column, so each query must list its columns in exactly the order
 * these helpers read them.
 */
using APS400nAdministrator.Core;
using System;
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
        /// Uživatelské funkce přiřazené osobě
        /// </summary>
        /// <param name="person">osoba</param>
        public List<AssignedUserEvent> GetAssignedUserEvents(IDPerson person)
        {
            List<AssignedUserEvent> events = new List<AssignedUserEvent>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Only functions linked to the person through OsobyUzivatelskeFunkce are returned,
                // in no requested order. The six selected columns start at column 0, as
                // ReadAssignedUserEvent expects.
                cmd.CommandText = "select f.IDUzivatelskaFunkce, f.Nazev, f.Popis, f.HW_RidiciModul, f.KodFunkce, f.Poradi from UzivatelskeFunkce f join OsobyUzivatelskeFunkce o on o.ID_UzivatelskaFunkce = f.IDUzivatelskaFunkce where o.ID_Osoba = @IdOsoba";
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        events.Add(ReadAssignedUserEvent(reader, 0));
                    }
                }
            }

            return events;
        }

        /// <summary>
        /// Skupiny zobrazovaných prostředků přiřazených osobě, každá s jejími prostředky a jejich pravidly zobrazení
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        public List<DRResourceFamily> LoadDisplayResources(int idPerson)
        {
            List<DRResourceFamily> families = new List<DRResourceFamily>();
            // resources indexes every loaded resource by id so that the second query can attach
            // rules to the right object.
            Dictionary<int, DRResource> resources = new Dictionary<int, DRResource>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Sorting by group name and then group id keeps all rows of one group together,
                // even when two groups share a name. The grouping below depends on that order.
                cmd.CommandText = "select s.IDSkupina, s.Nazev, p.IDProstredek, p.Nazev from DRProstredky p join DRSkupiny s on s.IDSkupina = p.ID_Skupina join OsobyDRProstredky o on o.ID_Prostredek = p.IDProstredek where o.ID_Osoba = @IdOsoba order by s.Nazev, s.IDSkupina, p.Nazev";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A new family starts whenever the group id differs from that of the last
                        // family. Example: rows (group 3, A), (3, B), (8, C) give family 3 with A
                        // and B, then family 8 with C.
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
                        resources[resource.Id] = resource;
                    }
                }

                // The second command runs on the same open connection after the first reader has
                // been closed.
                cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The rules are limited to the same person's resources as in the first query.
                // IsNull turns a missing icon into -1, and the left join gives NULL function
                // columns for a rule without a user function.
                cmd.CommandText = "select r.ID_Prostredek, r.Hodnota, s.IDStav, s.Nazev, IsNull(s.ID_Ikona, -1), f.IDUzivatelskaFunkce, f.Nazev, f.Popis, f.HW_RidiciModul, f.KodFunkce, f.Poradi from DRPravidla r join DRStavy s on s.IDStav = r.ID_Stav join OsobyDRProstredky o on o.ID_Prostredek = r.ID_Prostredek left join UzivatelskeFunkce f on f.IDUzivatelskaFunkce = r.ID_UzivatelskaFunkce where o.ID_Osoba = @IdOsoba order by r.ID_Prostredek, r.Hodnota";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DRDisplayRule rule = new DRDisplayRule();
                        rule.Status = ReadDRStatus(reader, 2);
                        // A NULL in column 5 means the left join found no function, so UserEvent
                        // stays null.
                        rule.UserEvent = reader.IsDBNull(5) ? null : ReadAssignedUserEvent(reader, 5);
                        // DisplayRules is keyed by the rule value (Hodnota); a later row with the
                        // same resource and value replaces the earlier one. The resource must
                        // already have been loaded by the first query.
                        resources[reader.GetInt32(0)].DisplayRules[reader.GetInt32(1)] = rule;
                    }
                }
            }

            return families;
        }

        /// <summary>
        /// Ikony stavů zobrazovaných prostředků přiřazených osobě, podle id ikony
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        public Dictionary<int, DRIcon> LoadDisplayResourceIcons(int idPerson)
        {
            Dictionary<int, DRIcon> icons = new Dictionary<int, DRIcon>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Only icons referenced by statuses in the person's rules are loaded. Statuses
                // without an icon carry -1 and have no entry here, so a lookup by IdIcon has to
                // handle a missing key.
                cmd.CommandText = "select i.IDIkona, i.Obrazek from DRIkony i where i.IDIkona in (select s.ID_Ikona from DRStavy s join DRPravidla r on r.ID_Stav = s.IDStav join OsobyDRProstredky o on o.ID_Prostredek = r.ID_Prostredek where o.ID_Osoba = @IdOsoba)";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DRIcon icon = new DRIcon();
                        icon.Id = reader.GetInt32(0);
                        icon.ImageBytes = (byte[])reader.GetValue(1);
                        icons.Add(icon.Id, icon);
                    }
                }
            }

            return icons;
        }

        /// <summary>
        /// Aktuální stavy zobrazovaných prostředků přiřazených osobě, které se změnily od daného okamžiku, podle id prostředku.
        /// Hodnotě stavu bez vlastního pravidla odpovídá stav pravidla -1.
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        /// <param name="changedSince">okamžik (čas databáze) předchozího čtení</param>
        /// <param name="readAt">čas databáze tohoto čtení, pro příští volání</param>
        public Dictionary<int, DRStatus> LoadDisplayResourceStatuses(int idPerson, DateTime changedSince, out DateTime readAt)
        {
            Dictionary<int, DRStatus> statuses = new Dictionary<int, DRStatus>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select GetDate()";
                // The database time is taken before the status query. A change stamped between the
                // two statements is therefore returned now and again on the next call, instead of
                // being missed. Using ZmenaStavu >= @Od also includes the boundary moment.
                readAt = (DateTime)cmd.ExecuteScalar();

                // For each changed resource, the rule whose value equals the current state (Stav)
                // wins; the rule with value -1 is used only when no such rule exists. Example:
                // state 2 with rules 1, 2 and -1 gives the status of rule 2. State 5 gives the
                // status of rule -1. A resource with neither is left out of the result.
                cmd.CommandText = "select p.IDProstredek, s.IDStav, s.Nazev, IsNull(s.ID_Ikona, -1) from DRProstredky p join OsobyDRProstredky o on o.ID_Prostredek = p.IDProstredek join DRPravidla r on r.ID_Prostredek = p.IDProstredek join DRStavy s on s.IDStav = r.ID_Stav where o.ID_Osoba = @IdOsoba and p.ZmenaStavu >= @Od and (r.Hodnota = p.Stav or (r.Hodnota = -1 and not exists (select * from DRPravidla x where x.ID_Prostredek = p.IDProstredek and x.Hodnota = p.Stav)))";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);
                // The parameter is typed as datetime2 so that changedSince is compared at full
                // precision; AddWithValue would infer datetime and round the value.
                cmd.Parameters.Add("@Od", SqlDbType.DateTime2).Value = changedSince;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns 1 to 3 hold the status. The indexer keeps the last row for each
                        // resource id.
                        statuses[reader.GetInt32(0)] = ReadDRStatus(reader, 1);
                    }
                }
            }

            return statuses;
        }

        /// <summary>
        /// Stav ze sloupců id stavu, název a id ikony (-1 když není) od sloupce first
        /// </summary>
        private static DRStatus ReadDRStatus(SqlDataReader reader, int first)
        {
            DRStatus status = new DRStatus();
            // Reads three consecutive columns: status id, name and icon id. The icon column must
            // not be NULL, which is why the queries wrap it in IsNull(..., -1).
            status.IdStatus = reader.GetInt32(first);
            status.Name = ReadString(reader, first + 1);
            status.IdIcon = reader.GetInt32(first + 2);
            return status;
        }

        /// <summary>
        /// Uživatelská funkce ze sloupců id, název, popis, řídicí modul, kód a pořadí od sloupce first
        /// </summary>
        private static AssignedUserEvent ReadAssignedUserEvent(SqlDataReader reader, int first)
        {
            AssignedUserEvent evt = new AssignedUserEvent();
            // Reads six consecutive columns. None of the four integer columns may be NULL, because
            // they are read with GetInt32.
            evt.Id = reader.GetInt32(first);
            evt.Name = ReadString(reader, first + 1);
            evt.Description = ReadString(reader, first + 2);
            evt.SystemId = reader.GetInt32(first + 3);
            evt.EventCode = reader.GetInt32(first + 4);
            evt.Order = reader.GetInt32(first + 5);
            return evt;
        }
    }
}
