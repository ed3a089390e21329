<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PresenceByAreaPrint.cs" Inherits="APSWeb.PresenceByAreaPrint" %>
<!DOCTYPE html>
<html>
<head>
<asp:Literal ID="HeadContent" runat="server" />
</head>
<body onload="window.print()">
<asp:PlaceHolder ID="MainContent" runat="server" />
</body>
</html>
