<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EditEHSContract.aspx.cs" Inherits="APSWeb.EditEHSContract" %>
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
                    <asp:PlaceHolder ID="phNameWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltName" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbName" runat="server" />
                    <aps:MySmall ID="lblNameError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPlaceWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPlace" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbPlace" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phStartDateWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltStartDate" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="dateStartPicker" runat="server" autocomplete="off" OnTextChanged="dateStartPicker_TextChanged" />
                    <aps:MySmall ID="lblStartDateError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phStopDateWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltStopDate" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="dateStopPicker" runat="server" autocomplete="off" OnTextChanged="dateStopPicker_TextChanged" />
                    <aps:MySmall ID="lblStopDateError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phRoute" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltRoute" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:DropDownList ID="ddlRoute" runat="server" />
                    <aps:MySmall ID="lblRouteError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phContractor" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltContractor" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:DropDownList ID="ddlContractor" runat="server" />
                    <aps:MySmall ID="lblContractorError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phActivity" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltActivity" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:ListBox ID="lbActivity" runat="server" SelectionMode="Single" Rows="3" />
                    <aps:MySmall ID="lblActivityError" runat="server" Text="" CssClass="hide" />
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addActivityButton" runat="server" CssClass="button small round secondary" /></li>
                        <li><asp:LinkButton ID="removeActivityButton" runat="server" CssClass="button small round secondary" /></li>
                    </ul>
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phMembers" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltMembers" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:ListBox ID="lbPersons" runat="server" SelectionMode="Single" Rows="5" />
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addPersonButton" runat="server" CssClass="button small round secondary" /></li>
                        <li><asp:LinkButton ID="modifyPersonButton" runat="server" CssClass="button small round secondary" /></li>
                        <li><asp:LinkButton ID="removePersonButton" runat="server" CssClass="button small round secondary" /></li>
                    </ul>
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phResponsiblePerson" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltResponsiblePerson" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:DropDownList ID="ddlResponsiblePerson" runat="server" />
                    <aps:MySmall ID="lblResponsiblePersonError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPlaces" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPlaces" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:ListBox ID="lbPlaces" runat="server" SelectionMode="Single" Rows="3" />
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addPlaceButton" runat="server" CssClass="button small round secondary" /></li>
                        <li><asp:LinkButton ID="removePlaceButton" runat="server" CssClass="button small round secondary" /></li>
                    </ul>
                </div>
            </div>
            <%-- attendant workplaces: both rows are hidden by the code when a default workplace is set (WebAWP_Con_DefaultWP) --%>
            <div class="row" id="workplaceHeaderRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phWorkplace" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltWorkplace" runat="server" />
                </div>
            </div>
            <div class="row" id="workplaceListRow" runat="server">
                <div class="large-8 large-offset-4 medium-8 medium-offset-4 small-12 columns">
                    <asp:ListBox ID="lbWorkplace" runat="server" SelectionMode="Single" Rows="3" />
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addWorkplaceButton" runat="server" CssClass="button small round secondary" /></li>
                        <li><asp:LinkButton ID="removeWorkplaceButton" runat="server" CssClass="button small round secondary" /></li>
                    </ul>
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
                    <li><a id="terminateButton" runat="server" href="#" class="button alert" onclick="return ShowDialog('TerminateDlg');"></a></li>
                    <%-- class, not CssClass: the code replaces Attributes["class"] to disable the link for a new visit --%>
                    <li><asp:LinkButton ID="mailLogButton" runat="server" class="button" /></li>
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
    <div id="TerminateDlg" runat="server" class="hide">
        <asp:Literal ID="TerminateDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="TerminateDlgButtonYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="TerminateDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="UnsavedChangesDlg" runat="server" class="hide">
        <asp:Literal ID="UnsavedChangesDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="UnsavedChangesDlgButtonYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="UnsavedChangesDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="SelectActivityDlg" runat="server" class="hide">
        <label><asp:Literal ID="ltSelectActivityDlg" runat="server" />
            <asp:DropDownList ID="ddlSelectActivityDlg" runat="server" />
        </label>
        <aps:MySmall ID="lblSelectActivityDlgActivityError" runat="server" Text="" CssClass="hide" />
        <div class="text-center">
            <asp:Button ID="SelectActivityDlgSave" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="SelectActivityDlgCancel" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="DeleteActivityDlg" runat="server" class="hide">
        <p><asp:Literal ID="ltDeleteActivity" runat="server" /></p>
        <div class="text-center">
            <asp:Button ID="DeleteActivityDlgYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="DeleteActivityDlgNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="NoMoreActivitiesDlg" runat="server" class="hide">
        <asp:Literal ID="NoMoreActivitiesDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="NoMoreActivitiesDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="AddPersonDlg" runat="server" class="hide">
        <label><asp:Literal ID="ltAddPersonDlgPerson" runat="server" />
            <asp:DropDownList ID="ddlAddPersonDlgPerson" runat="server" />
        </label>
        <aps:MySmall ID="lblAddPersonDlgPersonError" runat="server" Text="" CssClass="hide" />
        <label><asp:Literal ID="ltAddPersonDlgFrom" runat="server" />
            <asp:TextBox ID="tbAddPersonDlgFrom" runat="server" autocomplete="off" />
        </label>
        <aps:MySmall ID="lblAddPersonDlgFromError" runat="server" Text="" CssClass="hide" />
        <label><asp:Literal ID="ltAddPersonDlgTo" runat="server" />
            <asp:TextBox ID="tbAddPersonDlgTo" runat="server" autocomplete="off" />
        </label>
        <aps:MySmall ID="lblAddPersonDlgToError" runat="server" Text="" CssClass="hide" />
        <label><asp:Literal ID="ltAddPersonDlgNote" runat="server" />
            <asp:TextBox ID="tbAddPersonDlgNote" runat="server" />
        </label>
        <div class="text-center">
            <asp:Button ID="AddPersonDlgSave" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="AddPersonDlgCancel" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="DeletePersonDlg" runat="server" class="hide">
        <p><asp:Literal ID="ltDeletePersonDlg" runat="server" /></p>
        <div class="text-center">
            <asp:Button ID="DeletePersonDlgYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="DeletePersonDlgNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="SelectWorkplaceDlg" runat="server" class="hide">
        <label><asp:Literal ID="ltSelectWorkplaceDlg" runat="server" />
            <asp:DropDownList ID="ddlWorkplace" runat="server" />
        </label>
        <aps:MySmall ID="lblSelectWorkplaceDlgError" runat="server" Text="" CssClass="hide" />
        <div class="text-center">
            <asp:Button ID="SelectWorkplaceDlgSave" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="SelectWorkplaceDlgCancel" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="DeleteWorkplaceDlg" runat="server" class="hide">
        <p><asp:Literal ID="ltDeleteWorkplace" runat="server" /></p>
        <div class="text-center">
            <asp:Button ID="DeleteWorkplaceDlgYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="DeleteWorkplaceDlgNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="SelectPlaceDlg" runat="server" class="hide">
        <label><asp:Literal ID="ltSelectPlaceDlg" runat="server" />
            <asp:DropDownList ID="ddlSelectPlaceDlg" runat="server" />
        </label>
        <aps:MySmall ID="lblSelectPlaceDlgPlaceError" runat="server" Text="" CssClass="hide" />
        <div class="text-center">
            <asp:Button ID="SelectPlaceDlgSave" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="SelectPlaceDlgCancel" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="DeletePlaceDlg" runat="server" class="hide">
        <p><asp:Literal ID="ltDeletePlace" runat="server" /></p>
        <div class="text-center">
            <asp:Button ID="DeletePlaceDlgYes" runat="server" CssClass="button tiny radius" />
            <asp:Button ID="DeletePlaceDlgNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="NoMorePlacesDlg" runat="server" class="hide">
        <asp:Literal ID="NoMorePlacesDlgLabel" runat="server" />
        <div class="text-center">
            <asp:Button ID="NoMorePlacesDlgOK" runat="server" CssClass="button tiny radius" OnClick="NoMorePlacesDlgOK_Click" />
        </div>
    </div>
    <input type="hidden" id="hpRedirectAddress" runat="server" />
    <input type="hidden" id="hpValuesChanged" runat="server" />
    <input type="hidden" id="hpNoteChanged" runat="server" />
    <input type="hidden" id="hpNameChanged" runat="server" />
    <input type="hidden" id="hpPlaceChanged" runat="server" />
    <input type="hidden" id="hpDateStartChanged" runat="server" />
    <input type="hidden" id="hpDateStopChanged" runat="server" />
    <input type="hidden" id="hpRouteChanged" runat="server" />
    <input type="hidden" id="hpContractorChanged" runat="server" />
    <input type="hidden" id="hpResponsiblePersonChanged" runat="server" />
    <input type="hidden" id="hpShowDeleteDlg" runat="server" />
    <input type="hidden" id="hpShowTerminateDlg" runat="server" />
    <input type="hidden" id="hpShowDeletePersonDlg" runat="server" />
    <input type="hidden" id="hpShowAddPersonDlg" runat="server" />
    <input type="hidden" id="hpAddPersonSelectedPerson" runat="server" />
    <input type="hidden" id="hpShowSelectActivityDlg" runat="server" />
    <input type="hidden" id="hpShowDeleteActivityDlg" runat="server" />
    <input type="hidden" id="hpSelectActivityDlgSelectedActivity" runat="server" />
    <input type="hidden" id="hpShowSelectWorkplaceDlg" runat="server" />
    <input type="hidden" id="hpShowDeleteWorkplaceDlg" runat="server" />
    <input type="hidden" id="hpSelectWorkplaceDlgSelectedWorkplace" runat="server" />
    <input type="hidden" id="hpShowNoMoreActivitiesDlg" runat="server" />
    <input type="hidden" id="hpShowSelectPlaceDlg" runat="server" />
    <input type="hidden" id="hpShowSelectPlaceDlgSelectedPlace" runat="server" />
    <input type="hidden" id="hpShowDeletePlaceDlg" runat="server" />
    <input type="hidden" id="hpShowNoMorePlacesDlg" runat="server" />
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
