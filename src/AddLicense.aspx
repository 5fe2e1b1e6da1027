<%@ Page Language="c#" Inherits="Welririx.Core.License.AddaLic" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html>
<body>
  <form runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server" />
    <wx:GroupBox id="GroupBox1" runat="server" />
    <wx:DropDownBox id="AgencyKey" runat="server" />
    <wx:EditBox id="LicName" runat="server" DataField="aLic.LicenseName" />
    <wx:DropDownBox id="LicType" runat="server" DataField="aLic.LicenseType">
      <wx:DropDownItem id="dropDownItem1" runat="server" Text="" Value="" />
      <wx:DropDownItem id="dropDownItem2" runat="server" Text="User" Value="User" />
      <wx:DropDownItem id="dropDownItem3" runat="server" Text="Server" Value="Server" />
    </wx:DropDownBox>
    <wx:EditBox id="LicNum" runat="server" />
    <wx:EditBox id="LicExpire" runat="server" DataType="Date" />
    <wx:Button id="button1" runat="server" Command="SaveLicense" />
    <wx:Button id="button2" runat="server" />
    <wx:Button id="button3" runat="server" />
    <wx:Button id="button4" runat="server" />
    <wx:Button id="Home" runat="server" Command="BackHome" />
  </form>
</body>
</html>
