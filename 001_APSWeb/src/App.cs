/*
 * Static helpers for the web pages. Most database methods open their own SqlConnection from
 * Foundation.Cfg.APSConnectionString and call a stored procedure or text query, often with the
 * page user's login name as a parameter. They turn the rows into APS400nAdministrator objects,
 * usually joined with collections loaded through the IDDatabase passed in. The other methods
 * format people for HTML lists, scale photos into a fixed canvas and emit them as JPEG data URIs,
 * build random passwords, recognise oversized-request exceptions and wrap Foundation.App's
 * account-change calls. Calls share no state beyond the error-code constant and
 * Cfg.backgroundColor, which ResizeCanvas reads.
 */
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Data;
using System.Security;
using System.Security.Cryptography;

namespace APSWeb
{
    /// <summary>
    /// Extends Foundation.App, but every member declared here is static, a constant or a nested
    /// enum, so pages call it as App.Member without an instance.
    /// </summary>
    public class App : Foundation.App
    {
        /// <summary>
        /// unchecked lets this hex literal, which is larger than int.MaxValue, be stored as a
        /// negative int, so it can be compared directly with the int ErrorCode of HttpException.
        /// </summary>
        private const int TimedOutExceptionCode = unchecked((int)0x80004005);

        /// <summary>
        /// Returns true only when the ID_Uzel of person UserId is one of the folder ids that
        /// GetAssignedFolderIds returns for the page user. Both queries run on one connection and
        /// one command object.
        /// </summary>
        public static bool IsAuthorizedToViewUser(int UserId, Page page)
        {
            bool retVal = false;

            using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
            {
                // Stays -1 when the person has no row or a null ID_Uzel, so access is then granted
                // only if the procedure itself returns -1.
                int userArea = -1;
                oCon.Open();
                SqlCommand oCmd = oCon.CreateCommand();
                oCmd.CommandType = CommandType.Text;
                oCmd.Parameters.AddWithValue("@IdOsoba", UserId);
                oCmd.CommandText = "SELECT ID_Uzel FROM Osoby WHERE IDOsoba = @IdOsoba";
                SqlDataReader r = oCmd.ExecuteReader();
                if (r.Read() && (!r.IsDBNull(0)))
                {
                    userArea = r.GetInt32(0);
                }
                r.Close();

                // Clearing is needed before reusing the command, otherwise the text query's
                // @IdOsoba would still be sent with the procedure call.
                oCmd.Parameters.Clear();
                oCmd.CommandText = "GetAssignedFolderIds";
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);
                r = oCmd.ExecuteReader();
                while (r.Read())
                {
                    // Reads column 0 of each returned row and stops at the first match, so the
                    // rest of the reader is left unread.
                    if (r.GetInt32(0) == userArea)
                    {
                        retVal = true;
                        break;
                    }
                }
                r.Close();
            }

            return retVal;
        }


        /// <summary>
        /// Loads all folders through database.LoadIDStromCollection and keeps only those whose Id
        /// appears among the ids returned by GetAssignedFolderIds for the page user. The folders
        /// keep their original order.
        /// </summary>
        public static List<IDFolder> GetAssignedFolders(Page page, IDDatabase database)
        {
            List<IDFolder> retVal = new List<IDFolder>();

            try
            {
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandType = CommandType.StoredProcedure;
                    oCmd.CommandText = "GetAssignedFolderIds";
                    oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);

                    //Nacist seznam slozek, do kterych ma prihlaseny uzivatel pravo
                    List<int> assignedAreaIds = new List<int>();
                    SqlDataReader reader = oCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        assignedAreaIds.Add(reader.GetInt32(0));
                    }
                    reader.Close();
                    oCon.Close();

                    //Nacist seznam vsech slozek a odstranit neprirazene
                    List<IDFolder> folders = database.LoadIDStromCollection().Cast<IDFolder>().ToList();

                    // Walking from the end lets RemoveAt shift only entries that have already been
                    // checked. For example, with ids [1,2,3] and only 2 assigned, index 2 and then
                    // index 0 are removed, leaving [2].
                    for (int i = folders.Count - 1; i >= 0; i--)
                    {
                        if (!assignedAreaIds.Contains(folders[i].Id))
                        {
                            folders.RemoveAt(i);
                        }
                    }

