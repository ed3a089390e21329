<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LTREditDrawResult.aspx.cs" Inherits="APSWeb.LTREditDrawResult" %>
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
<form id="formLTREditDrawResult" runat="server">
    <div class="row">
        <asp:Literal ID="SideNavBar" runat="server" />
        <div class="large-10 medium-10 columns">
            <asp:Literal ID="MainHeading" runat="server" />
            <div id="resultRow" runat="server" class="row">
                <div class="large-3 medium-4 small-12 columns">
                    <label class="hide-for-touch"><asp:PlaceHolder ID="phResultWithToolTip" runat="server" /></label>
                    <label class="show-for-touch"><asp:Literal ID="ltResult" runat="server" /></label>
                </div>
                <div class="large-9 medium-8 small-12 columns">
                    <asp:DropDownList ID="ddlResult" runat="server" />
                </div>
            </div>
            <div id="noteRow" runat="server" class="row">
                <div class="large-3 medium-4 small-12 columns">
                    <label class="hide-for-touch"><asp:PlaceHolder ID="phNoteWithToolTip" runat="server" /></label>
                    <label class="show-for-touch"><asp:Literal ID="ltNote" runat="server" /></label>
                </div>
                <div class="large-9 medium-8 small-12 columns">
                    <textarea id="tbNote" runat="server" rows="4"></textarea>
                    <aps:MySmall ID="lblNoteError" runat="server" Text="" CssClass="hide" />
                    <input type="hidden" id="hpNoteChanged" value="false" />
                </div>
            </div>
            <div class="row">
                <div class="small-12 columns">
                    <asp:LinkButton ID="saveButton" runat="server" CssClass="button radius" />
                    <asp:LinkButton ID="cancelButton" runat="server" CssClass="button secondary radius" />
                </div>
            </div>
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
