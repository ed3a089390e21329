/*
 * Drives, through signed-in Browser sessions, how a trainer records a worker's qualification in a
 * contractor folder and how an EHS manager edits a folder's activities. Rows are built with plain
 * SQL and pages are driven with Get followed by PostBack. Results are checked both in the returned
 * HTML and by querying the tables. Setup gathers the rows each qualification case needs and holds
 * the trainer's session. Its Save posts the date and note form, and Day gives the date text that
 * form accepts. Manager returns a session allowed to grant a chosen set of activities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace APSWeb.Tests
{
    /// <summary>
    /// Qualifications set by a trainer (EHSTrainingList, EditEHSAppliedTraining) and the activities of a
    /// contractor folder (EditFolderCompanyData). Contractor folders go under the EHSContractorsRoot folder.
    /// </summary>
    public class EHSTrainingTests
    {
        private static int ContractorFolder(string name)
        {
            // The parent is the Hodnota stored under EHSContractorsRoot in Promenne. Without that
            // row the insert-select adds no folder.
            return Browser.Insert("insert into Uzly (ID_Rodic, Nazev) select Hodnota, @p0 from Promenne where Nazev = 'EHSContractorsRoot'", name);
        }

        /// <summary>A contractor folder with one worker, a six-month qualification and its trainer, signed in.</summary>
        private class Setup
        {
            /// <summary>
            /// UniqueName keeps each case's rows apart in a shared database. The same name is also
            /// the trainer's login.
            /// </summary>
            public readonly string Name = TestPerson.UniqueName("q");
            public readonly int Folder, Worker, Training;
            public readonly Browser Trainer;

            public Setup()
            {
                Folder = ContractorFolder(Name);
                Worker = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, OsobniCislo) values (@p0, @p1, 'Joe', 'W1')", Folder, Name);
                Training = Browser.Insert("insert into EHSSkoleni (Nazev, Jednotka, Platnost) values (@p0, 2, 6)", Name);
                int trainer = TestPerson.Create(Name);
                // The trainer is tied to this one qualification through EHSSkolitele and gets
                // rights on the worker's folder through UzlyPrava.
                Browser.Sql("insert into EHSSkolitele (ID_Osoba, ID_Skoleni) values (@p0, @p1)", trainer, Training);
                Browser.Sql("insert into UzlyPrava (ID_Uzel, ID_Osoba) values (@p0, @p1)", Folder, trainer);
                Trainer = new Browser().LogIn(Name, TestPerson.Password);
            }

            public string NewUrl { get { return "EditEHSAppliedTraining.aspx?UserId=" + Worker + "&TrainingId=" + Training; } }
            public string ListUrl { get { return "EHSTrainingList.aspx?FolderId=" + Folder + "&TrainingId=" + Training; } }

            public Browser Save(string url, string date, string note = "")
            {
                // The page is fetched before posting back, and saveButton is the event target. The
                // returned Browser holds either the redirect after a save or the same page with
                // its error text.
                return Trainer.Get(url).PostBack(url, new Dictionary<string, string> { { "datepicker", date }, { "tbNote", note } }, "saveButton");
            }
        }

        private static string Day(DateTime date)
        {
            // The invariant culture keeps the slashes whatever the machine's culture is. A
            // dash-separated date is refused by the page, as PastOrMalformedDateIsRefused shows.
            return date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TrainerSetsChangesAndDeletesAQualificationShownOnTheOverview()
        {
            Setup s = new Setup();
            // the worker is a member of an open visit whose activity needs the qualification
            int work = Browser.Insert("insert into EHSPrace (Nazev) values (@p0)", s.Name);
            Browser.Sql("insert into EHSPraceSkoleni (ID_Prace, ID_Skoleni) values (@p0, @p1)", work, s.Training);
            // The visit ends at 23:59:59 on the day before the date three months ahead. That is
            // later than the first saved date and earlier than the renewed one.
            DateTime visitEnd = DateTime.Today.AddMonths(3).AddSeconds(-1);
            int visit = Browser.Insert("insert into EHSNavstevy (Nazev, PlatnostOd, PlatnostDo, ID_Uzel) values (@p0, @p1, @p2, @p3)", s.Name, DateTime.Today, visitEnd, s.Folder);
            Browser.Sql("insert into EHSNavstevyOsoby (ID_Navsteva, ID_Osoba, PlatnostOd, PlatnostDo) values (@p0, @p1, @p2, @p3)", visit, s.Worker, DateTime.Today, visitEnd);
            Browser.Sql("insert into EHSNavstevyStavy (ID_Navsteva, Stav, DatumCas) values (@p0, 2, @p1)", visit, DateTime.Now);
            Browser.Sql("insert into EHSPraceNavstevy (ID_Prace, ID_Navsteva) values (@p0, @p1)", work, visit);

            // the overview: folder and qualification chosen in the drop-downs, the worker without it yet
            s.Trainer.Get("EHSTrainingList.aspx").PostBack("EHSTrainingList.aspx", new Dictionary<string, string> { { "FoldersDropDownList", s.Folder.ToString() }, { "TrainingDropDownList", s.Training.ToString() } }, "TrainingDropDownList");
            Assert.Contains("href=\"" + s.NewUrl + "\">---</a>", s.Trainer.Html);

            // a new one proposes today plus the validity (6 months) and is saved as the last second of the day
            Assert.Contains("value=\"" + Day(DateTime.Now.AddMonths(6)) + "\"", s.Trainer.Get(s.NewUrl).Html);
            DateTime first = DateTime.Today.AddMonths(1);
            // A successful save redirects to the list for the same folder and qualification;
            // Location carries a leading slash.
            Assert.Equal("/" + s.ListUrl, s.Save(s.NewUrl, Day(first), "first aid").Location);
            int id = (int)Browser.Sql("select IDUcast from EHSUcastSkoleni where ID_Osoba = @p0 and ID_Skoleni = @p1 and Popis = 'first aid' and Smazano = 0", s.Worker, s.Training);
            Assert.Equal(first.AddDays(1).AddSeconds(-1), Browser.Sql("select PlatnostDo from EHSUcastSkoleni where IDUcast = @p0", id));
            // The list shows the saved day in the invariant short date format, MM/dd/yyyy, as a
            // link to the existing record.
            Assert.Contains("AppliedTrainingId=" + id + "\">" + first.ToString("d", CultureInfo.InvariantCulture) + "</a>", s.Trainer.Get(s.ListUrl).Html);
            // the card of the visit member ends with the earlier of the qualification and the visit
            Assert.Equal(first.AddDays(1).AddSeconds(-1), Browser.Sql("select PlatnostKarty from Osoby where IDOsoba = @p0", s.Worker));

            string url = "EditEHSAppliedTraining.aspx?AppliedTrainingId=" + id;
            Assert.Contains("value=\"" + Day(first) + "\"", s.Trainer.Get(url).Html);
            // Renewing to a year ahead moves the qualification past the visit end. PlatnostKarty
            // is then expected to fall back to visitEnd.
            s.Save(url, Day(DateTime.Today.AddYears(1)), "renewed");
            Assert.Equal("renewed", Browser.Sql("select Popis from EHSUcastSkoleni where IDUcast = @p0", id));
            Assert.Equal(visitEnd, Browser.Sql("select PlatnostKarty from Osoby where IDOsoba = @p0", s.Worker));

            // The dialog's Yes button is posted as a plain field, not as an event target.
            s.Trainer.Get(url).PostBack(url, new Dictionary<string, string> { { "DeleteDlgButtonYes", "x" } });
            Assert.Equal("/" + s.ListUrl, s.Trainer.Location);
            // The record stays in EHSUcastSkoleni with Smazano set. The list still shows the ---
            // link again, so deleted records don't count as held.
            Assert.Equal(true, Browser.Sql("select Smazano from EHSUcastSkoleni where IDUcast = @p0", id));
            Assert.Contains("href=\"" + s.NewUrl + "\">---</a>", s.Trainer.Get(s.ListUrl).Html);
        }

        [Fact]
        public void PastOrMalformedDateIsRefused()
        {
            Setup s = new Setup();

            // A date one day in the past is refused with an error on the same page instead of a
            // redirect.
            Assert.Contains("Selected date is in the past", s.Save(s.NewUrl, Day(DateTime.Today.AddDays(-1))).Html);
            Assert.Contains("Entered text is not properly formatted", s.Save(s.NewUrl, DateTime.Today.AddDays(9).ToString("yyyy-MM-dd")).Html);
            // Neither refused save leaves any row for the worker, deleted or not.
            Assert.Equal(0, Convert.ToInt32(Browser.Sql("select count(*) from EHSUcastSkoleni where ID_Osoba = @p0", s.Worker)));
        }

        /// <summary>An EHS manager with folder rights over the contractor root who may grant the given activities.</summary>
        private static Browser Manager(string login, params int[] works)
        {
            int id = TestPerson.Create(login);
            // The flag value is passed as a parameter rather than spliced into the SQL.
            Browser.Sql("update Osoby set EHSManager = @p1 where IDOsoba = @p0", id, true);
            // Rights are given on the contractor root itself, not on any folder created under it.
            Browser.Sql("insert into UzlyPrava (ID_Uzel, ID_Osoba) select Hodnota, @p0 from Promenne where Nazev = 'EHSContractorsRoot'", id);
            foreach (int work in works)
            {
                // Each EHSSchvalovatele row lets the manager handle that one activity.
                // ManagerWithoutPermissionForAnActivityIsRefusedItsRemoval shows removal being
                // refused for any other activity.
                Browser.Sql("insert into EHSSchvalovatele (ID_Osoba, ID_Prace) values (@p0, @p1)", id, work);
            }
            return new Browser().LogIn(login, TestPerson.Password);
        }

        [Fact]
        public void ActivityIsAddedToAContractorFolderAndRemovedAndANewFolderGetsTheAutomaticOnes()
        {
            string name = TestPerson.UniqueName("act");
            int work = Browser.Insert("insert into EHSPrace (Nazev) values (@p0)", name);
            // PriraditAutomaticky marks the activity a new folder is expected to receive already
            // listed.
            int automatic = Browser.Insert("insert into EHSPrace (Nazev, PriraditAutomaticky) values (@p0, @p1)", name + "A", true);
            int folder = ContractorFolder(name);
            Browser manager = Manager(name, work);
            string url = "EditFolderCompanyData.aspx?FolderId=" + folder;
            // Every post sends the same folder name, so saving leaves the folder named as it was.
            Dictionary<string, string> form = new Dictionary<string, string> { { "tbFolderName", name } };

            // addActivityButton opens the selection dialog, whose drop-down must list the activity
            // this manager may grant.
            manager.Get(url).PostBack(url, form, "addActivityButton");
            Assert.Contains("<option value=\"" + work + "\">" + name + "</option>", manager.Html);
            // The dialog's choice and its save button go in one post as fields. The EHSPraceUzly
            // row is only checked after saveButton.
            manager.PostBack(url, new Dictionary<string, string>(form) { { "ddlSelectActivityDlg", work.ToString() }, { "SelectActivityDlgSave", "x" } });
            manager.PostBack(url, form, "saveButton");
            // A successful save redirects to the user list of the same folder.
            Assert.Equal("/UsersByFolder.aspx?FolderId=" + folder, manager.Location);
            Assert.Equal(1, Convert.ToInt32(Browser.Sql("select count(*) from EHSPraceUzly where ID_Uzel = @p0 and ID_Prace = @p1", folder, work)));

            // removal asks first; Yes takes it off the list and Save deletes it
            form["lbActivity"] = work.ToString();
            // lbActivity carries the selected activity for the remove button and stays in form for
            // the confirming post.
            manager.Get(url).PostBack(url, form, "removeActivityButton");
            // The confirmation dialog is signalled by a hidden field set to true, on the same
            // page.
            Assert.Contains("id=\"hpShowDeleteActivityDlg\" type=\"hidden\" value=\"true\"", manager.Html);
            manager.PostBack(url, new Dictionary<string, string>(form) { { "DeleteActivityDlgYes", "x" } });
            Assert.DoesNotContain("<option value=\"" + work + "\"", manager.Html);
            // added again and removed again before saving
            Dictionary<string, string> folderName = new Dictionary<string, string> { { "tbFolderName", name } };
            // folderName has no lbActivity entry, so these adding posts carry no list selection.
            manager.PostBack(url, folderName, "addActivityButton").PostBack(url, new Dictionary<string, string>(folderName) { { "ddlSelectActivityDlg", work.ToString() }, { "SelectActivityDlgSave", "x" } });
            manager.PostBack(url, form, "removeActivityButton").PostBack(url, new Dictionary<string, string>(form) { { "DeleteActivityDlgYes", "x" } });
            Assert.DoesNotContain("<option value=\"" + work + "\"", manager.Html);
            manager.PostBack(url, new Dictionary<string, string> { { "tbFolderName", name } }, "saveButton");
            // The earlier saved row was removed, and the re-added one was taken off again before
            // saving. The folder therefore ends with no activities.
            Assert.Equal(0, Convert.ToInt32(Browser.Sql("select count(*) from EHSPraceUzly where ID_Uzel = @p0", folder)));

            // FolderId=0 with ParentFolderId opens the page for a new folder under the given
            // contractor folder.
            url = "EditFolderCompanyData.aspx?FolderId=0&ParentFolderId=" + folder;
            Assert.Contains("<option value=\"" + automatic + "\">" + name + "A</option>", manager.Get(url).Html);
            manager.PostBack(url, new Dictionary<string, string> { { "tbFolderName", name + "N" } }, "saveButton");
            // The new folder is found by its unique name, since its id never reaches this code.
            Assert.Equal(1, Convert.ToInt32(Browser.Sql("select count(*) from EHSPraceUzly p join Uzly u on u.IDUzel = p.ID_Uzel where u.Nazev = @p0 and p.ID_Prace = @p1", name + "N", automatic)));
        }

        [Fact]
        public void ManagerWithoutPermissionForAnActivityIsRefusedItsRemoval()
        {
            string name = TestPerson.UniqueName("nr");
            int work = Browser.Insert("insert into EHSPrace (Nazev) values (@p0)", name);
            int other = Browser.Insert("insert into EHSPrace (Nazev) values (@p0)", name + "O");
            int folder = ContractorFolder(name);
            // The activity is put on the folder directly, so only its removal goes through the
            // page.
            Browser.Sql("insert into EHSPraceUzly (ID_Prace, ID_Uzel) values (@p0, @p1)", work, folder);
            // The manager may grant only the other activity, not the one on the folder.
            Browser manager = Manager(name, other);
            string url = "EditFolderCompanyData.aspx?FolderId=" + folder;

            manager.Get(url).PostBack(url, new Dictionary<string, string> { { "tbFolderName", name }, { "lbActivity", work.ToString() } }, "removeActivityButton");

            Assert.Contains("id=\"hpShowNoRightToRemoveActivityDlg\" type=\"hidden\" value=\"true\"", manager.Html);
            // The refusal dialog is shown in place of the confirmation dialog, not after it.
            Assert.DoesNotContain("id=\"hpShowDeleteActivityDlg\" type=\"hidden\" value=\"true\"", manager.Html);
        }
    }
}
