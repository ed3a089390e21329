/*
 * A server control that renders its Text inside a small element; Text is kept in ViewState, so a
 * value set in code persists across postbacks.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:MySmall runat=server></{0}:MySmall>")]
    public class MySmall : WebControl
    {
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string Text
        {
            get
            {
                String s = (String)ViewState["Text"];
                // Unset Text falls back to the control ID in brackets, e.g. ID lblNote renders
                // [lblNote].
                return ((s == null) ? "[" + this.ID + "]" : s);
            }

            set
            {
                ViewState["Text"] = value;
            }
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            output.Write(Text);
        }

        /// <summary>
        /// Replaces WebControl's default span outer tag with small.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Small;
            }
        }
    }
}
