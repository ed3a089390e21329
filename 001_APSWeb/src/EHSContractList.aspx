<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EHSContractList.aspx.cs" Inherits="APSWeb.EHSContractList" %>
<!DOCTYPE html>
<html>
<head>
<asp:Literal ID="HeadContent" runat="server" />
<link href="css/aps.css" rel="stylesheet" />
<script src="js/vendor/modernizr.js"></script>
</head>
<body>
<div class="off-canvas-wrap" data-offcanvas>
<div class="inner-wrap">
<asp:Literal ID="MobileNavbar" runat="server" />
<asp:Literal ID="TopNavBar" runat="server" />
<form id="form" runat="server">
    <div class="row">
        <asp:Literal ID="SideNavBar" runat="server" />
        <div class="large-10 medium-10 columns">
            <asp:Literal ID="MainHeading" runat="server" />
            <%-- column headings (sort on click) with the filter of each column below them; hidden by the code when there is no visit --%>
            <div id="filterRow" runat="server">
                <div class="row">
                    <div class="large-2 medium-4 small-6 columns">
                        <h5><asp:LinkButton ID="fromButton" runat="server" CssClass="LinkInH5" OnClick="fromButton_Click" /></h5>
                        <asp:TextBox ID="tbFrom" runat="server" />
                    </div>
                    <div class="large-2 medium-4 small-6 columns">
                        <h5><asp:LinkButton ID="toButton" runat="server" CssClass="LinkInH5" OnClick="toButton_Click" /></h5>
                        <asp:TextBox ID="tbTo" runat="server" />
                    </div>
                    <div class="large-2 medium-4 small-12 columns">
                        <h5><asp:LinkButton ID="companyNameButton" runat="server" CssClass="LinkInH5" OnClick="companyNameButton_Click" /></h5>
                        <asp:DropDownList ID="ddlCompanyName" runat="server" />
                    </div>
                    <div class="large-2 medium-4 small-12 columns">
                        <h5><asp:LinkButton ID="contractNameButton" runat="server" CssClass="LinkInH5" OnClick="contractNameButton_Click" /></h5>
                    </div>
                    <div class="large-2 medium-4 small-12 columns">
                        <h5><asp:LinkButton ID="statusButton" runat="server" CssClass="LinkInH5" OnClick="statusButton_Click" /></h5>
                        <asp:DropDownList ID="ddlStatus" runat="server" />
                    </div>
                    <div class="large-2 medium-4 small-12 columns">
                        <h5><asp:LinkButton ID="usersButton" runat="server" CssClass="LinkInH5" OnClick="usersButton_Click" /></h5>
                        <%-- the filter is cleared by buttonCancel; no text of the page names it, so it shows an icon --%>
                        <div class="row collapse">
                            <div class="small-9 columns"><asp:Button ID="buttonApply" runat="server" CssClass="button postfix" OnClick="buttonApply_Click" /></div>
                            <div class="small-3 columns"><asp:LinkButton ID="buttonCancel" runat="server" CssClass="button postfix secondary" OnClick="buttonCancel_Click"><i class="fi-x"></i></asp:LinkButton></div>
                        </div>
                    </div>
                </div>
            </div>
            <asp:PlaceHolder ID="MainContent" runat="server" />
            <div class="row">
                <ul class="button-group radius round text-center">
                    <li><asp:LinkButton ID="newButton" runat="server" CssClass="button success" /></li>
                </ul>
            </div>
            <input type="hidden" id="hpRDTDone" runat="server" />
            <input type="hidden" id="hpRDTPrev" runat="server" />
            <input type="hidden" id="hpRDTNext" runat="server" />
            <input type="hidden" id="hpRDTToday" runat="server" />
            <input type="hidden" id="hpRDTJanuary" runat="server" />
            <input type="hidden" id="hpRDTFebruary" runat="server" />
            <input type="hidden" id="hpRDTMarch" runat="server" />
            <input type="hidden" id="hpRDTApril" runat="server" />
            <input type="hidden" id="hpRDTMay" runat="server" />
            <input type="hidden" id="hpRDTJune" runat="server" />
            <input type="hidden" id="hpRDTJuly" runat="server" />
            <input type="hidden" id="hpRDTAugust" runat="server" />
            <input type="hidden" id="hpRDTSeptember" runat="server" />
            <input type="hidden" id="hpRDTOctober" runat="server" />
            <input type="hidden" id="hpRDTNovember" runat="server" />
            <input type="hidden" id="hpRDTDecember" runat="server" />
            <input type="hidden" id="hpRDTJan_3l" runat="server" />
            <input type="hidden" id="hpRDTFeb_3l" runat="server" />
            <input type="hidden" id="hpRDTMar_3l" runat="server" />
            <input type="hidden" id="hpRDTApr_3l" runat="server" />
            <input type="hidden" id="hpRDTMay_3l" runat="server" />
            <input type="hidden" id="hpRDTJun_3l" runat="server" />
            <input type="hidden" id="hpRDTJul_3l" runat="server" />
            <input type="hidden" id="hpRDTAug_3l" runat="server" />
            <input type="hidden" id="hpRDTSep_3l" runat="server" />
            <input type="hidden" id="hpRDTOct_3l" runat="server" />
            <input type="hidden" id="hpRDTNov_3l" runat="server" />
            <input type="hidden" id="hpRDTDec_3l" runat="server" />
            <input type="hidden" id="hpRDTSunday" runat="server" />
            <input type="hidden" id="hpRDTMonday" runat="server" />
            <input type="hidden" id="hpRDTTuesday" runat="server" />
            <input type="hidden" id="hpRDTWednesday" runat="server" />
            <input type="hidden" id="hpRDTThursday" runat="server" />
            <input type="hidden" id="hpRDTFriday" runat="server" />
            <input type="hidden" id="hpRDTSaturday" runat="server" />
            <input type="hidden" id="hpRDTSun_3l" runat="server" />
            <input type="hidden" id="hpRDTMon_3l" runat="server" />
            <input type="hidden" id="hpRDTTue_3l" runat="server" />
            <input type="hidden" id="hpRDTWed_3l" runat="server" />
            <input type="hidden" id="hpRDTThu_3l" runat="server" />
            <input type="hidden" id="hpRDTFri_3l" runat="server" />
            <input type="hidden" id="hpRDTSat_3l" runat="server" />
            <input type="hidden" id="hpRDTSu_2l" runat="server" />
            <input type="hidden" id="hpRDTMo_2l" runat="server" />
            <input type="hidden" id="hpRDTTu_2l" runat="server" />
            <input type="hidden" id="hpRDTWe_2l" runat="server" />
            <input type="hidden" id="hpRDTTh_2l" runat="server" />
            <input type="hidden" id="hpRDTFr_2l" runat="server" />
            <input type="hidden" id="hpRDTSa_2l" runat="server" />
            <input type="hidden" id="hpRDTWeek_2l" runat="server" />
        </div>
    </div>
</form>
<a class="exit-off-canvas"></a>
</div>
</div>
<script src="js/vendor/jquery.js"></script>
<script src="js/foundation.min.js"></script>
<script src="js/jquery-ui.js"></script>
<script src="js/aps.js"></script>
</body>
</html>
