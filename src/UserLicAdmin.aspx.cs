/*
 * Code-behind for the license administration page, declaring its controls for ServerLicenseApplet.
 * Field names such as LicTree, licesedUsers, TotalLic, UsedLic and FreeLic match the IDs the
 * applet reads and sets. LicenseTree exposes the tree so the applet's InitialLoad can add nodes to
 * it.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
namespace Welririx.Core.License
{
	public class UserLicAdmin : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox TotalLic;
		protected Welririx.UI.Web.Controls.EditBox UsedLic;
		protected Welririx.UI.Web.Controls.EditBox FreeLic;
		protected Welririx.UI.Web.Controls.MenuCommand AddUsers;
		protected Welririx.UI.Web.Controls.MenuCommand RemoveUsers;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Tree LicTree;
		protected Welririx.UI.Web.Controls.Button InputUsers;
		protected Welririx.UI.Web.Controls.MenuCommand AddUsers1;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Splitter Splitter1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
		protected Welririx.UI.Web.Controls.Grid licesedUsers;

	
		/// <summary>
		/// Read-only access to the tree for the applet.
		/// </summary>
		public Welririx.UI.Web.Controls.Tree LicenseTree{
			get{
				return LicTree;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP .NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent wires Page_Load before base.OnInit runs.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
