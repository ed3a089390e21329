<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EditEHSAppliedTraining.aspx.cs" Inherits="APSWeb.EditEHSAppliedTraining" %>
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
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPersonWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPerson" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:Literal ID="ltPersonData" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phTrainingWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltTraining" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:Literal ID="ltTrainingData" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phDateWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltDate" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="datepicker" runat="server" />
                    <aps:MySmall ID="lblDateError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phNoteWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltNote" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <textarea id="tbNote" runat="server" rows="4"></textarea>
                </div>
            </div>
            <div class="row">
                <ul class="button-group radius round text-center">
                    <li><asp:LinkButton ID="saveButton" runat="server" CssClass="button success" /></li>
                    <li><a id="deleteButton" runat="server" href="#" class="button alert" onclick="return ShowDialog('DeleteDlg');"></a></li>
                    <li><asp:LinkButton ID="cancelButton" runat="server" CssClass="button secondary" /></li>
                </ul>
            </div>
        </div>
    </div>
    <div id="DeleteDlg" runat="server" class="hide">
        <asp:Literal ID="DeleteDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="DeleteDlgButtonYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="DeleteDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="UnsavedChangesDlg" runat="server" class="hide">
        <asp:Literal ID="UnsavedChangesDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="UnsavedChangesDlgButtonYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="UnsavedChangesDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <input type="hidden" id="hpRedirectAddress" runat="server" />
    <input type="hidden" id="hpValuesChanged" runat="server" />
    <input type="hidden" id="hpNoteChanged" runat="server" />
    <input type="hidden" id="hpDateChanged" runat="server" />
    <input type="hidden" id="hpShowDeleteDlg" runat="server" />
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