                    retVal = folders;
                }

                return retVal;

            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Builds one PresentPerson for each row of GetPritomnostOsobSlozka. folderName is not used
        /// in the body. The area collection is loaded before the try, even when the login name is
        /// empty.
        /// </summary>
        public static List<PresentPerson> GetFolderPresenceStatus(int idFolder, string folderName, Page page, IDDatabase database)
        {
            List<PresentPerson> retVal = new List<PresentPerson>();
            List<IDArea> areas = database.LoadIDAreaCollection().Cast<IDArea>().ToList();

            try
            {
                // With an empty login name no query runs and an empty list is returned.
                if (page.User.Identity.Name != string.Empty)
                {
                    using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                    {
                        oCon.Open();
                        SqlCommand oCmd = oCon.CreateCommand();
                        oCmd.CommandText = "GetPritomnostOsobSlozka";
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Parameters.AddWithValue("@IdFolder", idFolder);
                        oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);

                        SqlDataReader reader = oCmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Column 1 of the row holds the area id. Find yields null for an
                            // unknown id, and that null is passed on into PresentPerson.
                            IDArea area = areas.Find(x => x.Id == reader.GetInt32(1));

                            IDEvent evt = null;
                            // Column 6 is the event time. A null leaves evt null, otherwise an
                            // IDEvent carrying only EventDateTime is built.
                            if (!reader.IsDBNull(6))
                            {
                                evt = new IDEvent();
                                evt.EventDateTime = reader.GetDateTime(6);
                            }

                            // Column 0 holds the person id, and each row costs a separate
                            // LoadIDPersonShort call.
                            IDPerson person = database.LoadIDPersonShort(reader.GetInt32(0));

                            retVal.Add(new PresentPerson(area, person, evt));
                        }

                        reader.Close();
                        oCmd.Parameters.Clear();

                        oCon.Close();
                    }
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Like GetFolderPresenceStatus, but it uses GetOsobyVOblasti for one area and also passes
        /// every person to LoadIDPerson after the short load.
        /// </summary>
        public static List<PresentPerson> GetUsersPresentInArea(int idArea, Page page, IDDatabase database)
        {
            List<PresentPerson> retVal = new List<PresentPerson>();

            try
            {
                if (page.User.Identity.Name != string.Empty)
                {
                    List<IDArea> areas = database.LoadIDAreaCollection().Cast<IDArea>().ToList();

                    using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                    {
                        oCon.Open();

                        SqlCommand oCmd = oCon.CreateCommand();
                        oCmd.CommandText = "GetOsobyVOblasti";
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Parameters.AddWithValue("@IdArea", idArea);
                        oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);

                        SqlDataReader reader = oCmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // The area is taken from idArea, not from the row, so every entry
                            // shares the same IDArea, or null if idArea is unknown.
                            IDArea area = areas.Find(x => x.Id == idArea);

                            IDEvent evt = null;
                            if (!reader.IsDBNull(6))
                            {
                                evt = new IDEvent();
                                evt.EventDateTime = reader.GetDateTime(6);
                            }

                            IDPerson person = database.LoadIDPersonShort(reader.GetInt32(0));
                            database.LoadIDPerson(person);

                            retVal.Add(new PresentPerson(area, person, evt));
                        }

                        oCon.Close();
                    }
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Returns the person's events from the last three months with KodUdalosti 1, each labelled
        /// with the controller, module and system-event texts resolved from the loaded controller
        /// tree.
        /// </summary>
        public static List<ArchiveEvent> GetPersonEvents(int selectedUserId, Page page, IDDatabase database)
        {
            List<ArchiveEvent> retVal = new List<ArchiveEvent>();

            try
            {
                List<WhereClause> whereClauses = new List<WhereClause>();

                List<IDController> controllers = database.LoadIDControllerCollection().Cast<IDController>().ToList();

                WhereClause whereClause = new WhereClause();
                whereClause.ConditionType = EventsViewCondition.ConditionTypes.Normal;
                whereClause.Clause = "ID_Osoba = @IDOsoba and KodUdalosti = @Typ";
                whereClause.Parameters.Add(new KeyValuePair<string, object>("@IDOsoba", selectedUserId));
                whereClause.Parameters.Add(new KeyValuePair<string, object>("@Typ", 1));
                whereClauses.Add(whereClause);

                // The window runs from three months before now up to now, both taken from the
                // server's local clock.
                retVal = database.GetEvents(whereClauses, DateTime.Now.AddMonths(-3), DateTime.Now, true).ToList();

                foreach (ArchiveEvent ev in retVal)
                {
                    // Resolution is chained: the module is searched only inside the matching
                    // controller, and the system event only inside the matching module. A missing
                    // link leaves every later lookup null.
                    IDController controller = controllers.Find(x => x.HWAddress == ev.ControllerAddress);

                    IDModuleDefinition module = null;
                    if (controller != null)
                    {
                        module = controller.Modules.Cast<IDModuleDefinition>().ToList().Find(x => x.HWAddress == ev.ModuleAddress);
                    }

                    IDSystemEvent systemEvent = null;
                    if (module != null)
                    {
                        systemEvent = module.SystemEvents.Cast<IDSystemEvent>().ToList().Find(x => x.EventID == ev.EventID);
                    }

                    // Unresolved parts show their raw value in parentheses. For example,
                    // ModuleAddress 5 with no matching module gives "(5)", and the event text then
                    // falls back the same way.
                    ev.ModuleText = module == null ? string.Format("({0})", ev.ModuleAddress) : module.Text;
                    ev.ControllerName = controller == null ? string.Format("({0})", ev.ControllerAddress) : controller.Name;
                    ev.EventText = systemEvent == null ? string.Format("({0})", ev.EventID) : systemEvent.Description;
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when GetPritomnostOsoba yields no row. Only the first row is read.
        /// </summary>
        public static PresentPerson GetPresentPerson(int selectedUserId, Page page, IDDatabase database)
        {
            PresentPerson retVal = null;
            List<IDArea> areas = database.LoadIDAreaCollection().Cast<IDArea>().ToList();

            try
            {
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandText = "GetPritomnostOsoba";
                    oCmd.CommandType = CommandType.StoredProcedure;
                    oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);
                    oCmd.Parameters.AddWithValue("@IdUser", selectedUserId);

                    SqlDataReader reader = oCmd.ExecuteReader();

                    if (reader.Read())
                    {
                        // This procedure puts the area id in column 0 and the event time in column
                        // 5, which differs from the column layout of GetFolderPresenceStatus.
                        IDArea area = areas.Find(x => x.Id == reader.GetInt32(0));

                        IDEvent evt = null;
                        if (!reader.IsDBNull(5))
                        {
                            evt = new IDEvent();
                            evt.EventDateTime = reader.GetDateTime(5);
                        }

                        // The person is loaded from selectedUserId, not from a column of the row.
                        IDPerson person = database.LoadIDPersonShort(selectedUserId);
                        database.LoadIDPerson(person);

                        retVal = new PresentPerson(area, person, evt);
                    }

                    oCon.Close();
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps each row of GetOblastiCtecky to an IDAreaHWRule, passing its first five int columns
        /// in column order. Nothing is filtered by the user.
        /// </summary>
        public static List<IDAreaHWRule> GetAreaHWRules()
        {
            List<IDAreaHWRule> retVal = new List<IDAreaHWRule>();

            try
            {
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandText = "GetOblastiCtecky";
                    oCmd.CommandType = CommandType.StoredProcedure;

                    SqlDataReader reader = oCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        retVal.Add(new IDAreaHWRule(reader.GetInt32(0), reader.GetInt32(1),
                                    reader.GetInt32(2), reader.GetInt32(3),
                                    reader.GetInt32(4)));
                    }
                    oCon.Close();
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the time plans that GetCasovePlanySDefinici_Osoba returns for the page user. The
        /// columns are the first two ints, then a name, then the binary definition.
        /// </summary>
        public static List<IDTimePlan> GetAssignedSchedules(Page page)
        {
            List<IDTimePlan> retVal = new List<IDTimePlan>();

            try
            {
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandText = "GetCasovePlanySDefinici_Osoba";
                    oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);
                    oCmd.CommandType = CommandType.StoredProcedure;


                    SqlDataReader reader = oCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Exactly 64 bytes of column 3 are copied. A shorter value leaves the rest
                        // of the buffer as zeros, and any bytes beyond 64 are not read.
                        byte[] data = new byte[64];
                        reader.GetBytes(3, 0, data, 0, 64);

                        retVal.Add(new IDTimePlan(reader.GetInt32(0), reader.GetInt32(1),
                            reader.GetString(2), data));
                        // Changed is cleared on each plan just built, so a plan read from the
                        // database starts out with the flag off.
                        retVal[retVal.Count - 1].Changed = false;
                    }
                    oCon.Close();
                }

                return retVal;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// The check ignores case because of ToLower, and a null or empty agent gives false.
        /// </summary>
        public static bool IsAndroidDevice(string useragent)
        {
            if (!String.IsNullOrEmpty(useragent) && useragent.ToLower().Contains("android"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Saves the plan through SaveCasovyPlan_LN. A negative return value from the procedure
        /// becomes a SecurityException, while zero or positive values are accepted silently.
        /// </summary>
        public static void SaveSchedule(IDTimePlan schedule, Page page)
        {
            try
            {
                int opResult = 0;

                // ulozit a zjistit navratovou hodnotu
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandText = "SaveCasovyPlan_LN";
                    // The return value has to be declared as a parameter before execution, because
                    // otherwise the procedure's RETURN result cannot be read back.
                    oCmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    oCmd.Parameters.AddWithValue("@LoginName", page.User.Identity.Name);
                    oCmd.Parameters.AddWithValue("@IDCasovyPlan", schedule.Id);
                    oCmd.Parameters.AddWithValue("@Cislo", schedule.Number);
                    oCmd.Parameters.AddWithValue("@Nazev", schedule.Text);
                    oCmd.Parameters.AddWithValue("@Definice", schedule.BinaryData);
                    oCmd.CommandType = CommandType.StoredProcedure;

                    oCmd.ExecuteNonQuery();

                    opResult = (int)oCmd.Parameters["@RETURN_VALUE"].Value;
                    oCon.Close();
                }

                if (opResult < 0)
                {
                    throw new SecurityException();
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Only CRLF pairs are replaced. For example, "a\r\nb" becomes "a%0Ab", while a lone "\n"
        /// or "\r" passes through unchanged.
        /// </summary>
        public static string FormatForUri(string s)
        {
            return s.Replace("\r\n", "%0A");
        }


        /// <summary>
        /// Queues a command row for the person and returns 0 on success. Any exception, including a
        /// failed connection, is caught and gives 1, with its message in ErrorMsg.
        /// </summary>
        public static int StartDataUpload(int IDPerson, out string ErrorMsg)
        {
            ErrorMsg = string.Empty;

            try
            {
                using (SqlConnection oCon = new SqlConnection(Foundation.Cfg.APSConnectionString))
                {
                    oCon.Open();

                    SqlCommand oCmd = oCon.CreateCommand();
                    oCmd.CommandType = CommandType.Text;
                    // SystemID, ModuleID and CommandID are fixed values in the SQL text, and only
                    // the person id comes from a parameter.
                    oCmd.CommandText = "insert into DatabaseControlCommands (ID_User, SystemID, ModuleID, CommandID) values (@IdOsoba, 0, 0, 2)";
                    oCmd.Parameters.AddWithValue("@IdOsoba", IDPerson);
                    oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();

                    oCon.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return 1;
            }

            return 0;
        }


        /// <summary>
        /// Stretches img to exactly width by height without keeping its aspect ratio. The caller
        /// owns the new bitmap, and img is left undisposed.
        /// </summary>
        public static Image ResizeImage(Image img, int width, int height)
        {
            int destWidth = width;
            int destHeight = height;

            Bitmap bmPhoto = new Bitmap(destWidth, destHeight);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(img, 0, 0, width, height);

            grPhoto.Dispose();
            return bmPhoto;
        }


        /// <summary>
        /// Fits the image inside the canvas, pads it to the exact canvas size when needed and
        /// returns it as a JPEG data URI. The image passed in is not disposed, but every
        /// intermediate image is.
        /// </summary>
        public static string GetHtmlImageUrl(Image im, int canvasWidth, int canvasHeight)
        {
            im = ResizeToFit(im, canvasWidth, canvasHeight);

            // Padding is skipped only when the fitted size already equals the canvas, for example
            // a 336x432 photo fitted into 168x216.
            if (im.Width != canvasWidth || im.Height != canvasHeight)
            {
                Image fitted = im;
                im = ResizeCanvas(fitted, canvasWidth, canvasHeight);
                fitted.Dispose();
            }

            byte[] imageBytes;
            using (MemoryStream ms = new MemoryStream())
            {
                im.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                imageBytes = ms.ToArray();
            }
            im.Dispose();
            return "data:image/jpeg;base64," + Convert.ToBase64String(imageBytes, 0, imageBytes.Length);
        }


        /// <summary>
        /// Draws im centred and unscaled on a new canvas filled with Cfg.backgroundColor. For
        /// example, a 168x126 image on a 168x216 canvas is drawn at (0, 45).
        /// </summary>
        private static Image ResizeCanvas(Image im, int canvasWidth, int canvasHeight)
        {
            Bitmap background = new Bitmap(canvasWidth, canvasHeight);
            Graphics g = Graphics.FromImage(background);

            // background
            using (SolidBrush bgBrush = new SolidBrush(Cfg.backgroundColor))
                g.FillRectangle(bgBrush, 0, 0, canvasWidth, canvasHeight);

            // image
            g.DrawImage(im,
                (canvasWidth - im.Width) / 2,
                (canvasHeight - im.Height) / 2,
                im.Width,
                im.Height);

            g.Dispose();
            return background;
        }

        /// <summary>
        /// Scales the image up or down so that it fits in maxWidth by maxHeight with its aspect
        /// ratio kept. The larger of the two ratios decides which side is pinned.
        /// </summary>
        public static System.Drawing.Image ResizeToFit(System.Drawing.Image image, int maxWidth, int maxHeight)
        {
            int w = 0;
            int h = 0;

            float ratioX = 0;
            float ratioY = 0;

            ratioX = ((float)image.Width) / ((float)maxWidth);
            ratioY = ((float)image.Height) / ((float)maxHeight);

            // Example: for 800x600 into 168x216, ratioX is about 4.76 and ratioY about 2.78, so w
            // = 168 and h = 600 / 4.76 = 126. For 84x108, both ratios are 0.5, so the image is
            // enlarged to 168x216.
            if (ratioX > ratioY)
            {
                w = maxWidth;
                h = Convert.ToInt32(image.Height / ratioX);
            }
            else
            {
                h = maxHeight;
                w = Convert.ToInt32(image.Width / ratioY);
            }

            return ResizeImage(image, w, h);
        }

        /// <summary>
        /// Encodes the image as JPEG at the given Encoder.Quality level and returns the bytes.
        /// First throws if no JPEG encoder is installed.
        /// </summary>
        public static byte[] GetQualityImage(Image image, long quality)
        {
            var codecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var encodeParams = new EncoderParameters
            {
                Param = new[] { new EncoderParameter(Encoder.Quality, quality) }
            };

            var stream = new MemoryStream();
            image.Save(stream, codecInfo, encodeParams);
            return stream.ToArray();
        }

        /// <summary>
        /// Recognises an oversized request body. An HttpUnhandledException carrying the code is
        /// unwrapped to its inner exception, which must then be an HttpException with the same
        /// code, thrown from within GetEntireRawContent.
        /// </summary>
        public static bool IsMaxRequestExceededException(Exception e)
        {
            Exception baseException;

            HttpUnhandledException unhandledException = e as HttpUnhandledException;
            if (unhandledException != null && unhandledException.ErrorCode == TimedOutExceptionCode)
            {
                baseException = unhandledException.InnerException;
            }
            else
            {
                baseException = e;
            }

            HttpException httpException = baseException as HttpException;
            // Matching on the stack trace is what separates this case from other HttpExceptions
            // that carry the same ErrorCode.
            if (httpException != null && httpException.ErrorCode == TimedOutExceptionCode && httpException.StackTrace.Contains("GetEntireRawContent"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Card holders are shown as family name, given name and an optional title; other card
        /// types use surname and name. The names are HTML-encoded behind a leading non-breaking
        /// space for list layout.
        /// </summary>
        public static string GetIDPersonTextInList(IDPerson p)
        {
            string retVal = string.Empty;

            if (p.PersonalCardType == PersonalCardTypes.PersCard)
            {
                // The title and its comma are appended only when Title is non-empty, so the result
                // has no trailing ", ".
                retVal += "&nbsp;" + HttpUtility.HtmlEncode(p.Family + " " + p.Name + (p.Title == string.Empty ? string.Empty : ", " + p.Title));
            }
            else
            {
                retVal += "&nbsp;" + HttpUtility.HtmlEncode(p.Surname + " " + p.Name);
            }
            return retVal;
        }

        /// <summary>
        /// Same text as GetIDPersonTextInList but without HTML encoding or the leading space, so a
        /// caller placing it in markup must encode it itself.
        /// </summary>
        public static string GetIDPersonText(IDPerson p)
        {
            string retVal = string.Empty;

            if (p.PersonalCardType == PersonalCardTypes.PersCard)
            {
                retVal += p.Family + " " + p.Name + (p.Title == string.Empty ? string.Empty : ", " + p.Title);
            }
            else
            {
                retVal += p.Surname + " " + p.Name;
            }
            return retVal;
        }

        /// <summary>
        /// Chooses the person or vehicle icon by card type, shown at 24x24 pixels from the 32-pixel
        /// file name.
        /// </summary>
        public static string GetIDPersonPictureInList(IDPerson p)
        {
            string retVal = string.Empty;

            if (p.PersonalCardType == PersonalCardTypes.PersCard)
            {
                retVal += "<img src=\"img/person-32.png\" height=\"24\" width=\"24\" />";
            }
            else
            {
                retVal += "<img src=\"img/vehicle-32.png\" height=\"24\" width=\"24\" />";
            }
            return retVal;
        }

        /// <summary>
        /// Builds a string of length characters from the 33-character set below. A length of 0 or
        /// less returns an empty string.
        /// </summary>
        public static string CreateRandomPWD(Random random, int length)
        {
            char[] numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c',
                'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 'r', 's', 't', 'u', 'v', 'x'};

            string retVal = string.Empty;
            Random Generator = random;

            using (RandomNumberGenerator secureGenerator = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];

                for (int i = 0; i < length; i++)
                {
                    int index;
                    // A non-null random is used for every character, and the cryptographic
                    // generator is only used when random is null.
                    if (Generator != null)
                    {
                        index = Generator.Next(numbers.Length);
                    }
                    else
                    {
                        secureGenerator.GetBytes(buffer);
                        // Four random bytes form a uint, which is reduced modulo 33. For example,
                        // a value of 100 gives index 1, which is '1'.
                        index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)numbers.Length);
                    }

                    retVal += numbers[index].ToString();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Translates the status into a text from container using the enum member's name as the
        /// key, and any unlisted value falls back to "Unknown".
        /// </summary>
        public static string GetEHSStatusString(StringsContainer container, EHSStatuses status)
        {
            switch (status)
            {
                case EHSStatuses.Unknown:
                    return container.GetValue("Unknown");
                case EHSStatuses.Edited:
                    return container.GetValue("Edited");
                case EHSStatuses.Inserted:
                    return container.GetValue("Inserted");
                case EHSStatuses.Approved:
                    return container.GetValue("Approved");
                case EHSStatuses.Started:
                    return container.GetValue("Started");
                case EHSStatuses.Deleted:
                    return container.GetValue("Deleted");
                case EHSStatuses.Finished:
                    return container.GetValue("Finished");
                case EHSStatuses.Expired:
                    return container.GetValue("Expired");
                default:
                    return container.GetValue("Unknown");
            }
        }

        /// <summary>
        /// Results of VerifyCurrentPassword, in the order of Foundation.App's return codes.
        /// </summary>
        public enum VerifyCurrentPasswordResult { OK, Mismatch, Error }

        /// <summary>
        /// Results of SaveNewLoginName, in the order of Foundation.App's return codes.
        /// </summary>
        public enum SaveLoginNameResult { OK, Mismatch, TooShort, AlreadyUsed, Error }

        /// <summary>
        /// Results of SaveNewPassword, in the order of Foundation.App's return codes.
        /// </summary>
        public enum SavePasswordResult { OK, Mismatch, TooShort, Error }

        /// <summary>
        /// Results of SaveNewPIN, in the order of Foundation.App's return codes.
        /// </summary>
        public enum SavePINResult { OK, Mismatch, Invalid, Error }

        /// <summary>
        /// Foundation.App.VerifyCurrentPassword for callers that pass the message by ref.
        /// </summary>
        public static int VerifyCurrentPassword(string password, IDPerson person, ref string errorMessage)
        {
            // Because the callee must assign the out argument before returning normally, any
            // message the caller placed in errorMessage is replaced.
            return Foundation.App.VerifyCurrentPassword(password, person, out errorMessage);
        }

        /// <summary>
        /// Foundation.App.SaveNewLoginName for callers that pass the message by ref.
        /// </summary>
        public static int SaveNewLoginName(string newLoginName1, string newLoginName2, IDPerson person, Page page, ref string errorMessage)
        {
            return Foundation.App.SaveNewLoginName(newLoginName1, newLoginName2, person, page, out errorMessage);
        }

        /// <summary>
        /// Foundation.App.SaveNewPassword for callers that pass the message by ref.
        /// </summary>
        public static int SaveNewPassword(string newPassword1, string newPassword2, IDPerson person, ref string errorMessage)
        {
            return Foundation.App.SaveNewPassword(newPassword1, newPassword2, person, out errorMessage);
        }

        /// <summary>
        /// Foundation.App.SaveNewPIN for callers that pass the message by ref.
        /// </summary>
        public static int SaveNewPIN(string newPIN1, string newPIN2, IDPerson person, ref string errorMessage)
        {
            return Foundation.App.SaveNewPIN(newPIN1, newPIN2, person, out errorMessage);
        }
    }
}
