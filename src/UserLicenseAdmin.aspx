<%@ Page Language="c#" Inherits="Welririx.Core.License.UserLicAdmin" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html>
<body>
  <form runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server" />
    <wx:Splitter id="Splitter1" runat="server" />
    <wx:Tree id="LicTree" runat="server" Command="MenuClick" />
    <wx:GroupBox id="GroupBox1" runat="server" />
    <wx:EditBox id="TotalLic" runat="server" />
    <wx:EditBox id="UsedLic" runat="server" />
    <wx:EditBox id="FreeLic" runat="server" />
    <wx:GroupBox id="GroupBox2" runat="server" />
    <wx:Grid id="licesedUsers" runat="server" />
    <wx:MenuCommand id="AddUsers" runat="server" Command="AddUsers" />
    <wx:MenuCommand id="AddUsers1" runat="server" Command="AddUsers" />
    <wx:MenuCommand id="RemoveUsers" runat="server" Command="RemoveUser" />
    <wx:Button id="InputUsers" runat="server" />
    <wx:Button id="button1" runat="server" Command="BackHome" />
  </form>
</body>
</html>
