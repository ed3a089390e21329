/*
 * Drives the person and folder administration pages as admin or as a fresh login, and checks both
 * the redirects and the rows saved in Osoby, Uzly and related tables. SavePerson opens NewPerson,
 * the form for a new person in folder 1, and posts it; PersonId finds the saved row by its unique
 * family name. Some tests chain several postbacks on one browser to go through dialogs such as
 * photo capture, documents, unsaved changes and credential mailing. MailTo finds the message on
 * disk in the Maildir of the running mail server. FolderSettingTests changes a global Promenne
 * setting, so it runs in the Settings collection and removes the row in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace APSWeb.Tests
{
    public class UserAdministrationTests
    {
        /// <summary>
        /// UserId 0 opens the form for a new person in folder 1; the test at the list page shows
        /// Type 1 coming from NewVehicleButton.
        /// </summary>
        private const string NewPerson = "EditUser.aspx?UserId=0&FolderId=1&Type=0";

        private static Browser Admin()
        {
            return new Browser().LogIn("admin", "admin");
        }

        /// <summary>Fills the new person form and saves it; returns the page after the postback.</summary>
        private static Browser SavePerson(Browser browser, Dictionary<string, string> fields, string button = "saveButton")
        {
            // Loads the form before posting to it, then returns the browser holding the page after
            // the postback.
            return browser.Get(NewPerson).PostBack(NewPerson, fields, button);
        }

        private static int PersonId(string family)
        {
            // Cast to int; the family names come from UniqueName, so a single row is expected.
            return (int)Browser.Sql("select IDOsoba from Osoby where Prijmeni = @p0", family);
        }

        [Fact]
        public void UsersByFolderListsPeopleAndOffersTheActions()
        {
            string family = TestPerson.UniqueName("List");
            // Inserted straight into Osoby, so the list must show a person that the pages did not
            // create.
            Browser.Sql("insert into Osoby (ID_Uzel, TypKarty, Prijmeni, Jmeno, Pracoviste) values (1, 0, @p0, 'Anna', 'Gate 2')", family);

            Browser browser = Admin().Get("UsersByFolder.aspx?FolderId=1");

            Assert.Contains(family + " Anna", browser.Html);
            Assert.Contains("Gate 2", browser.Html);
            Assert.Matches("id=\"NewUserButton\" class=\"button secondary alert success\"", browser.Html);
            // NewVehicleButton, with folder 1 selected, sends to the same edit form with Type=1.
            browser.PostBack("UsersByFolder.aspx?FolderId=1", new Dictionary<string, string> { { "FoldersDropDownList", "1" } }, "NewVehicleButton");
            Assert.Equal("/EditUser.aspx?UserId=0&FolderId=1&Type=1", browser.Location);
        }

        [Fact]
        public void FolderWithoutRightsRedirectsToTheList()
        {
            string login = TestPerson.UniqueName("nr");
            int id = TestPerson.Create(login);
            Browser.Sql("insert into Uzly (ID_Rodic, Nazev) values (1, @p0)", login);
            // The insert-select grants the new login only the folder named after it, which it
            // looks up by name.
            Browser.Sql("insert into UzlyPrava (ID_Uzel, ID_Osoba) select IDUzel, @p1 from Uzly where Nazev = @p0", login, id);
            Browser browser = new Browser().LogIn(login, TestPerson.Password);

            // The login has no right to folder 1, so the list, the folder form and the new person
            // form for folder 1 each redirect to the plain list.
            Assert.Equal("/UsersByFolder.aspx", browser.Get("UsersByFolder.aspx?FolderId=1").Location);
            Assert.Equal("/UsersByFolder.aspx", browser.Get("EditFolderCompanyData.aspx?FolderId=1").Location);
            Assert.Equal("/UsersByFolder.aspx", browser.Get(NewPerson).Location);
        }

        [Fact]
        public void SubfolderIsCreatedWithCompanyDataAndRenamed()
        {
            string name = TestPerson.UniqueName("Sub");
            string url = "EditFolderCompanyData.aspx?FolderId=0&ParentFolderId=1";
            // FolderId 0 with ParentFolderId 1 creates a subfolder of folder 1; the checkbox posts
            // "on" to mark it as a company.
            Browser browser = Admin().Get(url).PostBack(url, new Dictionary<string, string>
            {
                { "tbFolderName", name }, { "chbCompanyFlag", "on" }, { "tbName", "ACME" }, { "tbCity", "Brno" }, { "tbNote", "note" },
            }, "saveButton");

            // The query matches only if every field was stored; the int cast throws when no row
            // matches, so this line also checks the save.
            int id = (int)Browser.Sql("select IDUzel from Uzly where Nazev = @p0 and ID_Rodic = 1 and Firma = 1 and FirmaNazev = 'ACME' and FirmaMesto = 'Brno'", name);
            Assert.Equal("/UsersByFolder.aspx?FolderId=" + id, browser.Location);

            // renamed through the unsaved-changes prompt: Yes saves and goes on to the menu link
            url = "EditFolderCompanyData.aspx?FolderId=" + id;
            // Answering Yes in the unsaved-changes dialog saves the new name and then follows
            // hpRedirectAddress to Default.aspx.
            browser.Get(url).PostBack(url, new Dictionary<string, string> { { "tbFolderName", name + "R" }, { "hpRedirectAddress", "Default.aspx" }, { "UnsavedChangesDlgButtonYes", "x" } });
            Assert.Equal("/Default.aspx", browser.Location);
            Assert.Equal(name + "R", Browser.Sql("select Nazev from Uzly where IDUzel = @p0", id));
            // Answering No with an absolute address off the site does not follow it; the browser
            // ends up on the folder's user list instead.
            browser.Get(url).PostBack(url, new Dictionary<string, string> { { "hpRedirectAddress", "http://example.com/" }, { "UnsavedChangesDlgButtonNo", "x" } });
            Assert.Equal("/UsersByFolder.aspx?FolderId=" + id, browser.Location);
        }

        [Fact]
        public void PersonWithPhotoAndDocumentIsCreatedEditedAndDeleted()
        {
            string family = TestPerson.UniqueName("Doc");
            // The test database must contain a camera named Entrance.
            string camera = Browser.Sql("select IDKamera from Kamery where Nazev = 'Entrance'").ToString();
            // Posts, in order, to open the camera dialog, capture a photo, open the document
            // dialog and save a document, and finally save the person. The family name is only
            // posted in the last step, so the photo and the document found afterwards were stored
            // with the person.
            Browser browser = Admin().Get(NewPerson)
                .PostBack(NewPerson, new Dictionary<string, string>(), "ipCamFotoButton1")
                .PostBack(NewPerson, new Dictionary<string, string> { { "ddlCaptureFromIPCamDlgIPCam", camera }, { "CaptureFromIPCamDlgCapture", "x" } })
                .PostBack(NewPerson, new Dictionary<string, string>(), "addDocumentButton")
                .PostBack(NewPerson, new Dictionary<string, string>
                {
                    { "EditDocumentDlgTbDocumentNumber", family }, { "EditDocumentDlgDdlDocumentType", "P" }, { "EditDocumentDlgDdlDocumentState", "CZE" },
                    { "EditDocumentDlgTbDocumentName", "Jan" }, { "EditDocumentDlgTbDocumentFamily", family }, { "EditDocumentDlgButtonSave", "x" },
                })
                .PostBack(NewPerson, new Dictionary<string, string> { { "tbFamily", family }, { "tbName", "Jan" } }, "saveButton");

            Assert.Equal("/UsersByFolder.aspx?FolderId=1", browser.Location);
            int id = PersonId(family);
            // The photo is stored as bytes in Foto.
            Assert.NotNull(Browser.Sql("select Foto from Osoby where IDOsoba = @p0", id) as byte[]);
            Assert.Equal(id, Browser.Sql("select ID_Osoba from OsobniDoklady where Cislo = @p0 and Typ = 'P' and Stat = 'CZE'", family));

            string url = "EditUser.aspx?UserId=" + id;
            Assert.Contains(family, browser.Get(url).Html);
            browser.PostBack(url, new Dictionary<string, string> { { "tbFamily", family + "E" }, { "tbName", "Jan" } }, "saveButton");
            Assert.Equal(family + "E", Browser.Sql("select Prijmeni from Osoby where IDOsoba = @p0", id));

            browser.Get(url).PostBack(url, new Dictionary<string, string> { { "DeleteUserDlgButtonYes", "x" } });
            // Deletion sets bit 1 of Priznaky instead of removing the row, and the edit page then
            // redirects to the list.
            Assert.Equal(1, Browser.Sql("select Priznaky & 1 from Osoby where IDOsoba = @p0", id));
            Assert.Equal("/UsersByFolder.aspx", browser.Get(url).Location);
        }

        [Fact]
        public void NamesAndNotesAreShownAndSavedAsWritten()
        {
            // The family name holds an ampersand and the note holds < and &, so encoding is
            // visible in the HTML.
            string family = TestPerson.UniqueName("Enc") + " & Sons";
            const string note = "Gate < 2 & 3";
            int id = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, Poznamka) values (1, @p0, 'Jan', @p1)", family, note);
            string url = "EditUser.aspx?UserId=" + id;

            Browser browser = Admin().Get(url);
            Assert.Contains(HttpUtility.HtmlEncode(family + " Jan"), browser.Html);
            Assert.Contains(">" + HttpUtility.HtmlEncode(note) + "</textarea>", browser.Html);
            // Besides the encoded form, the raw text with its bare ampersand must not appear
            // anywhere.
            Assert.DoesNotContain(family, browser.Html);
            browser.PostBack(url, new Dictionary<string, string> { { "tbFamily", family }, { "tbName", "Jan" }, { "tbNote", note } }, "saveButton");
            // The note posted back is saved as written, not in its encoded form.
            Assert.Equal(note, Browser.Sql("select Poznamka from Osoby where IDOsoba = @p0", id));

            browser.Get("UsersByFolder.aspx?FolderId=1");
            Assert.Contains(HttpUtility.HtmlEncode(family), browser.Html);
            Assert.DoesNotContain(family, browser.Html);
        }

        [Fact]
        public void EmptyMandatoryFamilyNameIsRefused()
        {
            string name = TestPerson.UniqueName("Empty");
            // A family name of one space counts as blank; no row with this given name may be
            // created.
            Browser browser = SavePerson(Admin(), new Dictionary<string, string> { { "tbFamily", " " }, { "tbName", name } });

            Assert.Matches("<small id=\"lblFamilyError\" class=\"error\">\\s*Family name cannot be blank!\\s*</small>", browser.Html);
            Assert.Null(Browser.Sql("select IDOsoba from Osoby where Jmeno = @p0", name));
        }

        [Fact]
        public void LoginNameInUseIsNotGivenAgain()
        {
            string family = TestPerson.UniqueName("Taken");
            // An existing person already holds a login built from the given name Jan and the
            // lowercased family; the saved person's login must differ from it regardless of case.
            string taken = "jan." + family.ToLower();
            TestPerson.Create(taken);

            SavePerson(Admin(), new Dictionary<string, string>
            {
                { "tbFamily", family }, { "tbName", "Jan" }, { "chbCredentials", "on" }, { "hpCredentialsChanged", "true" },
            });

            string login = (string)Browser.Sql("select LoginJmeno from Osoby where IDOsoba = @p0", PersonId(family));
            Assert.NotNull(login);
            Assert.NotEqual(taken, login, StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void CreatedCredentialsAreMailedAndLetThePersonLogIn()
        {
            string family = TestPerson.UniqueName("Mail");
            // The first postback opens the confirmation dialog; the second repeats the fields and
            // confirms with Yes, which creates the credentials and sends the mail.
            Browser browser = SavePerson(Admin(), new Dictionary<string, string> { { "tbFamily", family }, { "tbName", "Eva" }, { "tbEmail", family + "@example.com" } }, "createAndSendCredentialsButton")
                .PostBack(NewPerson, new Dictionary<string, string> { { "tbFamily", family }, { "tbName", "Eva" }, { "tbEmail", family + "@example.com" }, { "CreateAndSendCredentialsDlgYes", "x" } });

            Assert.Matches("id=\"hpShowCreateAndSendMailSentDlg\" type=\"hidden\" value=\"true\"", browser.Html);
            string login = (string)Browser.Sql("select LoginJmeno from Osoby where Prijmeni = @p0", family);
            string mail = File.ReadAllText(MailTo(family + "@example.com"));
            Assert.Contains("Username: " + login, mail);
            // The password is the word after "Password:" in the mail and must be 8 characters
            // long; logging in with it proves it matches the stored login.
            string password = Regex.Match(mail, "Password: (\\w+)").Groups[1].Value;
            Assert.Equal(8, password.Length);
            Assert.True(new Browser().LogIn(login, password).SignedIn);
        }

        /// <summary>The file of the mail to the address in the Maildir of the running mail server (.run/mail).</summary>
        private static string MailTo(string address)
        {
            // Walks up from the test binaries until a directory contains .run; if none does,
            // Parent eventually returns null and the loop throws.
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, ".run")))
            {
                dir = dir.Parent;
            }
            // Single throws unless exactly one file in new is addressed To this address; the
            // unique family name keeps it to one.
            return Directory.GetFiles(Path.Combine(dir.FullName, ".run", "mail", "new")).Single(f => File.ReadAllText(f).Contains("To: " + address));
        }

        [Fact]
        public void ConsentLinkRecordsConsentWithoutSigningIn()
        {
            string family = TestPerson.UniqueName("Gdpr");
            Browser.Sql("insert into Osoby (ID_Uzel, Prijmeni, Jmeno) values (1, @p0, 'Ida')", family);
            string guid = Browser.Sql("select GUID from Osoby where Prijmeni = @p0", family).ToString();

            // The browser never logs in, since the consent page takes the person's GUID alone.
            Browser browser = new Browser().Get("GDPRConsent.aspx?UserGuid=" + guid);

            Assert.Contains("Dear Mr./Mrs. " + family + " Ida", browser.Html);
            // Opening the page stores a consent time in GDPRSouhlas.
            Assert.NotNull(Browser.Sql("select GDPRSouhlas from Osoby where Prijmeni = @p0", family) as DateTime?);
            // A GUID that matches no person gives the invalid-link text.
            Assert.Contains("does not seem to be valid", browser.Get("GDPRConsent.aspx?UserGuid=" + Guid.NewGuid()).Html);
        }
    }

    [Collection("Settings")]
    public class FolderSettingTests
    {
        /// <summary>
        /// In the Settings collection, since WebAWP_EF_Name is a global setting that changes how
        /// every folder form is shown.
        /// </summary>
        [Fact]
        public void HiddenCompanyNameIsKeptWhenTheFolderIsSaved()
        {
            string name = TestPerson.UniqueName("Hidden");
            // FirmaNazev is filled with the folder name, which the save must keep.
            int id = Browser.Insert("insert into Uzly (ID_Rodic, Nazev, FirmaNazev) values (1, @p0, @p1)", name, name);
            string url = "EditFolderCompanyData.aspx?FolderId=" + id;
            Browser browser = new Browser().LogIn("admin", "admin");
            // Inserted after the login and removed in finally, so the setting only affects this
            // test's page requests.
            Browser.Sql("insert into Promenne (Nazev, Hodnota) values ('WebAWP_EF_Name', 2)");
            try
            {
                // the browser posts the hidden row's text box back as the page filled it
                string shown = Regex.Match(browser.Get(url).Html, "<input type=\"text\" value=\"([^\"]*)\" name=\"tbName\"").Groups[1].Value;
                // Saves the folder with the hidden company name sent as the page rendered it.
                browser.PostBack(url, new Dictionary<string, string> { { "tbFolderName", name }, { "tbName", shown } }, "saveButton");
            }
            finally
            {
                Browser.Sql("delete from Promenne where Nazev = 'WebAWP_EF_Name'");
            }

            // After the save, FirmaNazev still holds the original name.
            Assert.Equal(name, Browser.Sql("select FirmaNazev from Uzly where IDUzel = @p0", id));
        }
    }
}
