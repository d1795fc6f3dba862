<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TransactionCharge.aspx.cs" Inherits="management_TransactionCharge" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Transaction Charges</title>
    <script type="text/javascript">
        function height() {
            if (window.frameElement) window.frameElement.height = document.body.scrollHeight;
        }
        function SignOff() {
            window.top.location.href = '../';
        }
        function Refresh() {
            grid.PerformCallback('Refresh');
        }
    </script>
</head>
<body onload="if (grid.cpEND == '2') height();">
    <form id="form1" runat="server">
        <input type="button" value="Refresh" onclick="Refresh()" />
        <asp:Button ID="btnSearchFilter" runat="server" Text="Search" OnClick="btnSearch" />
        Export:
        <dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged">
            <Items>
                <dxe:ListEditItem Text="PDF" Value="1" />
                <dxe:ListEditItem Text="XLS" Value="2" />
                <dxe:ListEditItem Text="RTF" Value="3" />
                <dxe:ListEditItem Text="CSV" Value="4" />
            </Items>
        </dxe:ASPxComboBox>
        <dxwgv:ASPxGridView ID="TransactionGrid" runat="server" ClientInstanceName="grid" KeyFieldName="TranCharge_ID"
            OnRowDeleting="TransactionGrid_RowDeleting" OnCommandButtonInitialize="TransactionGrid_CommandButtonInitialize"
            OnCustomCallback="TransactionGrid_CustomCallback" OnCustomJSProperties="TransactionGrid_CustomJSProperties">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="cmp_Name" Caption="Company" VisibleIndex="0" />
                <dxwgv:GridViewDataTextColumn FieldName="ddd" Caption="Segment" VisibleIndex="1" />
                <dxwgv:GridViewDataTextColumn FieldName="r" Caption="Charge Group" VisibleIndex="2" />
                <dxwgv:GridViewDataTextColumn FieldName="produtname" Caption="Product" VisibleIndex="3" />
                <dxwgv:GridViewDataTextColumn FieldName="assetname" Caption="Asset" VisibleIndex="4" />
                <dxwgv:GridViewDataTextColumn FieldName="TranCharge_Group" Caption="Group" VisibleIndex="5" />
                <dxwgv:GridViewDataTextColumn FieldName="TranCharge_PrdType" Caption="Product Type" VisibleIndex="6" />
                <dxwgv:GridViewDataTextColumn FieldName="TranCharge_Rate1" Caption="Rate" VisibleIndex="7" />
                <dxwgv:GridViewDataTextColumn FieldName="TranCharge_DateFrom" Caption="Date From" VisibleIndex="8" />
                <dxwgv:GridViewDataTextColumn FieldName="TranCharge_DateTo" Caption="Date To" VisibleIndex="9" />
                <dxwgv:GridViewCommandColumn VisibleIndex="10">
                    <DeleteButton Visible="True" />
                </dxwgv:GridViewCommandColumn>
            </Columns>
        </dxwgv:ASPxGridView>
        <dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="TransactionGrid" />
    </form>
</body>
</html>
