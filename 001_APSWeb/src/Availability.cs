using Foundation;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    /// <summary>
    /// Three levels of availability: required, optional and not shown.
    /// </summary>
    internal enum Availability { Mandatory, Voluntary, Hidden };

}
