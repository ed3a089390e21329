<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EHSTrainingList.aspx.cs" Inherits="APSWeb.EHSTrainingList" %>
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
            <asp:PlaceHolder ID="MainContent" runat="server" EnableViewState="false" />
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
