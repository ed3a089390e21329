using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace APSWeb
{
    /// <summary>
    /// Answers the polling of the status board (the script of StatusJavascript) with the current
    /// statuses of the signed-in user's display resources that changed since dtInfo, as JSON
    /// {"ResponseStatusList":[{"Res":..,"Stat":..,"Icon":..}],"dtInfo":".."}. Res is the resource
    /// id, Stat the id of the status shown, Icon its icon id (-1 when it has none); the returned
    /// dtInfo is the database time of this reading, which the script sends with its next request.
    /// The first request sends "0" and gets every resource.
    /// </summary>
    public class StatusAjax : System.Web.UI.Page
    {
        private const string DtInfoFormat = "yyyyMMddHHmmssffffff";

        protected void Page_Load(object sender, EventArgs e)
        {
            DateTime changedSince;
            if (!DateTime.TryParseExact(Request.QueryString["dtInfo"], DtInfoFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out changedSince))
            {
                changedSince = DateTime.MinValue;
            }

            IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, true);
            database.Open();
            IDPerson person = Foundation.App.GetLoggedInUserData(this, database);

            List<object> statusList = new List<object>();
            DateTime readAt = changedSince;
            foreach (KeyValuePair<int, DRStatus> status in database.LoadDisplayResourceStatuses(person.Id, changedSince, out readAt))
            {
                statusList.Add(new { Res = status.Key, Stat = status.Value.IdStatus, Icon = status.Value.IdIcon });
            }

            Response.ContentType = "application/json";
            Response.Write(new JavaScriptSerializer().Serialize(new { ResponseStatusList = statusList, dtInfo = readAt.ToString(DtInfoFormat, CultureInfo.InvariantCulture) }));
        }
    }
}
