<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EditUser.aspx.cs" Inherits="APSWeb.EditUser" %>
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
            <ul class="tabs" data-tab>
                <li id="tab1Container" runat="server"><asp:Literal ID="tab1" runat="server" /></li>
                <li id="tab2Container" runat="server"><asp:Literal ID="tab2" runat="server" /></li>
                <li id="tab3Container" runat="server"><asp:Literal ID="tab3" runat="server" /></li>
            </ul>
            <div class="tabs-content">
            <div id="panel1" runat="server">
            <div class="row" id="familyRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phFamilyWithTooltip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltFamily" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbFamily" runat="server" />
                    <aps:MySmall ID="lblFamilyError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="maidenRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phMaidenWithTooltip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltMaiden" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbMaiden" runat="server" />
                    <aps:MySmall ID="lblMaidenError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="nameRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phNameWithTooltip" runat="server" />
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
                    <asp:PlaceHolder ID="phFotoWithTooltip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltFoto" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:Image ID="imgFoto" runat="server" Width="168" Height="216" />
                    <asp:FileUpload ID="fotoFileUpload" runat="server" CssClass="hide" accept="image/*" />
                    <div class="hide-for-small">
                    <ul class="button-group radius">
                        <li><a id="modifyButton1" runat="server" href="#" class="button tiny secondary"></a></li>
                        <li><asp:LinkButton ID="removeFotoButton1" runat="server" CssClass="button tiny secondary" /></li>
                        <li><asp:LinkButton ID="ipCamFotoButton1" runat="server" CssClass="button tiny secondary" /></li>
                    </ul>
                    </div>
                    <div class="show-for-small">
                    <ul class="button-group radius">
                        <li><a id="modifyButton2" runat="server" href="#" class="button tiny secondary"></a></li>
                        <li><asp:LinkButton ID="removeFotoButton2" runat="server" CssClass="button tiny secondary" /></li>
                        <li><asp:LinkButton ID="ipCamFotoButton2" runat="server" CssClass="button tiny secondary" /></li>
                    </ul>
                    </div>
                </div>
            </div>
            <div class="row" id="sexRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phSex" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltSex" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:DropDownList ID="ddlSex" runat="server" />
                </div>
            </div>
            <div class="row" id="titleRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phTitleWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltTitle" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbTitle" runat="server" />
                    <aps:MySmall ID="lblTitleError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="personalnumberRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPersonalNumberWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPersonalNumber" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbPersonalNumber" runat="server" />
                    <aps:MySmall ID="lblPersonalNumberError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="functionRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phFunctionWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltFunction" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbFunction" runat="server" />
                    <aps:MySmall ID="lblFunctionError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="workplaceRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phWorkplaceWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltWorkplace" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbWorkplace" runat="server" />
                    <aps:MySmall ID="lblWorkplaceError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="telephoneRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phTelephoneWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltTelephone" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbTelephone" runat="server" />
                    <aps:MySmall ID="lblTelephoneError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="mobileRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phMobileWithTooltip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltMobile" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbMobile" runat="server" />
                    <aps:MySmall ID="lblMobileError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="emailRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phEmailWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltEmail" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbEmail" runat="server" />
                    <aps:MySmall ID="lblEmailError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            <div class="row" id="noteRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phNoteWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltNote" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <textarea id="tbNote" runat="server" rows="4"></textarea>
                    <aps:MySmall ID="lblNoteError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>
            </div>
            <div id="panel2" runat="server">
            <div class="row" id="blockedRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phBlocked" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltBlocked" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <input type="checkbox" id="chbBlocked" runat="server" />
                    <label for="chbBlocked" id="lbChbBlockedValue" runat="server"></label>
                </div>
            </div>
            <div class="row" id="folderRightsRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phFolderRights" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltFolderRights" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <div id="folderRightsContainer" runat="server">
                        <input type="checkbox" id="chbFolderRights" runat="server" />
                        <label for="chbFolderRights" id="lbChbFolderRightsValue" runat="server"></label>
                    </div>
                    <asp:Literal ID="folderRightsMsg" runat="server" />
                </div>
            </div>
            <div class="row" id="credentialsRow" runat="server">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phCredentials" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltCredentials" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <div id="credentialsContainer" runat="server">
                        <input type="checkbox" id="chbCredentials" runat="server" />
                        <label for="chbCredentials" id="lbChbCredentialsValue" runat="server"></label>
                    </div>
                    <asp:Literal ID="credentialsMsg" runat="server" />
                </div>
            </div>
            <div class="row" id="sendCredentialsRow" runat="server">
                <div class="large-8 large-offset-4 medium-8 medium-offset-4 small-12 columns">
                    <asp:LinkButton ID="sendCredetialsButton" runat="server" CssClass="button tiny secondary radius" />
                </div>
            </div>
            <div class="row" id="createAndSendCredentialsRow" runat="server">
                <div class="large-8 large-offset-4 medium-8 medium-offset-4 small-12 columns">
                    <asp:LinkButton ID="createAndSendCredentialsButton" runat="server" CssClass="button tiny secondary radius" />
                </div>
            </div>
            </div>
            <div id="panel3" runat="server">
            <div class="row">
                <div class="large-8 medium-8 small-12 columns">
                    <asp:ListBox ID="lbPersonalDocuments" runat="server" SelectionMode="Single" Rows="5" />
                </div>
                <div class="large-4 medium-4 small-12 columns">
                    <ul class="button-group radius">
                        <li><asp:LinkButton ID="addDocumentButton" runat="server" CssClass="button tiny secondary" /></li>
                        <li><asp:LinkButton ID="modifyDocumentButton" runat="server" CssClass="button tiny secondary" /></li>
                        <li><asp:LinkButton ID="removeDocumentButton" runat="server" CssClass="button tiny secondary" /></li>
                    </ul>
                </div>
            </div>
            </div>
            </div>
            <div class="row">
                <ul class="button-group radius round text-center">
                    <li><asp:LinkButton ID="saveButton" runat="server" CssClass="button success" /></li>
                    <li><a id="deleteButton" runat="server" href="#" class="button alert" onclick="return ShowDialog('DeleteUserDlg');"></a></li>
                    <li><asp:LinkButton ID="cancelButton" runat="server" CssClass="button secondary" /></li>
                </ul>
            </div>
        </div>
    </div>
    <div id="DeleteUserDlg" runat="server" class="hide">
        <asp:Literal ID="DeleteUserDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="DeleteUserDlgButtonYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="DeleteUserDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="DeleteDocumentDlg" runat="server" class="hide">
        <asp:Literal ID="DeleteDocumentDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="DeleteDocumentDlgButtonYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="DeleteDocumentDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="EditDocumentDlg" runat="server" class="hide">
        <label><asp:Literal ID="EditDocumentDlgLiteralNumber" runat="server" />
            <asp:TextBox ID="EditDocumentDlgTbDocumentNumber" runat="server" />
        </label>
        <label><asp:Literal ID="EditDocumentDlgLiteralType" runat="server" />
            <asp:DropDownList ID="EditDocumentDlgDdlDocumentType" runat="server" />
        </label>
        <label><asp:Literal ID="EditDocumentDlgLiteralState" runat="server" />
            <asp:DropDownList ID="EditDocumentDlgDdlDocumentState" runat="server" />
        </label>
        <label><asp:Literal ID="EditDocumentDlgLiteralFirst" runat="server" />
            <asp:TextBox ID="EditDocumentDlgTbDocumentName" runat="server" />
        </label>
        <label><asp:Literal ID="EditDocumentDlgLiteralFamily" runat="server" />
            <asp:TextBox ID="EditDocumentDlgTbDocumentFamily" runat="server" />
        </label>
        <div class="text-center">
                <asp:Button ID="EditDocumentDlgButtonSave" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="EditDocumentDlgButtonCancel" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="UnsavedChangesDlg" runat="server" class="hide">
        <asp:Literal ID="UnsavedChangesDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="UnsavedChangesDlgButtonYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="UnsavedChangesDlgButtonNo" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="FileNotImageDlg" runat="server" class="hide">
        <asp:Literal ID="FileNotImageDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="FileNotImageDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="AuthenticationDataDlg" runat="server" class="hide">
        <asp:Literal ID="AuthenticationDataDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="AuthenticationDataDlgYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="AuthenticationDataDlgNo" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="CreateAndSendCredentialsDlg" runat="server" class="hide">
        <asp:Literal ID="CreateAndSendCredentialsDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="CreateAndSendCredentialsDlgYes" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="CreateAndSendCredentialsDlgNo" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="EmailInvalidDlg" runat="server" class="hide">
        <asp:Literal ID="EmailInvalidDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="EmailInvalidDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="SMTPInvalidDlg" runat="server" class="hide">
        <asp:Literal ID="SMTPInvalidDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="SMTPInvalidDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="AWPAddressEmptyDlg" runat="server" class="hide">
        <asp:Literal ID="AWPAddressEmptyDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="AWPAddressEmptyDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="MailErrorDlg" runat="server" class="hide">
        <asp:Literal ID="MailErrorDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="MailErrorDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="MailSentDlg" runat="server" class="hide">
        <asp:Literal ID="MailSentDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="MailSentDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="MailCreateAndSendSentDlg" runat="server" class="hide">
        <asp:Literal ID="MailCreateAndSendSentDlgLabel" runat="server" />
        <div class="text-center">
                <asp:Button ID="MailCreateAndSendSentDlgOK" runat="server" CssClass="button tiny radius" />
        </div>
    </div>
    <div id="CaptureFromIPCamDlg" runat="server" class="hide">
        <label><asp:Literal ID="CaptureFromIPCamDlgltIPCam" runat="server" />
            <asp:DropDownList ID="ddlCaptureFromIPCamDlgIPCam" runat="server" />
        </label>
        <div class="text-center">
                <asp:Button ID="CaptureFromIPCamDlgCapture" runat="server" CssClass="button tiny radius" />
                <asp:Button ID="CaptureFromIPCamDlgCancel" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <div id="CaptureErrorDlg" runat="server" class="hide">
        <asp:Literal ID="CaptureErrorDlgText" runat="server" />
        <div class="text-center">
                <asp:Button ID="CaptureErrorDlgOK" runat="server" CssClass="button tiny radius" OnClientClick="$(this).closest('.ui-dialog-content').dialog('close'); return false;" />
        </div>
    </div>
    <input type="hidden" id="hpRedirectAddress" runat="server" />
    <input type="hidden" id="hpActiveTab" runat="server" />
    <input type="hidden" id="hpValuesChanged" runat="server" />
    <input type="hidden" id="hpFamilyChanged" runat="server" />
    <input type="hidden" id="hpMaidenChanged" runat="server" />
    <input type="hidden" id="hpFirstChanged" runat="server" />
    <input type="hidden" id="hpFotoChanged" runat="server" />
    <input type="hidden" id="hpSexChanged" runat="server" />
    <input type="hidden" id="hpTitleChanged" runat="server" />
    <input type="hidden" id="hpPersonalNumberChanged" runat="server" />
    <input type="hidden" id="hpFunctionChanged" runat="server" />
    <input type="hidden" id="hpTelephoneChanged" runat="server" />
    <input type="hidden" id="hpWorkplaceChanged" runat="server" />
    <input type="hidden" id="hpMobileChanged" runat="server" />
    <input type="hidden" id="hpEmailChanged" runat="server" />
    <input type="hidden" id="hpNoteChanged" runat="server" />
    <input type="hidden" id="hpBlockedChanged" runat="server" />
    <input type="hidden" id="hpCredentialsChanged" runat="server" />
    <input type="hidden" id="hpFolderRightsChanged" runat="server" />
    <input type="hidden" id="hpShowCaptureErrorDlg" runat="server" />
    <input type="hidden" id="hpShowCaptureFromIPCamDlg" runat="server" />
    <input type="hidden" id="hpShowInvalidFileFormatDlg" runat="server" />
    <input type="hidden" id="hpShowDeleteDocumentDlg" runat="server" />
    <input type="hidden" id="hpShowEditDocumentDlg" runat="server" />
    <input type="hidden" id="hpShowAuthenticationDataDlg" runat="server" />
    <input type="hidden" id="hpShowEmailInvalidDlg" runat="server" />
    <input type="hidden" id="hpShowSMTPInvalidDlg" runat="server" />
    <input type="hidden" id="hpShowAWPAddressEmptyDlg" runat="server" />
    <input type="hidden" id="hpShowMailErrorDlg" runat="server" />
    <input type="hidden" id="hpShowMailSentDlg" runat="server" />
    <input type="hidden" id="hpShowCreateAndSendMailSentDlg" runat="server" />
    <input type="hidden" id="hpShowCreateAndSendAuth" runat="server" />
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
