/*
 * Produces the client script that keeps the status page current. For each resource in the given
 * families it emits a global array of that resource's status ids. It then defines functions that
 * poll StatusAjax.aspx, sending back the dtInfo value from the previous response, and apply each
 * returned status by showing the matching heading and button and hiding the rest. The element ids
 * the script builds must match those the status page gives its headings, buttons, resource images
 * and icon images.
 */
using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace APSWeb
{
    public class StatusJavascript
    {
        /// <summary>
        /// Returns javascript code to be inserted into page
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetScript(List<DRResourceFamily> list)
        {
            StringBuilder JS = new StringBuilder();
            JS.Append(@"<script language='javascript'>");
            foreach (var Family in list)
            {
                foreach (DRResource resource in Family.Resources)
                {
                    string valueList = string.Empty;
                    // Example: rules with status ids 3 and 7 give "'3', '7', " after the loop, and
                    // the Substring drops the trailing comma and space; a resource with no rules
                    // gets an empty array.
                    if (resource.DisplayRules.Count > 0)
                    {
                        foreach (var displayRule in resource.DisplayRules)
                        {
                            valueList += string.Format("'{0}', ", displayRule.Value.Status.IdStatus.ToString());
                        }
                        valueList = valueList.Substring(0, valueList.Length - 2);
                    }
                    // Visualize finds this array through window under "RES_RES" plus the resource
                    // name from the response, so the name from GetHTMLIdentifierResource must
                    // follow that form.
                    JS.Append(string.Format("var {0} = [ {1} ]; ", resource.GetHTMLIdentifierResource(), valueList));
                }
            }

            // dtInfo starts as "0" and is replaced after each response, so every request carries
            // the value the server last returned; the false argument makes each request
            // synchronous.
            JS.Append(@"
            var dtInfo = ""0"";

            function getVisualization() {
                var xmlhttp = new XMLHttpRequest();
                xmlhttp.onreadystatechange = function() {
                    if (xmlhttp.readyState == 4 && xmlhttp.status == 200)
                    {
                        var myData = xmlhttp.responseText;
                        Visualize(myData);
                    }
                }
                xmlhttp.open(""GET"", ""StatusAjax.aspx?dtInfo="" + dtInfo, false);
                xmlhttp.send();
                }
                ");

            // StartTimer fetches once straight away and then polls through getVisualization every
            // Cfg.RefreshRate milliseconds.
            JS.Append(@"
            function StartTimer() {
                var xmlhttp = new XMLHttpRequest();
                xmlhttp.onreadystatechange = function() {
                    if (xmlhttp.readyState == 4 && xmlhttp.status == 200)
                    {
                        var myData = xmlhttp.responseText;
                        Visualize(myData);
                    }
                }
                xmlhttp.open(""GET"", ""StatusAjax.aspx?dtInfo="" + dtInfo, false);
                xmlhttp.send();

                setInterval('getVisualization();', " + Cfg.RefreshRate + @");
                }
                ");

            // For each returned entry, the heading and button of the returned status are shown and
            // every other status of that resource is hidden. An Icon of 0 or more copies the src
            // of the matching hidden icon image, while a negative Icon sets a fixed inline GIF.
            JS.Append(@"
            function Visualize(data) 
            {
                var object = JSON.parse(data);
                var arr = object.ResponseStatusList;

                for (i = 0; i < arr.length; i++) 
                {
                    var ResourceName = arr[i].Res;
                    var ResourceVarName = ""RES_RES"" + ResourceName;
                    for (j = 0; j < window[ResourceVarName].length; j++)
                    {
                        if (arr[i].Stat == window[ResourceVarName][j])
                        {
                            document.getElementById(""ST_RES"" + ResourceName + ""ST"" + arr[i].Stat).setAttribute(""class"", """");
                            if (document.getElementById(""UF_RES"" + ResourceName + ""ST"" + arr[i].Stat) != null)
                            {
                                document.getElementById(""UF_RES"" + ResourceName + ""ST"" + arr[i].Stat).setAttribute(""class"", ""button smallStatusVisualization"");
                            }
                        }
                        else
                        {
                            document.getElementById(""ST_RES"" + ResourceName + ""ST"" + window[ResourceVarName][j]).setAttribute(""class"", ""hide"");
                            if (document.getElementById(""UF_RES"" + ResourceName + ""ST"" + window[ResourceVarName][j]) != null)
                            {
                                document.getElementById(""UF_RES"" + ResourceName + ""ST"" + window[ResourceVarName][j]).setAttribute(""class"", ""hide"");
                            }
                        }
                    }
                    if (arr[i].Icon >= 0)
                    { 
                        document.getElementById(""IMG_RES"" + ResourceName).setAttribute(""src"", document.getElementById(""ICO_ICO"" + arr[i].Icon).getAttribute(""src""));
                    }
                    else
                    {
                        document.getElementById(""IMG_RES"" + ResourceName).setAttribute(""src"", ""data: image / gif; base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7"");
                    }
                }
                dtInfo = object.dtInfo;
            }
        ");

            // The text is registered as a startup script, so StartTimer runs only after the page's
            // controls are already in the document.
            JS.Append(@"
            StartTimer();
                ");
            JS.Append(@"
            function ReloadPage() {
                location.reload();
                }
                ");
            JS.Append(@" </script>");
            return JS.ToString();
        }
    }
}
