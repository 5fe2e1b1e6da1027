using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.License
{
	/// <summary>
	/// Filter control for the license user search. The EditBox IDs are the search fields that
	/// LicSelectUsersApplet's base search reads.
	/// </summary>
	public abstract class LicSelectUsers : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.EditBox byDepartment;
		protected Welririx.UI.Web.Controls.EditBox bySection;
		protected Welririx.UI.Web.Controls.EditBox bySupervisor;
		protected Welririx.UI.Web.Controls.Grid UsersList;
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
		protected Welririx.UI.Web.Controls.EditBox byLastName;
		protected Welririx.UI.Web.Controls.EditBox byUserName;
		protected Welririx.UI.Web.Controls.EditBox byFirstName;
  
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// The designer wiring has to run before base.OnInit so the Load handler is attached.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
