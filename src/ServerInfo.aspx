<%@ Page Language="c#" Inherits="Welririx.Core.License.ServerInfo" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html>
<body>
  <form runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server" />
    <wx:GroupBox id="GroupBox1" runat="server" />
    <wx:EditBox id="EditBox1" runat="server" DataField="sLic.ServerName" />
    <wx:EditBox id="EditBox2" runat="server" DataField="sLic.ProcessorCount" DataType="Integer" />
  </form>
</body>
</html>
