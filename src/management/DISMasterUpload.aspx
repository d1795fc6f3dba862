<%@ Page Language="C#" AutoEventWireup="true" CodeFile="DISMasterUpload.aspx.cs" Inherits="Management_Export_DISMasterUpload" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DIS Master Upload</title>
    <script type="text/javascript" src="../js/ajaxlist.js"></script>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        var ajaxQuery = '';
        function height() {
            if (window.frameElement) window.frameElement.height = document.body.scrollHeight;
        }
        function checked(list, value) {
            return document.querySelector('#' + list + ' input[value="' + value + '"]').checked;
        }
        // Shows the client picker and the slip numbers that the choices call for.
        function PageLoad() {
            $('trClients').style.display = checked('rbUser', 'S') ? '' : 'none';
            $('trSlips').style.display = checked('rbSlip', 'S') ? '' : 'none';
            $('TxtSlipTo').style.display = checked('rbSliptype', 'R') ? '' : 'none';
        }
        function UserChoice() {
            PageLoad();
            if (checked('rbUser', 'S')) CallServer1('CallAjax-Client', '');
        }
        // The picked clients go back as "Clients~id;name,..." and return as their ids.
        function ClientsChosen() {
            var items = [];
            for (var o of $('lstClients').options) items.push(o.value + ';' + o.text);
            if (items.length) CallServer1('Clients~' + items.join(','), '');
        }
        function ReceiveSvrData(data) {
            var kind = data.split('~')[0], value = data.substring(kind.length + 1);
            if (kind == 'AjaxQuery') ajaxQuery = value;
            if (kind == 'Clients') $('HiddenField_Client').value = value;
        }
        // After a postback with "Selected" still chosen, the picker asks for its list query again.
        window.addEventListener('load', function () { if (checked('rbUser', 'S')) CallServer1('CallAjax-Client', ''); });
        function ShowExport() { $('trExport').style.display = ''; }
        function HideExport() { $('trExport').style.display = 'none'; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>Issue date from</td><td><dxe:ASPxDateEdit ID="dtIssueFrom" runat="server" /> to <dxe:ASPxDateEdit ID="dtIssueTo" runat="server" /></td></tr>
            <tr><td>Slip type</td><td>
                <dxe:ASPxComboBox ID="ComboSlipType" runat="server" SelectedIndex="0">
                    <Items>
                        <dxe:ListEditItem Text="All" Value="0" />
                        <dxe:ListEditItem Text="Market" Value="1" />
                        <dxe:ListEditItem Text="Off market" Value="2" />
                        <dxe:ListEditItem Text="Inter-depository" Value="3" />
                    </Items>
                </dxe:ASPxComboBox></td></tr>
            <tr><td>Clients</td><td>
                <asp:RadioButtonList ID="rbUser" runat="server" RepeatDirection="Horizontal" onclick="UserChoice()">
                    <asp:ListItem Value="A" Selected="True">All</asp:ListItem><asp:ListItem Value="S">Selected</asp:ListItem>
                </asp:RadioButtonList></td></tr>
            <tr id="trClients"><td>Find client</td><td>
                <asp:TextBox ID="txtSelection" runat="server" autocomplete="off" onkeyup="CallAjax(this, 'GenericAjaxList', event, ajaxQuery)" />
                <select id="lstClients" size="4"></select>
                <input type="button" value="Done" onclick="ClientsChosen()" />
                <asp:HiddenField ID="HiddenField_Client" runat="server" /></td></tr>
            <tr><td>Slips</td><td>
                <asp:RadioButtonList ID="rbSlip" runat="server" RepeatDirection="Horizontal" onclick="PageLoad()">
                    <asp:ListItem Value="A" Selected="True">All</asp:ListItem><asp:ListItem Value="S">Specific</asp:ListItem>
                </asp:RadioButtonList></td></tr>
            <tr id="trSlips"><td>Slip number</td><td>
                <asp:RadioButtonList ID="rbSliptype" runat="server" RepeatDirection="Horizontal" onclick="PageLoad()">
                    <asp:ListItem Value="S" Selected="True">Single</asp:ListItem><asp:ListItem Value="R">Range</asp:ListItem>
                </asp:RadioButtonList>
                <asp:TextBox ID="TxtSlipFrom" runat="server" /> <asp:TextBox ID="TxtSlipTo" runat="server" /></td></tr>
            <tr><td></td><td><asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" /></td></tr>
            <tr id="trExport" style="display:none"><td>Mode</td><td>
                <asp:DropDownList ID="ddlMode" runat="server"><asp:ListItem Value="C">Create</asp:ListItem><asp:ListItem Value="M">Modify</asp:ListItem></asp:DropDownList>
                <asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" /></td></tr>
        </table>
        <asp:GridView ID="GvShow" runat="server" EnableViewState="false" />
    </form>
</body>
</html>
