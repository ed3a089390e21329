<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="APSWeb.Login" %>
<!DOCTYPE html>
<html>
<head>
<asp:Literal ID="HeadContent" runat="server" />
<link href="css/aps.css" rel="stylesheet" />
<script src="js/vendor/modernizr.js"></script>
</head>
<body>
<asp:Literal ID="MainHeading" runat="server" />
<form id="form" runat="server">
    <div class="row">
        <div class="large-4 medium-6 small-12 large-centered medium-centered columns">
            <asp:Literal ID="LoginHeading" runat="server" />
            <div class="row">
                <asp:Literal ID="ltLoginName" runat="server" />
                <div class="large-6 medium-6 columns"><asp:TextBox ID="tbLoginName" runat="server" /></div>
            </div>
            <div class="row">
                <asp:Literal ID="ltPassword" runat="server" />
                <div class="large-6 medium-6 columns"><asp:TextBox ID="tbPassword" runat="server" /></div>
            </div>
            <aps:MySmall ID="loginFailed" runat="server" Text="" CssClass="hide" />
            <asp:LinkButton ID="loginBtn" runat="server" CssClass="button radius expand" />
        </div>
    </div>
</form>
<script src="js/vendor/jquery.js"></script>
<script src="js/foundation.min.js"></script>
<script src="js/jquery-ui.js"></script>
<script src="js/aps.js"></script>
</body>
</html>
