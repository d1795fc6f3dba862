<%@ Page Language="C#" AutoEventWireup="true" CodeFile="RiskProfileParameterPopUp.aspx.cs" Inherits="management_RiskProfileParameterPopUp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Profile Parameters</title>
    <script type="text/javascript">
        function $(id) { return document.getElementById(id); }
        // Shows the section of the chosen profile type and tells the server which one is saved.
        function VisibleProperty() {
            var type = $('ddlProfileType').value;
            $('tblRisk').style.display = type == '1' ? '' : 'none';
            $('tblDelivery').style.display = type == '2' ? '' : 'none';
            $('tblFund').style.display = type == '3' ? '' : 'none';
            $('hd1').value = type;
        }
        function HairCut() {
            $('txtFlatHaircut').disabled = $('ddlHaircutRates').value != '3';
            $('txtVarMarkup').disabled = $('ddlHaircutRates').value != '2';
        }
        function Checkchange() {
            $('txtHoldbackHaircut').disabled = !$('chkHoldbackStock').checked;
        }
        // Margin, holdback and pool deliveries go to a designated account; a change of choice
        // rebinds that list on the server.
        var outgoing;
        function Designated() {
            var value = $('ddlOutgoing').value;
            $('trDesignated').style.display = value == '3' || value == '4' || value == '5' ? '' : 'none';
            if (outgoing !== undefined && outgoing != value) $('btnDesigneted').click();
            outgoing = value;
        }
        function SignOff() {
            window.top.location.href = '../';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="hd1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
        <table>
            <tr><td>Profile type</td><td><asp:DropDownList ID="ddlProfileType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProfileType_SelectedIndexChanged"><asp:ListItem Value="1">Risk</asp:ListItem><asp:ListItem Value="2">Delivery</asp:ListItem><asp:ListItem Value="3">Fund</asp:ListItem></asp:DropDownList></td></tr>
            <tr><td>Profile code</td><td><asp:DropDownList ID="ddlProfileCode" runat="server" /></td></tr>
            <tr><td>Company</td><td><asp:DropDownList ID="ddlCompany" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlCompany_SelectedIndexChanged" /></td></tr>
            <tr><td>Segment</td><td><asp:DropDownList ID="ddlSegment" runat="server" /></td></tr>
            <tr><td>From date</td><td><dxe:ASPxDateEdit ID="FromDate" runat="server" /></td></tr>
        </table>
        </ContentTemplate></asp:UpdatePanel>
        <table id="tblRisk" style="display:none">
            <tr><td>Pending sales haircut (%)</td><td><asp:TextBox ID="txtPHairCut" runat="server" Text="0" /></td></tr>
            <tr><td>Pending purchases markup (%)</td><td><asp:TextBox ID="txtPPurchase" runat="server" Text="0" /></td></tr>
            <tr><td>Day-end exposure limit</td><td><asp:TextBox ID="txtDailyExpLimit" runat="server" Text="0" /></td></tr>
            <tr><td>Peak exposure limit</td><td><asp:TextBox ID="txtPeakLimit" runat="server" Text="0" /></td></tr>
            <tr><td>Obligation limit</td><td><asp:TextBox ID="txtDailyObgLimit" runat="server" Text="0" /></td></tr>
            <tr><td>Consider holdback stocks</td><td><asp:CheckBox ID="chkHoldbackStock" runat="server" /></td></tr>
            <tr><td>Consider holding (POA) as margin</td><td><asp:CheckBox ID="chkHoldingPOAMrgin" runat="server" /></td></tr>
            <tr><td>Applicable haircut rates</td><td><asp:DropDownList ID="ddlHaircutRates" runat="server"><asp:ListItem Value="1">Exchange VAR</asp:ListItem><asp:ListItem Value="2">VAR + Markup</asp:ListItem><asp:ListItem Value="3">Flat haircut</asp:ListItem></asp:DropDownList></td></tr>
            <tr><td>Flat haircut (%)</td><td><asp:TextBox ID="txtFlatHaircut" runat="server" Text="0" /></td></tr>
            <tr><td>VAR markup (%)</td><td><asp:TextBox ID="txtVarMarkup" runat="server" Text="0" /></td></tr>
            <tr><td>Holdback haircut (%)</td><td><asp:TextBox ID="txtHoldbackHaircut" runat="server" Text="0" /></td></tr>
            <tr><td>Unapproved haircut (%)</td><td><asp:TextBox ID="txtUnapprovedHaircut" runat="server" Text="0" /></td></tr>
            <tr><td>FDR haircut (%)</td><td><asp:TextBox ID="txtFDRHaircut" runat="server" Text="0" /></td></tr>
            <tr><td>Consider clear balance</td><td><asp:CheckBox ID="chkForClearBalance" runat="server" /></td></tr>
            <tr><td>Minimum cash deposit</td><td><asp:TextBox ID="txtminCashDepost" runat="server" Text="0" /></td></tr>
            <tr><td>Minimum cash component (%)</td><td><asp:TextBox ID="txtMinCashComponent" runat="server" Text="0" /></td></tr>
            <tr><td>Minimum balance for upload</td><td><asp:TextBox ID="txtMinBalanceUpload" runat="server" Text="0" /></td></tr>
            <tr><td>Exchange margin markup (%)</td><td><asp:TextBox ID="txtMarginMarkup" runat="server" Text="0" /></td></tr>
            <tr><td>Exposure margin rate (%)</td><td><asp:TextBox ID="txtMarginRate" runat="server" Text="0" /></td></tr>
            <tr><td>Permissible margin shortage</td><td><asp:TextBox ID="txtMarginShortage" runat="server" Text="0" /></td></tr>
            <tr><td>Margin shortage penalty (%)</td><td><asp:TextBox ID="txtMarginShortagePenalty" runat="server" Text="0" /></td></tr>
            <tr><td>Limit violation penalty</td><td><asp:TextBox ID="txtLimitViolation" runat="server" Text="0" /></td></tr>
            <tr><td>Interest on margin shortage (%)</td><td><asp:TextBox ID="txtInterestMargnShortg" runat="server" Text="0" /></td></tr>
            <tr><td>Default minimum upload</td><td><asp:TextBox ID="txtDefltMinUpload" runat="server" Text="0" /></td></tr>
            <tr><td>Top-up upload amount</td><td><asp:TextBox ID="txtTopUpuploadAmount" runat="server" Text="0" /></td></tr>
            <tr><td>Top-up upload criterion</td><td><asp:TextBox ID="txtTopupUploadCriterion" runat="server" Text="0" /></td></tr>
            <tr><td>Maximum collateral value</td><td><asp:TextBox ID="txtMaxCollVal" runat="server" Text="0" /></td></tr>
            <tr><td>Maximum upload value</td><td><asp:TextBox ID="txtMaxUploadVal" runat="server" Text="0" /></td></tr>
            <tr><td>Running debit balance amount</td><td><asp:TextBox ID="txtRunnDebitAmunt" runat="server" Text="0" /></td></tr>
            <tr><td>Running debit balance for (days)</td><td><asp:TextBox ID="txtRunningDay" runat="server" Text="0" /></td></tr>
            <tr><td>Upload formula</td><td><asp:TextBox ID="txtUploadFormula" runat="server" Text="" /></td></tr>
            <tr><td>Applicable margin in F&amp;O segment</td><td><asp:TextBox ID="txtApplmrgnFOSegment" runat="server" Text="" /></td></tr>
        </table>
        <table id="tblDelivery" style="display:none">
            <tr><td>Outgoing deliveries</td><td><asp:DropDownList ID="ddlOutgoing" runat="server"><asp:ListItem Value="1">Client's own account</asp:ListItem><asp:ListItem Value="2">Client's account after payment</asp:ListItem><asp:ListItem Value="3">Margin account</asp:ListItem><asp:ListItem Value="4">Holdback account</asp:ListItem><asp:ListItem Value="5">Pool account</asp:ListItem></asp:DropDownList></td></tr>
            <tr id="trDesignated"><td>Designated account</td><td><asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate><asp:DropDownList ID="ddlDesignatedAccount" runat="server" />
                <asp:Button ID="btnDesigneted" runat="server" Text="Designated accounts" OnClick="btnDesigneted_Click" style="display:none" /></ContentTemplate></asp:UpdatePanel></td></tr>
            <tr><td>Hold back entire deliveries</td><td><asp:CheckBox ID="chkHoldBackentire" runat="server" /></td></tr>
            <tr><td>Markup on debit balance (%)</td><td><asp:TextBox ID="txtMarkUpDebitBalance" runat="server" Text="0" /></td></tr>
            <tr><td>Auction debit rule</td><td><asp:DropDownList ID="ddlAucDebitRule" runat="server"><asp:ListItem Value="1">Auction rate</asp:ListItem><asp:ListItem Value="2">Closing rate + markup</asp:ListItem></asp:DropDownList></td></tr>
            <tr><td>Markup for auction debit (%)</td><td><asp:TextBox ID="txtMarkupAuctionDebit" runat="server" Text="0" /></td></tr>
            <tr><td>Short delivery penalty (%)</td><td><asp:TextBox ID="txtShortDeliveryPenalty" runat="server" Text="0" /></td></tr>
            <tr><td>No partial holdback</td><td><asp:CheckBox ID="chkNoPartialHoldback" runat="server" /></td></tr>
            <tr><td>Debit grace</td><td><dxe:ASPxTextBox ID="AspxDeliveryHoldback" runat="server" Text="0" /></td></tr>
            <tr><td>Exclude from auto holdback</td><td><asp:CheckBox ID="ChkExcludeAutoHldbk" runat="server" /></td></tr>
            <tr><td>Consider cash margin deposit</td><td><asp:CheckBox ID="ChkConsiderCashmarginDep" runat="server" /></td></tr>
            <tr><td>Deduct uncleared receipts</td><td><asp:CheckBox ID="ChkDeductedUnclearReceipts" runat="server" /></td></tr>
            <tr><td>Deduct uncleared receipts from margin deposit</td><td><asp:CheckBox ID="ChkDeductedUnclearReceiptsmrgnDep" runat="server" /></td></tr>
            <tr><td>Benefit of pending purchases</td><td><asp:CheckBox ID="ChkBenifitPendingPurchase" runat="server" /></td></tr>
            <tr><td>Add back pending sales</td><td><asp:CheckBox ID="ChkAddBackPendingSales" runat="server" /></td></tr>
            <tr><td>Benefit of margin stocks</td><td><asp:CheckBox ID="ChkGiveBenefitMrgnStocks" runat="server" /></td></tr>
            <tr><td>Consider applicable margin</td><td><asp:CheckBox ID="ChkCosiderAppMargn" runat="server" /></td></tr>
            <tr><td>Consider FDR balance</td><td><asp:CheckBox ID="ChkConsiderFdrBalance" runat="server" /></td></tr>
            <tr><td>Partial holdback</td><td><asp:CheckBox ID="ChkPartialHoldback" runat="server" /></td></tr>
            <tr><td>Consolidate balance across segments</td><td><asp:CheckBox ID="ChkConsolidateBalnAcrossSegments" runat="server" /></td></tr>
            <tr><td>Markup (%)</td><td><dxe:ASPxTextBox ID="AspxMarkUp" runat="server" Text="0" /></td></tr>
            <tr><td>Holdback minimum amount</td><td><dxe:ASPxTextBox ID="AspxDeliveryHoldbackMinAmnt" runat="server" Text="0" /></td></tr>
            <tr><td>Hold back petty amounts</td><td><asp:CheckBox ID="ChkPettyAmt" runat="server" /></td></tr>
            <tr><td>Petty amount</td><td><dxe:ASPxTextBox ID="txtPettyAmt" runat="server" Text="0" /></td></tr>
            <tr><td>Petty rate</td><td><dxe:ASPxTextBox ID="txtPettyRate" runat="server" Text="0" /></td></tr>
        </table>
        <table id="tblFund" style="display:none">
            <tr><td>Allow third party receipts</td><td><asp:CheckBox ID="chkTrirdPartyReceipt" runat="server" /></td></tr>
            <tr><td>Payout rule</td><td><asp:DropDownList ID="ddlPayoutRule" runat="server"><asp:ListItem Value="1">Entire credit balance</asp:ListItem><asp:ListItem Value="2">Above minimum credit balance</asp:ListItem></asp:DropDownList></td></tr>
            <tr><td>Payout mode</td><td><asp:DropDownList ID="ddlPayoutMode" runat="server"><asp:ListItem Value="1">Cheque</asp:ListItem><asp:ListItem Value="2">Electronic transfer</asp:ListItem></asp:DropDownList></td></tr>
            <tr><td>Minimum credit balance</td><td><asp:TextBox ID="txtMinCreditBalance" runat="server" Text="0" /></td></tr>
            <tr><td>Maximum debit balance</td><td><asp:TextBox ID="txtmaxDebitBalance" runat="server" Text="0" /></td></tr>
            <tr><td>Interest chargeable after (days)</td><td><asp:TextBox ID="txtInterestCharge" runat="server" Text="0" /></td></tr>
            <tr><td>Delayed payment interest (%)</td><td><asp:TextBox ID="txtDelayedPaymentInterest" runat="server" Text="0" /></td></tr>
            <tr><td>Cheque dishonour penalty</td><td><asp:TextBox ID="txtChequeDishonourPenalty" runat="server" Text="0" /></td></tr>
        </table>
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    </form>
</body>
</html>
