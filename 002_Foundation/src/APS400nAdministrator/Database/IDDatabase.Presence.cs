/*
 * Reads the areas with their present-person counts, the hardware tree of control modules, modules
 * and system events, and archived events, and it removes a person's presence. Each method opens
 * its own connection from _connectionString and closes it when its using block ends.
 * LoadIDControllerCollection rebuilds a tree from one flat joined result and relies on the query's
 * sort order for this. GetEvents builds its filter from a fixed time window plus the caller's
 * conditions. DeletePresenceFlag lowers the area counts before it deletes the presence rows.
 */
using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Oblasti a přítomnost osob v nich (tabulky Oblasti, Pritomnost), hardware (HWRidiciModuly, HWModuly, HWSystemoveUdalosti) a archiv událostí (Udalosti)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Všechny oblasti s počtem přítomných osob
        /// </summary>
        public IDAreaCollection LoadIDAreaCollection()
        {
            IDAreaCollection areas = new IDAreaCollection();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Sorting by IDOblast returns the areas in id order.
                cmd.CommandText = "select IDOblast, Nazev, PocetOsob from Oblasti order by IDOblast";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDArea area = new IDArea();
                        area.Id = reader.GetInt32(0);
                        area.Name = ReadString(reader, 1);
                        // PocetOsob is read without a null check, so it must be non-null. Name
                        // comes through ReadString, which turns a NULL into an empty string.
                        area.PresentPersonsCount = reader.GetInt32(2);
                        areas.Add(area);
                    }
                }
            }

            return areas;
        }

        /// <summary>
        /// Všechny řídicí moduly, každý s jeho moduly a jejich systémovými událostmi
        /// </summary>
        public IDControllerCollection LoadIDControllerCollection()
        {
            IDControllerCollection controllers = new IDControllerCollection();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The left joins keep control modules that have no modules and modules that have
                // no events; their missing columns come back as NULL. Sorting by control module
                // and then module puts all rows of one node next to each other, and the loop below
                // depends on that.
                cmd.CommandText = "select r.IDRidiciModul, r.HWAdresa, r.Nazev, m.IDModul, m.HWAdresa, m.Nazev, u.CisloUdalosti, u.Popis from HWRidiciModuly r left join HWModuly m on m.ID_RidiciModul = r.IDRidiciModul left join HWSystemoveUdalosti u on u.ID_Modul = m.IDModul order by r.IDRidiciModul, m.IDModul";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the last control module and module seen are kept. Each change of id in
                    // the sorted rows starts a new node.
                    int controllerId = 0;
                    int moduleId = 0;
                    IDController controller = null;
                    IDModuleDefinition module = null;

                    while (reader.Read())
                    {
                        // The null test handles the first row even when its id equals the starting
                        // value 0.
                        if (controller == null || controllerId != reader.GetInt32(0))
                        {
                            controllerId = reader.GetInt32(0);
                            controller = new IDController();
                            controller.HWAddress = reader.GetInt32(1);
                            controller.Name = ReadString(reader, 2);
                            controllers.Add(controller);
                            // Clearing the module means the first row of the next control module
                            // always creates a fresh module, even if its module id matches the
                            // previous one.
                            module = null;
                        }

                        // A NULL module id means this control module has no modules. The row adds
                        // nothing more, and the control module stays with an empty module list.
                        if (reader.IsDBNull(3))
                        {
                            continue;
                        }

                        // Example rows (1,m10,e1), (1,m10,e2), (1,m11,NULL), (2,NULL) give control
                        // module 1 with module 10 holding two events and module 11 holding none,
                        // then control module 2 with no modules.
                        if (module == null || moduleId != reader.GetInt32(3))
                        {
                            moduleId = reader.GetInt32(3);
                            module = new IDModuleDefinition();
                            module.HWAddress = reader.GetInt32(4);
                            module.Text = ReadString(reader, 5);
                            controller.Modules.Add(module);
                        }

                        // A NULL event number means the module has no events. The module is still
                        // added, just without events.
                        if (!reader.IsDBNull(6))
                        {
                            IDSystemEvent systemEvent = new IDSystemEvent();
                            systemEvent.EventID = reader.GetInt32(6);
                            systemEvent.Description = ReadString(reader, 7);
                            module.SystemEvents.Add(systemEvent);
                        }
                    }
                }
            }

            return controllers;
        }

        /// <summary>
        /// Archivované události z intervalu, které splňují všechny podmínky
        /// </summary>
        /// <param name="conditions">podmínky, spojí se přes and</param>
        /// <param name="from">začátek intervalu</param>
        /// <param name="to">konec intervalu</param>
        /// <param name="newestFirst">nejnovější události první</param>
        public List<ArchiveEvent> GetEvents(List<WhereClause> conditions, DateTime from, DateTime to, bool newestFirst)
        {
            List<ArchiveEvent> events = new List<ArchiveEvent>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // BETWEEN includes both @Od and @Do.
                cmd.CommandText = "select DatumACas, HW_RidiciModul, HW_Modul, CisloUdalosti, KodKlice from Udalosti where DatumACas between @Od and @Do";
                cmd.Parameters.AddWithValue("@Od", from);
                cmd.Parameters.AddWithValue("@Do", to);

                foreach (WhereClause condition in conditions)
                {
                    // Each clause is wrapped in parentheses, so an OR inside it stays within that
                    // condition. All parameters go into one command, so a condition's parameter
                    // names must not repeat @Od, @Do or another condition's names. An empty list
                    // leaves only the time filter.
                    cmd.CommandText += " and (" + condition.Clause + ")";
                    foreach (KeyValuePair<string, object> parameter in condition.Parameters)
                    {
                        cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                }

                // Without newestFirst the events come oldest first. The order of events with the
                // same timestamp is not fixed.
                cmd.CommandText += " order by DatumACas" + (newestFirst ? " desc" : string.Empty);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ArchiveEvent evt = new ArchiveEvent();
                        evt.EventDateTime = reader.GetDateTime(0);
                        evt.ControllerAddress = reader.GetInt32(1);
                        evt.ModuleAddress = reader.GetInt32(2);
                        evt.EventID = reader.GetInt32(3);
                        evt.KeyCode = reader.GetInt32(4);
                        events.Add(evt);
                    }
                }
            }

            return events;
        }

        /// <summary>
        /// Vyjme osobu z oblasti, ve které je: smaže její přítomnost a sníží počet osob v oblasti
        /// </summary>
        /// <param name="person">osoba</param>
        public void DeletePresenceFlag(IDPerson person)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // This must run before the delete, because the subquery finds the areas through
                // the person's Pritomnost rows. The PocetOsob > 0 test keeps a count from going
                // below zero, and the IN lowers each area only once.
                cmd.CommandText = "update Oblasti set PocetOsob = PocetOsob - 1 where PocetOsob > 0 and IDOblast in (select ID_Oblast from Pritomnost where ID_Osoba = @IdOsoba)";
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                cmd.ExecuteNonQuery();

                // The command is reused, so @IdOsoba still holds person.Id here.
                cmd.CommandText = "delete from Pritomnost where ID_Osoba = @IdOsoba";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
