<%@ Page Language="c#" Inherits="Welririx.Core.License.ServerConfig" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html>
<body>
  <form runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server" />
    <wx:GroupBox id="GroupBox1" runat="server" />
    <wx:Label id="Label1" runat="server" Text="Server" />
    <wx:DropDownBox id="DserverName" runat="server" DataField="ServerLicense.ServerName" Command="GetServerLicense" />
    <wx:Label id="Label2" runat="server" Text="Processors" />
    <wx:EditBox id="numPro" runat="server" DataType="Integer" />
    <wx:TextTemplate id="TextTemplate1" runat="server" />
    <wx:Label id="label3" runat="server" />
    <wx:TextTemplate id="TextTemplate2" runat="server" />
    <wx:Label id="label4" runat="server" />
    <wx:Label id="Label5" runat="server" />
    <wx:Grid id="licList" runat="server" />
    <wx:Button id="addLic" runat="server" Command="AddServerLicense" />
  </form>
</body>
</html>
