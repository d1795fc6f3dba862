<%@ Page Language="C#" AutoEventWireup="true" CodeFile="GenerateQtrTransfers.aspx.cs" Inherits="management_GenerateQtrTransfers" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Generate Quarterly Transfers</title>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        function Page_Load() {
            FnGenerate(0);
        }
        // 0 nothing shown yet, 1 nothing to release, 2 a preview to generate, 4 posted.
        function FnGenerate(state) {
            $('trPreview').style.display = state == 2 ? '' : 'none';
            $('tdMessage').innerHTML = state == 1 ? 'Nothing to release for this date.' : state == 4 ? 'Transfers generated.' : '';
        }
        // The row id is "tr_id<n>&<colour>": a click marks the row, a second click restores its colour.
        function heightlight(id) {
            var row = $(id);
            row.style.backgroundColor = row.style.backgroundColor == 'yellow' ? id.split('&')[1] : 'yellow';
        }
        function SignOff() {
            window.top.location.href = '../';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <table>
            <tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtSettlementDate" runat="server" /></td></tr>
            <tr><td>Bank account</td><td><asp:DropDownList ID="DdlBankAc" runat="server" /></td></tr>
            <tr><td>Type</td><td>
                <asp:DropDownList ID="DdlType" runat="server">
                    <asp:ListItem Value="F">Funds</asp:ListItem><asp:ListItem Value="S">Stocks</asp:ListItem><asp:ListItem Value="I">Inter A/c Transfer (Year End)</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td></td><td><asp:Button ID="btnshow" runat="server" Text="Show" OnClick="btnshow_Click" /></td></tr>
            <tr><td colspan="2" id="tdMessage"></td></tr>
        </table>
        <table id="trPreview">
            <tr><td><asp:Button ID="btnGenerate1" runat="server" Text="Generate" OnClick="btnGenerate1_Click" />
                <asp:DropDownList ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged">
                    <asp:ListItem Value="">Export</asp:ListItem><asp:ListItem Value="E">Excel</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td><div id="DivHeader" runat="server"></div><div id="Divdisplay" runat="server"></div></td></tr>
            <tr><td><asp:Button ID="btnGenerate2" runat="server" Text="Generate" OnClick="btnGenerate2_Click" /></td></tr>
        </table>
    </form>
</body>
</html>
