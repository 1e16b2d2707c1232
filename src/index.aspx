<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="index.aspx.cs" Inherits="MatchData.Index" %>
<!DOCTYPE html>
<html>
<head>
    <title>MatchData</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Literal ID="ltlEmail" runat="server" />
    </form>
</body>
</html>
