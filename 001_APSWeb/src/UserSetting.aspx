<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UserSetting.aspx.cs" Inherits="APSWeb.UserSetting" %>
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

            <asp:Literal ID="SubHeadCurrentPassword" runat="server" />
            <div class="row">
                <div class="large-4 medium-4 small-12 columns">
                    <asp:PlaceHolder ID="phCurrentPasswordWithToolTip" runat="server" />
                    <asp:Literal ID="ltCurrentPassword" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbCurrentPassword" runat="server" TextMode="Password" />
                    <aps:MySmall ID="lblCurrentPasswordError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>

            <asp:Literal ID="SubHeadLoginName" runat="server" />
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phUserNameWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltUserName" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbLoginName" runat="server" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phRepeatUserNameWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltRepeatUserName" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbRetypeLoginName" runat="server" />
                    <aps:MySmall ID="lblRetypeLoginNameError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>

            <asp:Literal ID="SubHeadPassword" runat="server" />
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPasswordWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPassword" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phRetypePasswordWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltRetypePassword" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbRetypePassword" runat="server" TextMode="Password" />
                    <aps:MySmall ID="lblRetypePasswordError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>

            <asp:Literal ID="SubHeadPIN" runat="server" />
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phPINWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltPIN" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbPIN" runat="server" TextMode="Password" />
                </div>
            </div>
            <div class="row">
                <div class="large-4 medium-4 hide-for-small columns">
                    <asp:PlaceHolder ID="phRetypePINWithToolTip" runat="server" />
                </div>
                <div class="small-12 show-for-small columns">
                    <asp:Literal ID="ltRetypePIN" runat="server" />
                </div>
                <div class="large-8 medium-8 small-12 columns">
                    <asp:TextBox ID="tbRetypePIN" runat="server" TextMode="Password" />
                    <aps:MySmall ID="lblRetypePINError" runat="server" Text="" CssClass="hide" />
                </div>
            </div>

            <div class="row">
                <div class="large-4 medium-6 small-12 columns">
                    <asp:LinkButton ID="submitBtn" runat="server" CssClass="button radius expand" />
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
