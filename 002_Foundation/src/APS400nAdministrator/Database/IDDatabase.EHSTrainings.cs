/*
 * Loads EHS training data from SQL Server: trainer records, training definitions, the trainings a
 * work requires, and the trainings a person has completed. A completed training can also be saved
 * or deleted. Each method opens its own connection and disposes it before returning. NULL foreign
 * keys are read back as 0 with IsNull, and when saving, a trainer id of 0 or less is written as
 * NULL, so 0 means no trainer in both directions. Deleting only sets a flag, which leaves the row
 * in the table.
 */
using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// EHS školení (tabulka EHSSkoleni), jejich školitelé (EHSSkolitele), školení vyžadovaná činnostmi (EHSPraceSkoleni)
    /// a absolvovaná školení osob (EHSUcastSkoleni)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Záznam školitele podle id; záznam s Id 0, když není
        /// </summary>
        /// <param name="id">id záznamu (EHSSkolitele.IDSkolitel)</param>
        public EHSTrainer EHSTrainerLoad(int id)
        {
            // If no row matches, this object is returned exactly as constructed.
            EHSTrainer trainer = new EHSTrainer();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // IsNull turns a NULL ID_Skoleni into 0, so GetInt32 cannot fail on that column.
                cmd.CommandText = "select IDSkolitel, IsNull(ID_Skoleni, 0) from EHSSkolitele where IDSkolitel = @IdSkolitel";
                cmd.Parameters.AddWithValue("@IdSkolitel", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        trainer.Id = reader.GetInt32(0);
                        trainer.Id_EHSTraining = reader.GetInt32(1);
                    }
                }
            }

            return trainer;
        }

        /// <summary>
        /// Školení podle id; školení s Id 0, když není
        /// </summary>
        /// <param name="id">id školení</param>
        public EHSTraining EHSTrainingLoad(int id)
        {
            EHSTraining training = new EHSTraining();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDSkoleni, Nazev, Jednotka, Platnost from EHSSkoleni where IDSkoleni = @IdSkoleni";
                cmd.Parameters.AddWithValue("@IdSkoleni", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        training.Id = reader.GetInt32(0);
                        training.Name = ReadString(reader, 1);
                        // The stored int is cast to EHSTrainingUnit without checking that it is a
                        // defined member. Validity is the plain number stored in Platnost.
                        training.Unit = (EHSTraining.EHSTrainingUnit)reader.GetInt32(2);
                        training.Validity = reader.GetInt32(3);
                    }
                }
            }

            return training;
        }

        /// <summary>
        /// Školení, která činnost vyžaduje, nezměněné odkazy na ně
        /// </summary>
        /// <param name="idWork">id činnosti</param>
        public List<Link> EHSWork_EHSTrainingLoad_idWork(int idWork)
        {
            // Wraps each ID_Skoleni found for the work in a new Link built from the id alone.
            return ReadLinkList("select ID_Skoleni from EHSPraceSkoleni where ID_Prace = @IdPrace", "@IdPrace", idWork);
        }

        /// <summary>
        /// Id absolvovaných školení osoby
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        /// <param name="onlyValid">jen platné (dosud nevypršelé)</param>
        /// <param name="idPerson">id osoby</param>
        public List<int> EHSAppliedTrainingGetIdList_idPerson(bool includeDeleted, bool onlyValid, int idPerson)
        {
            // Passes the id column and table name along with the filters. The included and valid
            // rules are applied inside GetIdList_idOsoba.
            return GetIdList_idOsoba("IDUcast", "EHSUcastSkoleni", idPerson, includeDeleted, onlyValid);
        }

        /// <summary>
        /// Absolvované školení podle id; záznam s Id 0, když není
        /// </summary>
        /// <param name="id">id záznamu (EHSUcastSkoleni.IDUcast)</param>
        public EHSAppliedTraining EHSAppliedTrainingLoad(int id)
        {
            EHSAppliedTraining appliedTraining = new EHSAppliedTraining();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // IsNull maps a missing trainer to 0. Person, training and PlatnostDo are read
                // without it, so they must be non-null.
                cmd.CommandText = "select IDUcast, ID_Osoba, ID_Skoleni, IsNull(ID_Skolitel, 0), PlatnostDo, Popis from EHSUcastSkoleni where IDUcast = @IdUcast";
                cmd.Parameters.AddWithValue("@IdUcast", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        appliedTraining.Id = reader.GetInt32(0);
                        appliedTraining.Id_Person = reader.GetInt32(1);
                        appliedTraining.Id_EHSTraining = reader.GetInt32(2);
                        appliedTraining.Id_EHSTrainer = reader.GetInt32(3);
                        appliedTraining.ValidTo = reader.GetDateTime(4);
                        appliedTraining.Description = ReadString(reader, 5);
                    }
                }
            }

            return appliedTraining;
        }

        /// <summary>
        /// Uloží absolvované školení: nové (Id 0) se vloží a dostane Id, jinak se přepíše
        /// </summary>
        /// <param name="appliedTraining">absolvované školení</param>
        public void EHSAppliedTrainingSave(EHSAppliedTraining appliedTraining)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // A positive Id updates the existing row; zero or a negative Id inserts a new one.
                if (appliedTraining.Id > 0)
                {
                    cmd.CommandText = "update EHSUcastSkoleni set ID_Osoba = @IdOsoba, ID_Skoleni = @IdSkoleni, ID_Skolitel = @IdSkolitel, PlatnostDo = @PlatnostDo, Popis = @Popis where IDUcast = @IdUcast";
                    cmd.Parameters.AddWithValue("@IdUcast", appliedTraining.Id);
                }
                else
                {
                    cmd.CommandText = "insert into EHSUcastSkoleni (ID_Osoba, ID_Skoleni, ID_Skolitel, PlatnostDo, Popis) values (@IdOsoba, @IdSkoleni, @IdSkolitel, @PlatnostDo, @Popis)";
                }

                cmd.Parameters.AddWithValue("@IdOsoba", appliedTraining.Id_Person);
                cmd.Parameters.AddWithValue("@IdSkoleni", appliedTraining.Id_EHSTraining);
                // A trainer id of 0 or less is stored as NULL, and Load reads NULL back as 0. For
                // example, saving with Id_EHSTrainer 0 and loading again gives 0.
                cmd.Parameters.AddWithValue("@IdSkolitel", appliedTraining.Id_EHSTrainer > 0 ? (object)appliedTraining.Id_EHSTrainer : DBNull.Value);
                // The parameter is explicitly typed as SQL DateTime, so a ValidTo earlier than the
                // year 1753, such as default(DateTime), fails when the command executes.
                cmd.Parameters.Add("@PlatnostDo", SqlDbType.DateTime).Value = appliedTraining.ValidTo;
                cmd.Parameters.AddWithValue("@Popis", DbText(appliedTraining.Description));
                cmd.ExecuteNonQuery();

                if (appliedTraining.Id <= 0)
                {
                    // After an insert, the same command and open connection are reused. Parameters
                    // are cleared first because the identity select takes none, and the converted
                    // result becomes the Id.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select SCOPE_IDENTITY()";
                    appliedTraining.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Smaže absolvované školení (označí ho jako smazané)
        /// </summary>
        /// <param name="id">id záznamu (EHSUcastSkoleni.IDUcast)</param>
        public void EHSAppliedTrainingDelete(int id)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Sets only Smazano, so the row remains and can still be loaded by its id.
                cmd.CommandText = "update EHSUcastSkoleni set Smazano = @Smazano where IDUcast = @IdUcast";
                cmd.Parameters.AddWithValue("@Smazano", true);
                cmd.Parameters.AddWithValue("@IdUcast", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
