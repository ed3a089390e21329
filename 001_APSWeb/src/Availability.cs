using Foundation;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    /// <summary>
    /// Three levels of availability: required, optional and not shown. Visible (shown) is the
    /// value of optional, the default of the settings read with it.
    /// </summary>
    internal enum Availability { Mandatory, Voluntary, Hidden, Visible = Voluntary };

}
