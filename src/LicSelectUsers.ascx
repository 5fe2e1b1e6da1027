<%@ Control Language="c#" Inherits="Welririx.Core.License.LicSelectUsers" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<wx:GroupBox id="GroupBox1" runat="server" />
<wx:EditBox id="byUserName" runat="server" DataField="AccessUser.UserName" />
<wx:EditBox id="byFirstName" runat="server" DataField="AccessUser.FirstName" />
<wx:EditBox id="byLastName" runat="server" DataField="AccessUser.LastName" />
<wx:EditBox id="byDepartment" runat="server" DataField="AccessUser.Department" />
<wx:EditBox id="bySection" runat="server" DataField="AccessUser.Section" />
<wx:EditBox id="bySupervisor" runat="server" DataField="AccessUser.Supervisor" />
<wx:SearchGridLayout id="SearchGridLayout1" runat="server" />
<wx:Grid id="UsersList" runat="server" />
