<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EditFolderCompanyData.aspx.cs" Inherits="APSWeb.EditFolderCompanyData" %>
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
                    <asp:PlaceHolder ID="phFolderName" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltFolderName" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbFolderName" runat="server" />
                    <aps:MySmall ID="lblFolderNameError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="activitiesRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phActivity" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltActivity" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:ListBox ID="lbActivity" runat="server" SelectionMode="Single" />
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addActivityButton" runat="server" CssClass="button tiny secondary" /></li>
                        <li><asp:LinkButton ID="removeActivityButton" runat="server" CssClass="button tiny secondary" /></li>
                    </ul>
                </div>
            </div>
            <asp:Literal ID="headingCompanyData" runat="server" />
            <div class="row" id="companyCheckboxRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phCompanyFlag" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltCompanyFlag" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <input type="checkbox" id="chbCompanyFlag" runat="server" />
                    <label for="chbCompanyFlag" id="lbChbCompanyFlagValue" runat="server"></label>
                </div>
            </div>
            <div class="row" id="companyNameRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phNameWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltName" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbName" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phBranchWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltBranch" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbBranch" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phFieldWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltField" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbField" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phIDWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltID" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbID" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phVATWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltVAT" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbVAT" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phCountryWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltCountry" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbCountry" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phCityWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltCity" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbCity" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phStreetWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltStreet" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbStreet" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPostalWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPostal" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbPostal" runat="server" />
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
                    <li><asp:LinkButton ID="cancelButton" runat="server" CssClass="button secondary" /></li>
                </ul>
            </div>
        </div>
    </div>
        <div id="UnsavedChangesDlg" runat="server" class="hide">
            <asp:Literal ID="UnsavedChangesDlgLabel" runat="server" />
            <div class="text-center">
                <asp:Button ID="UnsavedChangesDlgButtonYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="UnsavedChangesDlgButtonNo" runat="server" CssClass="button tiny radius" />
            </div>
        </div>
        <div id="NoMoreActivitiesDlg" runat="server" class="hide">
            <asp:Literal ID="NoMoreActivitiesDlgLabel" runat="server" />
            <div class="text-center">
                <asp:Button ID="NoMoreActivitiesDlgOK" runat="server" CssClass="button tiny radius" />
            </div>
        </div>
        <div id="NoRightToRemoveActivityDlg" runat="server" class="hide">
            <asp:Literal ID="NoRightToRemoveActivityDlgLabel" runat="server" />
            <div class="text-center">
                <asp:Button ID="NoRightToRemoveActivityDlgOK" runat="server" CssClass="button tiny radius" />
            </div>
        </div>
        <div id="DeleteActivityDlg" runat="server" class="hide">
            <p><asp:Literal ID="ltDeleteActivity" runat="server" /></p>
            <div class="text-center">
                <asp:Button ID="DeleteActivityDlgYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="DeleteActivityDlgNo" runat="server" CssClass="button tiny radius" />
            </div>
        </div>
        <div id="SelectActivityDlg" runat="server" class="hide">
            <asp:Literal ID="ltSelectActivityDlg" runat="server" />
            <asp:DropDownList ID="ddlSelectActivityDlg" runat="server" />
            <aps:MySmall ID="lblSelectActivityDlgActivityError" runat="server" Text="" CssClass="hide" />
            <div class="text-center">
                <asp:Button ID="SelectActivityDlgSave" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="SelectActivityDlgCancel" runat="server" CssClass="button tiny radius" />
            </div>
        </div>
    <input type="hidden" id="hpRedirectAddress" runat="server" />
    <input type="hidden" id="hpValuesChanged" runat="server" />
    <input type="hidden" id="hpShowSelectActivityDlg" runat="server" />
    <input type="hidden" id="hpSelectActivityDlgSelectedActivity" runat="server" />
    <input type="hidden" id="hpShowDeleteActivityDlg" runat="server" />
    <input type="hidden" id="hpShowNoRightToRemoveActivityDlg" runat="server" />
    <input type="hidden" id="hpShowNoMoreActivitiesDlg" runat="server" />
    <input type="hidden" id="hpFolderNameChanged" />
    <input type="hidden" id="hpCompanyFlagChanged" />
    <input type="hidden" id="hpNameChanged" />
    <input type="hidden" id="hpBranchChanged" />
    <input type="hidden" id="hpFieldChanged" />
    <input type="hidden" id="hpIDChanged" />
    <input type="hidden" id="hpVATChanged" />
    <input type="hidden" id="hpCountryChanged" />
    <input type="hidden" id="hpCityChanged" />
    <input type="hidden" id="hpStreetChanged" />
    <input type="hidden" id="hpPostalChanged" />
    <input type="hidden" id="hpNoteChanged" />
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
