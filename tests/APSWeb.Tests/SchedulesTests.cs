/*
 * Checks that Schedules.aspx saves a schedule's binary definition only when the submitted times
 * are valid and the user may write. Each test calls CreateSchedule to create the login person, a
 * CasovePlany row whose 64-byte Definice is all zeros, and a CasovePlanyOsoby link whose Zapis
 * flag grants or withholds write access. SaveMonday then loads the page and posts the hour and
 * minute fields of one interval with SaveButton, and Definition reads Definice back. Because xUnit
 * makes a new instance for each test, every test has its own _login.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace APSWeb.Tests
{
    public class SchedulesTests
    {
        /// <summary>
        /// The login and also the schedule's Nazev, so each test's rows stay separate.
        /// </summary>
        private readonly string _login = TestPerson.UniqueName("sc");

        /// <summary>Creates a schedule of zero times that the test person sees, and may change when write is true.</summary>
        private int CreateSchedule(bool write)
        {
            int person = TestPerson.Create(_login);
            // Definice starts as 64 zero bytes; a refused save must leave it exactly like this.
            int id = Browser.Insert("insert into CasovePlany (Cislo, Nazev, Definice) values (6, @p0, @p1)", _login, new byte[64]);
            // Zapis carries the write argument, which decides whether the person may change the
            // schedule.
            Browser.Sql("insert into CasovePlanyOsoby (ID_CasovyPlan, ID_Osoba, Zapis) values (@p0, @p1, @p2)", id, person, write);
            return id;
        }

        /// <summary>Opens the schedule and saves it with Monday's first interval from..to.</summary>
        private Browser SaveMonday(int id, string fromHour, string fromMinute, string toHour, string toMinute)
        {
            // Field names take the form {field}_{schedule id}_0_{0 for start, 1 for end};
            // SchedulesDropDownList keeps the same schedule selected for the save.
            return new Browser().LogIn(_login, TestPerson.Password).Get("Schedules.aspx?ScheduleId=" + id).PostBack("Schedules.aspx", new Dictionary<string, string>
            {
                { "SchedulesDropDownList", id.ToString() },
                { $"Hour_{id}_0_0", fromHour }, { $"Minute_{id}_0_0", fromMinute },
                { $"Hour_{id}_0_1", toHour }, { $"Minute_{id}_0_1", toMinute },
            }, "SaveButton");
        }

        private static byte[] Definition(int id)
        {
            // Cast to byte[], because Browser.Sql returns the column as an object.
            return (byte[])Browser.Sql("select Definice from CasovePlany where IDCasovyPlan = @p0", id);
        }

        [Fact]
        public void SavesAScheduleThatReadsBackTheSame()
        {
            int id = CreateSchedule(true);

            Browser browser = SaveMonday(id, "7", "30", "16", "15");

            Assert.Matches("<small id=\"InfoLabel\" class=\"confirmation\">\\s*Schedule saved\\.\\s*</small>", browser.Html);
            // 7:30 to 16:15 is stored as the bytes 7, 30, 16, 15, and the next byte stays 0; the
            // assertion compares element by element over the first five bytes.
            Assert.Equal(new byte[] { 7, 30, 16, 15, 0 }, new ArraySegment<byte>(Definition(id), 0, 5));
            string page = new Browser().LogIn(_login, TestPerson.Password).Get("Schedules.aspx?ScheduleId=" + id).Html;
            // A new browser reloads the page and finds 30 in Monday's first minute input.
            Assert.Contains("value=\"30\"", Regex.Match(page, $"<input[^>]*name=\"Minute_{id}_0_0\"[^>]*>").Value);
        }

        [Fact]
        public void RefusesAnInvalidTimeWithTheWarning()
        {
            int id = CreateSchedule(true);

            // An end hour of 24 is refused with the warning, and nothing is written.
            Browser browser = SaveMonday(id, "7", "30", "24", "0");

            Assert.Matches("<small id=\"WarningLabel\" class=\"error\">\\s*Invalid interval setting, cannot save schedule\\.\\s*</small>", browser.Html);
            Assert.Equal(new byte[64], Definition(id));
        }

        [Fact]
        public void RefusesToSaveAScheduleTheUserMayNotChange()
        {
            int id = CreateSchedule(false);

            Browser browser = SaveMonday(id, "7", "30", "16", "15");

            // Without write access, the save redirects to Info.aspx with an error that names the
            // login and returns to the schedule after the timeout; the definition remains all
            // zeros.
            Assert.Equal($"/Info.aspx?Timeout=15&TargetUrl=Schedules.aspx?ScheduleId={id}&Title=Error&Text=Insufficient rights for editing schedule. \"{_login}\".&Type=Error", browser.Location);
            Assert.Equal(new byte[64], Definition(id));
        }
    }
}
