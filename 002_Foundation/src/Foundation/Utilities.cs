/*
 * Builds the HTML list items of a pager into a Literal. It derives the page count and clamps the
 * current page. It then appends a previous arrow, the first page, up to two pages on each side of
 * the current one, the last page, ellipses where pages are skipped, and a next arrow. Each link
 * calls the client function moveToPage with the target page, hpId and buttonChangePageId, which
 * are inserted into the script without quotes. Label texts come from stringsGeneral, which must
 * contain General_Page and General_YouAreOnPage.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Foundation
{
    public class Utilities
    {
        /// <summary>
        /// Funkce pro vyskládání paginace
        /// </summary>
        /// <param name="currentPageNumber">Číslo aktuální stránky</param>
        /// <param name="recordsPerPage">Počet záznamů na stránku</param>
        /// <param name="totalRecords">Počet záznamů celkem</param>
        /// <param name="hpId">Hidden pole s id dané paginace</param>
        /// <param name="buttonChangePageId">id buttonu, který ztriggruje OnClick event</param>
        /// <param name="l">Literal sloužící pro výpis strany</param>
        /// <param name="stringsGeneral">Texty pro stránky</param>
        public static void DisplayPagination(ref int currentPageNumber, int recordsPerPage, int totalRecords, string hpId, string buttonChangePageId, Literal l, Dictionary<string, string> stringsGeneral)
        {
            // stranky
            int pages = totalRecords % recordsPerPage > 0 ? (totalRecords / recordsPerPage) + 1 : (totalRecords / recordsPerPage);

            // pokud je stranka mimo rozsah, tak switch na prvni
            if (currentPageNumber > pages || currentPageNumber < 1)
            {
                // The page count is a ceiling division: 45 records at 10 per page give 5 pages,
                // and a recordsPerPage of 0 throws DivideByZeroException. Out-of-range pages reset
                // to 1, and because the parameter is ref, the caller sees the corrected number.
                currentPageNumber = 1;
            }

            int pageShown = 0;

            // Clears output from any earlier call so the pager is rebuilt rather than appended to.
            l.Text = string.Empty;

            // tvorba paginace
            // prvni policka vlevo
            if (currentPageNumber == 1)
            {
                // On page 1 the previous arrow is plain text with no link.
                l.Text += $@"
                        <li class=""pagination-previous disabled"">{"<"} <span class=""show-for-sr"">{stringsGeneral["General_Page"]}</span></li>
                    ";
            }
            else
            {
                l.Text += $@"
                        <li class=""pagination-previous""><a onclick=""moveToPage({currentPageNumber - 1}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{"<"}"">{"<"} <span class=""show-for-sr"">{stringsGeneral["General_Page"]}</span></a></li>
                    ";
            }

            if (currentPageNumber == 1)
            {
                l.Text += $@"
                        <li class=""current""><span class=""show-for-sr"">{stringsGeneral["General_YouAreOnPage"]}</span> 1</li>
                    ";
            }
            else
            {
                l.Text += $@"
                        <li><a onclick=""moveToPage({1}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} 1"">1</a></li>
                    ";
            }

            // tecky kdyz je diva mezi prvni stranou
            if (currentPageNumber >= 5)
            {
                // From page 5 up, at least page 2 lies outside the window current-2..current, so a
                // gap marker is shown; on page 4 the window starts at 2 and there is no gap.
                l.Text += @"<li class=""ellipsis"" aria-hidden=""true""></li>";
            }

            // stranka o 2 mensi
            if (currentPageNumber >= 4)
            {
                pageShown = currentPageNumber - 2;
                l.Text += $@"<li><a onclick=""moveToPage({pageShown}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} {pageShown}"">{pageShown}</a></li>";
            }

            // stranka mensi o 1
            if (currentPageNumber >= 3)
            {
                pageShown = currentPageNumber - 1;
                l.Text += $@"<li><a onclick=""moveToPage({pageShown}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} {pageShown}"">{pageShown}</a></li>";
            }

            //  aktualni stranka
            if (currentPageNumber >= 2)
            {
                // Page 1 was already emitted as current by the earlier branch, so this runs only
                // from page 2 to avoid a duplicate.
                l.Text += $@"<li class=""current""><span class=""show-for-sr"">{stringsGeneral["General_YouAreOnPage"]}</span> {currentPageNumber}</li>";
            }

            // stranka o 1 vetsi
            if (pages - currentPageNumber >= 1)
            {
                pageShown = currentPageNumber + 1;
                l.Text += $@"<li><a onclick=""moveToPage({pageShown}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} {pageShown}"">{pageShown}</a></li>";
            }

            // stranka o 2 vetsi
            if (pages - currentPageNumber >= 2)
            {
                pageShown = currentPageNumber + 2;
                l.Text += $@"<li><a onclick=""moveToPage({pageShown}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} {pageShown}"">{pageShown}</a></li>";
            }

            // tecky kdyz je diva mezi poslední stranou
            if (pages - currentPageNumber >= 4)
            {
                // Mirrors the left side: 10 pages on page 6 render < 1 … 4 5 6 7 8 … 10 >, while
                // on page 7 the last page 10 follows 9 directly.
                l.Text += @"<li class=""ellipsis"" aria-hidden=""true""></li>";
            }

            // poslední strana
            if (pages - currentPageNumber >= 3)
            {
                // Shown only when it lies beyond current+2, so the last page is never listed
                // twice.
                l.Text += $@"<li><a onclick=""moveToPage({pages}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{stringsGeneral["General_Page"]} {pages}"">{pages}</a></li>";
            }

            // tlacitko dopredu
            if (currentPageNumber == pages)
            {
                // On the last page the next arrow is plain text with no link.
                l.Text += $@"
                        <li class=""pagination-next disabled"">{">"} <span class=""show-for-sr"">{stringsGeneral["General_Page"]}</span></li>
                    ";
            }
            else
            {
                l.Text += $@"
                        <li class=""pagination-next""><a onclick=""moveToPage({currentPageNumber + 1}, {hpId}, {buttonChangePageId})"" href=""#"" aria-label=""{">"}"">{">"} <span class=""show-for-sr"">{stringsGeneral["General_Page"]}</span></a></li>
                    ";
            }

            l.Text += @"
                ";
        }
    }
}
