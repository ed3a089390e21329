/*
 * Exercises the user settings page end to end. Each test creates a fresh person through
 * TestPerson, signs in with Browser and posts the form through Save. It then checks both the
 * messages rendered in the page and the stored Osoby row, read directly with SQL. Save always adds
 * the current password to the posted fields, so each test supplies only the fields it wants to
 * change.
 */
using System.Collections.Generic;
using Xunit;

namespace APSWeb.Tests
{
    public class UserSettingTests
    {
        /// <summary>Signs the person in and posts UserSetting.aspx with the current password and the given fields.</summary>
        private static Browser Save(string login, string currentPassword, Dictionary<string, string> fields)
        {
            // Sign-in always uses the standard test password whatever currentPassword is, so only
            // the form's own check ever sees a wrong value.
            Browser browser = new Browser().LogIn(login, TestPerson.Password).Get("UserSetting.aspx");
            // This writes into the caller's dictionary and overwrites any tbCurrentPassword
            // already in it.
            fields["tbCurrentPassword"] = currentPassword;
            return browser.PostBack("UserSetting.aspx", fields, "submitBtn");
        }

        [Fact]
        public void ChangesLoginNamePasswordAndPinAndLogsInWithThem()
        {
            string login = TestPerson.UniqueName("us");
            string newLogin = TestPerson.UniqueName("usnew");
            // Create returns the person's database id, which the SQL checks below use to find the
            // row.
            int id = TestPerson.Create(login);

            Browser browser = Save(login, TestPerson.Password, new Dictionary<string, string>
            {
                { "tbLoginName", newLogin }, { "tbRetypeLoginName", newLogin },
                { "tbPassword", "secret6" }, { "tbRetypePassword", "secret6" },
                { "tbPIN", "4711" }, { "tbRetypePIN", "4711" },
            });

            Assert.Contains("New login name saved", browser.Html);
            Assert.Contains("New password saved", browser.Html);
            Assert.Contains("New PIN saved", browser.Html);
            Assert.Equal("4711", Browser.Sql("select PIN from Osoby where IDOsoba = @p0", id));
            // Signing in with the new pair shows that the login name and the password were both
            // stored.
            Assert.True(new Browser().LogIn(newLogin, "secret6").SignedIn);
            // The old login must fail, which proves the name was replaced rather than added
            // alongside.
            Assert.False(new Browser().LogIn(login, TestPerson.Password).SignedIn);
        }

        [Fact]
        public void WrongCurrentPasswordChangesNothing()
        {
            string login = TestPerson.UniqueName("us");
            int id = TestPerson.Create(login);

            Browser browser = Save(login, "wrong", new Dictionary<string, string> { { "tbPassword", "secret6" }, { "tbRetypePassword", "secret6" } });

            Assert.Matches("<small id=\"lblCurrentPasswordError\" class=\"error\">\\s*Entered password is not valid\\s*</small>", browser.Html);
            // Matching the known hash shows the password stayed as created, even though the new
            // values were valid.
            Assert.Equal(TestPerson.PasswordHash, Browser.Sql("select LoginHeslo from Osoby where IDOsoba = @p0", id));
        }

        [Fact]
        public void RefusesShortOrMismatchedOrInvalidValues()
        {
            string login = TestPerson.UniqueName("us");
            int id = TestPerson.Create(login);

            // Each pair breaks a different rule: a four-character name, mismatched passwords, and
            // a PIN containing a letter.
            Browser browser = Save(login, TestPerson.Password, new Dictionary<string, string>
            {
                { "tbLoginName", "abcd" }, { "tbRetypeLoginName", "abcd" },
                { "tbPassword", "secret6" }, { "tbRetypePassword", "secret7" },
                { "tbPIN", "12a4" }, { "tbRetypePIN", "12a4" },
            });

            Assert.Matches("<small id=\"lblRetypeLoginNameError\" class=\"error\">\\s*Entered login name is too short\\s*</small>", browser.Html);
            Assert.Matches("<small id=\"lblRetypePasswordError\" class=\"error\">\\s*Entered passwords mismatch\\s*</small>", browser.Html);
            Assert.Matches("<small id=\"lblRetypePINError\" class=\"error\">\\s*Entered PIN is invalid\\s*</small>", browser.Html);

            // A second post covers the remaining errors: a name already taken and a four-character
            // password.
            browser = Save(login, TestPerson.Password, new Dictionary<string, string>
            {
                { "tbLoginName", "admin" }, { "tbRetypeLoginName", "admin" },
                { "tbPassword", "abcd" }, { "tbRetypePassword", "abcd" },
            });

            Assert.Matches("<small id=\"lblRetypeLoginNameError\" class=\"error\">\\s*Entered login name is already used\\s*</small>", browser.Html);
            Assert.Matches("<small id=\"lblRetypePasswordError\" class=\"error\">\\s*Entered password is too short\\s*</small>", browser.Html);
            Assert.Equal(login, Browser.Sql("select LoginJmeno from Osoby where IDOsoba = @p0", id));
            Assert.Equal(TestPerson.PasswordHash, Browser.Sql("select LoginHeslo from Osoby where IDOsoba = @p0", id));
            // The PIN column is still NULL, so the rejected "12a4" was not saved.
            Assert.Equal(System.DBNull.Value, Browser.Sql("select PIN from Osoby where IDOsoba = @p0", id));
        }
    }
}
