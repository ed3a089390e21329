<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GDPRConsent.aspx.cs" Inherits="APSWeb.GDPRConsent" %>
<!DOCTYPE html>
<html>
<head>
<asp:Literal ID="HeadContent" runat="server" />
<link href="css/aps.css" rel="stylesheet" />
<script src="js/vendor/modernizr.js"></script>
</head>
<body>
<form id="form" runat="server">
    <div class="row">
        <div class="large-12 columns">
            <asp:Literal ID="MainHeading" runat="server" />
            <asp:Literal ID="GDPRHeading" runat="server" />
            <div class="row">
                <div class="large-12 columns text-center">
                    <asp:Literal ID="ltMessage" runat="server" />
                </div>
            </div>
        </div>
    </div>
</form>
<script src="js/vendor/jquery.js"></script>
<script src="js/foundation.min.js"></script>
<script src="js/jquery-ui.js"></script>
<script src="js/aps.js"></script>
</body>
</html>
