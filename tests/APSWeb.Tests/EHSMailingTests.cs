/*
 * Calls the visit mail functions of APSAdministrator.Mailing.Mailing directly and reads the
 * scheduled mails back through MailerDatabase. It builds people, a place and a visit with plain
 * SQL. It then calls EHSMail_ContractCreated and after it EHSMail_ContractEnd, which acts on the
 * mails the first call scheduled. MailOf reaches each mail through the id the visit row keeps in
 * one of its mail columns.
 */
using System;
using System.Linq;
using Mailer.Core;
using Mailer.Database;
using Xunit;

namespace APSWeb.Tests
{
    /// <summary>The visit mails behind EditEHSContract's licence check, called as the page calls them.</summary>
    public class EHSMailingTests
    {
        private static int Person(string name, string email)
        {
            // Every person goes into folder 1. A null email is stored as given, which makes a
            // person with no address.
            return Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, Email) values (1, 'Test', @p0, @p1)", name, email);
        }

        private static Mail MailOf(int visit, string column)
        {
            return MailerDatabase.GetMail(Browser.ConnectionString, Convert.ToInt32(Browser.Sql("select " + column + " from EHSNavstevy where IDNavsteva = @p0", visit)));
        }

        [Fact]
        public void CreatedVisitQueuesItsMailsOncePerInformedPersonAndClosingWithdrawsThePendingOnes()
        {
            string name = TestPerson.UniqueName("visit");
            int responsible = Person(name + "r", name + "r@example.com");
            int registrant = Person(name + "z", name + "z@example.com");
            int informed = Person(name + "i", name + "i@example.com");
            int withoutAddress = Person(name + "n", null);
            int place = Browser.Insert("insert into EHSMista (Nazev) values (@p0)", name);
            Browser.Sql("insert into EHSMistaOsoby (ID_Misto, ID_Osoba) values (@p0, @p1), (@p0, @p2), (@p0, @p3)", place, informed, registrant, withoutAddress);
            // The visit starts ten days from today. Through AddDays(31).AddSeconds(-1) it ends at
            // 23:59:59 thirty days from today.
            DateTime from = DateTime.Today.AddDays(10);
            DateTime to = DateTime.Today.AddDays(31).AddSeconds(-1);
            int visit = Browser.Insert("insert into EHSNavstevy (Nazev, PlatnostOd, PlatnostDo, ID_Uzel, ID_OdpovednaOsoba, ID_Zadavatel) values (@p0, @p1, @p2, 1, @p3, @p4)", name, from, to, responsible, registrant);
            Browser.Sql("insert into EHSNavstevyMista (ID_Navsteva, ID_Misto) values (@p0, @p1)", visit, place);
            Browser.Sql("insert into EHSNavstevyStavy (ID_Navsteva, Stav, DatumCas) values (@p0, 2, @p1)", visit, DateTime.Now);

            APSAdministrator.Mailing.Mailing.EHSMail_ContractCreated(Browser.ConnectionString, visit, 1);

            Mail created = MailOf(visit, "ID_MailVytvoreni");
            Assert.True(created.IdMail > 0 && !created.Sent && !created.Deleted && created.DateTimeSendAt <= DateTime.Now);
            // Recipients are sorted by person id. The expected array lists people in insertion
            // order, so it matches only while ids grow with each insert.
            int[] recipients = MailerDatabase.GetIdTaskList(Browser.ConnectionString, created.IdMail).Select(id => MailerDatabase.GetTask(Browser.ConnectionString, id).Id_Person).OrderBy(id => id).ToArray();
            // The registrant is both ID_Zadavatel and a person of the place, yet gets one task.
            // The person without an email gets none.
            Assert.Equal(new[] { responsible, registrant, informed }, recipients);
            Assert.Equal(from, MailOf(visit, "ID_MailZahajeni").DateTimeSendAt);
            // The near-end mail falls due at midnight seven days before the last day: with the end
            // at day 30 23:59:59, it is due on day 23 at 00:00.
            Assert.Equal(to.Date.AddDays(-7), MailOf(visit, "ID_MailBlizkyKonec").DateTimeSendAt);
            Assert.Equal(to, MailOf(visit, "ID_MailVyprseni").DateTimeSendAt);

            APSAdministrator.Mailing.Mailing.EHSMail_ContractEnd(Browser.ConnectionString, visit, 1);

            Assert.True(MailOf(visit, "ID_MailZahajeni").Deleted && MailOf(visit, "ID_MailBlizkyKonec").Deleted && MailOf(visit, "ID_MailVyprseni").Deleted);
            Assert.False(MailOf(visit, "ID_MailVytvoreni").Deleted);
            Mail ended = MailOf(visit, "ID_MailUkonceni");
            Assert.True(ended.IdMail > 0 && !ended.Deleted);
        }
    }
}
