using APS.Translation.Core;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Foundation
{
    /// <summary>
    /// Shared HTML fragments and labels for Foundation pages. Values are inserted into the markup
    /// as given; only GetTopNavBar encodes LoggedUserData.
    /// </summary>
    public class CommonResources
    {
        /// <summary>
        /// Konstanty pro používání v kódu
        /// </summary>
        public const string GreenBackgroundColor = "#37AE48";
        public const string RedBackgroundColor = "#ED2839";
        /// <summary>
        /// In .NET format strings, "/" is the culture's date separator and ":" its time separator,
        /// so slashes appear only under a culture that uses them. HH is the 24-hour clock.
        /// </summary>
        public const string DATE_AND_TIME_FORMATTER = "yyyy/MM/dd HH:mm";

        /// <summary>
        /// Generická funkce, která vyskládá hlavičkou pro všechnu používanou ve Foundation
        /// </summary>
        /// <param name="Title">nazev stránky</param>
        /// <returns></returns>
        public static string GetHeadContent(string Title)
        {
            // Title goes into <title> and into the description meta without encoding, so callers
            // pass text that is already HTML-safe. Icons use absolute /img/ paths, while
            // stylesheets are relative to the page URL.
            return $@"
            <meta charset=""UTF-8"" content="""" />
            <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />

            <title>{Title}</title>

            <link rel=""shortcut icon"" href=""/img/favicon.ico"" />
            <link rel=""apple-touch-icon"" sizes=""57x57"" href=""/img/apple-touch-icon-57x57.png"" />
            <link rel=""apple-touch-icon"" sizes=""114x114"" href=""/img/apple-touch-icon-114x114.png"" />
            <link rel=""apple-touch-icon"" sizes=""72x72"" href=""/img/apple-touch-icon-72x72.png"" />
            <link rel=""apple-touch-icon"" sizes=""144x144"" href=""/img/apple-touch-icon-144x144.png"" />
            <link rel=""apple-touch-icon"" sizes=""60x60"" href=""/img/apple-touch-icon-60x60.png"" />
            <link rel=""apple-touch-icon"" sizes=""120x120"" href=""/img/apple-touch-icon-120x120.png"" />
            <link rel=""apple-touch-icon"" sizes=""76x76"" href=""/img/apple-touch-icon-76x76.png"" />
            <link rel=""apple-touch-icon"" sizes=""152x152"" href=""/img/apple-touch-icon-152x152.png"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-196x196.png"" sizes=""196x196""/>
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-160x160.png"" sizes=""160x160"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-96x96.png"" sizes=""96x96"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-16x16.png"" sizes=""16x16"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-32x32.png"" sizes=""32x32"" />
            <meta name=""msapplication-TileColor"" content=""#ffffff"" />
            <meta name=""msapplication-TileImage"" content=""/img/mstile-144x144.png"" />
            <meta name=""msapplication-config"" content=""/img/browserconfig.xml"" />

            <meta name=""description"" content=""{Title}"" />
            <meta name=""author"" content=""Example Company"" />
            <meta name=""copyright"" content=""Example Company (c) 2015 - 2023"" />

            <link href=""css/foundation.css"" rel=""stylesheet"" />
            <link href=""css/foundation-icons.css"" rel=""stylesheet"" />
            <link href=""css/jquery-ui.css"" rel=""stylesheet"" />
            ";
        }

        /// <summary>
        /// Generická funkce, která vyskládá hlavičkou pro tisk
        /// </summary>
        /// <param name="Title">název stránky</param>
        /// <returns></returns>
        public static string GetPrintHeadContent(string Title)
        {
            // Same head as GetHeadContent, except the only stylesheet is the print one.
            return $@"
            <meta charset=""UTF-8"" content="""" />
            <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />

            <title>{Title}</title>

            <link rel=""shortcut icon"" href=""/img/favicon.ico"" />
            <link rel=""apple-touch-icon"" sizes=""57x57"" href=""/img/apple-touch-icon-57x57.png"" />
            <link rel=""apple-touch-icon"" sizes=""114x114"" href=""/img/apple-touch-icon-114x114.png"" />
            <link rel=""apple-touch-icon"" sizes=""72x72"" href=""/img/apple-touch-icon-72x72.png"" />
            <link rel=""apple-touch-icon"" sizes=""144x144"" href=""/img/apple-touch-icon-144x144.png"" />
            <link rel=""apple-touch-icon"" sizes=""60x60"" href=""/img/apple-touch-icon-60x60.png"" />
            <link rel=""apple-touch-icon"" sizes=""120x120"" href=""/img/apple-touch-icon-120x120.png"" />
            <link rel=""apple-touch-icon"" sizes=""76x76"" href=""/img/apple-touch-icon-76x76.png"" />
            <link rel=""apple-touch-icon"" sizes=""152x152"" href=""/img/apple-touch-icon-152x152.png"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-196x196.png"" sizes=""196x196""/>
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-160x160.png"" sizes=""160x160"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-96x96.png"" sizes=""96x96"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-16x16.png"" sizes=""16x16"" />
            <link rel=""icon"" type=""image/png"" href=""/img/favicon-32x32.png"" sizes=""32x32"" />
            <meta name=""msapplication-TileColor"" content=""#ffffff"" />
            <meta name=""msapplication-TileImage"" content=""/img/mstile-144x144.png"" />
            <meta name=""msapplication-config"" content=""/img/browserconfig.xml"" />

            <meta name=""description"" content=""{Title}"" />
            <meta name=""author"" content=""Example Company"" />
            <meta name=""copyright"" content=""Example Company (c) 2015 - 2023"" />

            <link href=""css/PrintPresenceByArea.css"" rel=""stylesheet"" />
            ";
        }

        /// <summary>
        /// Název aplikace pro horní panel a titulek stránky: text "AppTitle" ze sekce General, "APS Web Panel" pokud se nezdaří přeložit z databáze
        /// </summary>
        /// <returns></returns>
        public static string ApplicationDisplayName()
        {
            // The fallback stays whenever reading the language, connecting or loading throws.
            // Cfg.DefaultLanguage inside the try also queries the database.
            string appName = "APS Web Panel";
            try
            {
                StringsContainer container = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);
                container.Load();
                appName = container.GetValue("AppTitle");
            }
            catch
            {
                //hodící se chyba v případě chyby databáze
            }

            return appName;
        }

        /// <summary>
        /// generická funkce, která vyskládá nadpis zarovnaný vlevo
        /// </summary>
        /// <param name="headingText">text nadpisu</param>
        /// <param name="headingLevel">velikost h tagu s nadpisy</param>
        /// <returns></returns>
        public static string GetHeading(string headingText, int headingLevel)
        {
            // Left-aligned form of the three-argument overload.
            return GetHeading(headingText, headingLevel, false);
        }

        /// <summary>
        /// generická funkce, která vyskládá nadpis
        /// </summary>
        /// <param name="headingText">text nadpisu</param>
        /// <param name="headingSize">velikost h tagu s nadpisy</param>
        /// <param name="center">centrovat znění</param>
        /// <returns></returns>
        public static string GetHeading(string headingText, int headingSize, bool center)
        {
            // headingSize is not checked, so 3 gives <h3>...</h3>. Centering adds the text-center
            // class to the column.
            return $@"                
            <div class=""row"">
                <div class=""large-12 medium-12 small-12 columns{(center ? " text-center" : string.Empty)}"">
                    <h{headingSize}>{headingText}</h{headingSize}>
                </div>
            </div>
            ";
        }

        /// <summary>
        /// generická funkce, která vyskládá nadpis
        /// </summary>
        /// <param name="headingText">text nadpisu</param>
        /// <param name="headingSize">velikost h tagu s nadpisy</param>
        /// <param name="center">centrovat znění</param>
        /// <param name="bold">nastavení boldu</param>
        /// <returns></returns>
        public static string GetHeading(string headingText, int headingSize, bool center, bool bold)
        {
            // Bold is applied as an inline style on the heading element, not as a class.
            return $@"                
            <div class=""row"">
                <div class=""large-12 medium-12 small-12 columns{(center ? " text-center" : string.Empty)}"">
                    <h{headingSize}{(bold ? " style=\"font-weight: bold;\"" : string.Empty)}>{headingText}</h{headingSize}>
                </div>
            </div>
            ";
        }

        /// <summary>
        /// uniletá funkce pro label s tooltipem
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="tooltip">tooltip</param>
        /// <returns></returns>
        public static Label GetLabelWithTooltip(string text, string tooltip)
        {
            Label l = new Label() { Text = text, ToolTip = tooltip };
            // data-tooltip, aria-haspopup and the has-tip class are what the Foundation tooltip
            // plugin looks for. disable_for_touch turns the tooltip off on touch devices.
            l.Attributes.Add("data-tooltip", string.Empty);
            l.Attributes.Add("aria-haspopup", "true");
            l.Attributes.Add("data-options", "disable_for_touch:true");
            l.CssClass = "has-tip";

            return l;
        }

        /// <summary>
        /// uniletá funkce pro leví texty
        /// </summary>
        /// <param name="HeadingText"></param>
        /// <returns></returns>
        public static string GetLeftHeading(string HeadingText)
        {
            // The text is emitted twice: right-aligned for larger screens and left-aligned for
            // small ones. The visibility classes show only one at a time.
            return $@"
                <div class=""large-6 medium-6 columns"">
                    <h6 class=""right hide-for-small forinput"">
                        {HeadingText}
                    </h6>
                    <h6 class=""left show-for-small"">
                        {HeadingText}
                    </h6>
                </div>
                ";
        }

        /// <summary>
        /// Funkce, která vyskládá mobilní verzi navigace
        /// </summary>
        /// <param name="menuItems">kolekce definovaných stránek v menu</param> 
        /// <param name="optionsString">text do labelu</param>
        /// <returns></returns>
        public static string GetMobileNavBar(List<MenuItem> menuItems, string optionsString)
        {
            // The default is without change checking, which gives plain href links.
            return GetMobileNavBar(menuItems, optionsString, false);
        }

        /// <summary>
        /// Funkce, která vyskládá mobilní verzi navigace
        /// </summary>
        /// <param name="menuItems">kolekce definovaných stránek v menu</param> 
        /// <param name="optionsString">text do labelu</param>
        /// <param name="CheckValueChangeLeave">parametr pro zjištění změny na stránce</param>
        /// <returns></returns>
        public static string GetMobileNavBar(List<MenuItem> menuItems, string optionsString, bool CheckValueChangeLeave)
        {
            // These templates are used with string.Format, so any literal brace added to them must
            // be doubled.
            string navElementFormat = @"
                <ul class=""off-canvas-list"">
                    <li><a href=""{0}"">{1}</a></li>
                </ul>
            ";

            // Link is placed inside a single-quoted JavaScript string, so it must not contain an
            // apostrophe.
            string navElementFormatCheck = @"
                <ul class=""off-canvas-list"">
                    <li><a onclick =""RedirectIfNotChanged('{0}')"">{1}</a></li>
                </ul>
            ";

            string navElements = string.Empty;
            // Items keep their list order. An empty or fully filtered list gives an empty aside.
            foreach (MenuItem item in menuItems)
            {
                if (item.UseInMobileMenu)
                {
                    navElements += string.Format(CheckValueChangeLeave ? navElementFormatCheck : navElementFormat, item.Link, item.MobileName);
                }
            }

            return $@"
            <!-- start of mobile off-canvas navbar -->
            <aside class=""left-off-canvas-menu"">
                {navElements}
            </aside>
            <nav class=""tab-bar show-for-small"">
                <a class=""left-off-canvas-toggle menu-icon"">
                    <span>{optionsString}</span>
                </a>
            </nav>
            <!-- end of mobile off-canvas navbar -->
            ";
        }

        /// <summary>
        /// Funkce, která vyskládá horní část navigace
        /// </summary>
        /// <param name="LoggedUserData">název uživatele</param>
        /// <param name="SignOutLabel">label odhlášení</param>
        /// <param name="AppName">název aplikace</param>
        /// <returns></returns>
        public static string GetTopNavBar(string LoggedUserData, string SignOutLabel, string AppName)
        {
            return GetTopNavBar(LoggedUserData, SignOutLabel, AppName, false);
        }

        /// <summary>
        /// Funkce, která vyskládá horní část navigace
        /// </summary>
        /// <param name="LoggedUserData">název uživatele</param>
        /// <param name="SignOutLabel">label odhlášení</param>
        /// <param name="AppName">název aplikace</param>
        /// <param name="CheckValueChangeLeave">parametr pro zjištění změny na stránce</param>
        /// <returns></returns>
        public static string GetTopNavBar(string LoggedUserData, string SignOutLabel, string AppName, bool CheckValueChangeLeave)
        {
            // With change checking, the logout link has no href and navigates only through
            // RedirectIfNotChanged.
            return $@"
            <!-- start of PC top navbar/infobar -->
            <div class=""row"">
                <div class=""large-12 medium-12 columns"">
                    <div class=""contain-to-grid"">
                        <nav class=""top-bar hide-for-small"" data-topbar>
                            <ul class=""title-area"">
                                <li class=""name"">
                                    <h1><a style=""cursor: default;"">{AppName}</a></h1>
                                </li>
                            </ul>
                            <section class=""top-bar-section"">
                                <ul class=""left"">
                                    <li class=""divider""></li>
                                    <li>
                                        <a style=""background:#4682B4; cursor: default;"">{HttpUtility.HtmlEncode(LoggedUserData)}</a>
                                    </li>
                                </ul>
                                <ul class=""right"">
                                    <li class=""divider""></li>
                                    <li>
                                        <a {(CheckValueChangeLeave ? "onclick=\"RedirectIfNotChanged('logout.aspx')\"" : "href = \"logout.aspx\"" )}>{SignOutLabel}</a>
                                    </li>
                                </ul>
                            </section>
                        </nav>
                    </div>
                </div>
            </div>
            <!-- end of PC top navbar/infobar -->
            ";
        }

        /// <summary>
        /// Funkce, která vyskládá levou část navigace
        /// </summary>
        /// <param name="menuItems">kolekce definovaných stránek v menu</param>
        /// <returns></returns>
        public static string GetSideNavBar(List<MenuItem> menuItems)
        {
            return GetSideNavBar(menuItems, false);
        }

        /// <summary>
        /// Funkce, která vyskládá levou část navigace
        /// </summary>
        /// <param name="menuItems">kolekce definovaných stránek v menu</param>
        /// <param name="CheckValueChangeLeave">parametr pro zjištění změny na stránce</param>
        /// <returns></returns>
        public static string GetSideNavBar(List<MenuItem> menuItems, bool CheckValueChangeLeave)
        {
            // {0} is the link, {1} the icon CSS classes and {2} the label. Each item gets its own
            // icon-bar block.
            string navElementFormat = @"
                <div class=""icon-bar six-up vertical hide-for-small"" role=""navigation"">
                    <a class=""item"" role=""button"" tabindex=""0"" aria-label=""Info"" href=""{0}"">
                        <i class=""{1}""></i>
                        <label>{2}</label>
                    </a>
                </div>
            ";

            string navElementFormatCheck = @"
                <div class=""icon-bar six-up vertical hide-for-small"" role=""navigation"">
                    <a class=""item"" role=""button"" tabindex=""0"" aria-label=""Info"" onclick =""RedirectIfNotChanged('{0}')"">
                        <i class=""{1}""></i>
                        <label>{2}</label>
                    </a>
                </div>
            ";

            string navElements = string.Empty;
            foreach (MenuItem item in menuItems)
            {
                if (item.UseInLeftMenu)
                {
                    navElements += string.Format(CheckValueChangeLeave ? navElementFormatCheck : navElementFormat, item.Link, item.IconRef, item.LeftName);
                }
            }

            return $@"
            <!-- start of PC side icon navbar -->
            <div class=""large-2 medium-2 columns"">
                {navElements}
            </div>
            <!-- end of PC side icon navbar -->
            ";
        }

        /// <summary>
        /// Funkce, která načte odpovídající popisek pro levý a horní panel navigace
        /// </summary>
        /// <param name="appName">Aplikace ve které se nachází, v mezinárodním formátu (WEB)</param>
        /// <param name="frmName">Span či objekt na adekvátní stránce (Translate)</param>
        /// <returns>přeložený popisek, nebo "Options", pokud se nezdaří přeložit z databáze</returns>
        public static string OptionsString(string appName, string frmName)
        {
            // This fallback is returned when loading the translation throws.
            string optionsString = "Options";
            try
            {
                StringsContainer container = new StringsContainer(appName, frmName, Cfg.DefaultLanguage, Cfg.APSConnectionString);
                container.Load();
                optionsString = container.GetValue("Options");
            }
            catch
            {
                //hodící se chyba v případě chyby databáze
            }

            return optionsString;
        }
    }
}
