using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

// Added references
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.Core.License
{
	/// <summary>
	/// Class corresponding to the Server Configuration page.
    /// This page displays all server licenses together with their usage by a specific server. From here, the particular
    /// server also has the option of adding or deleting a license.
	/// </summary>
	public class ServerConfig : Welririx.UI.Web.Controls.Page
    {
        // Page controls
        protected Welririx.UI.Web.Controls.Grid licList;
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        protected Welririx.UI.Web.Controls.DropDownBox DserverName;
        protected Welririx.UI.Web.Controls.Button addLic;
        protected Welririx.UI.Web.Controls.Label Label1;
        protected Welririx.UI.Web.Controls.EditBox numPro;
        protected Welririx.UI.Web.Controls.Label Label2;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate1;
        protected Welririx.UI.Web.Controls.Label label3;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate2;
        protected Welririx.UI.Web.Controls.Label label4;
        protected Welririx.UI.Web.Controls.Label Label5;

        // Getter for the drop-down box holding the server names.
        // Called by the server configuration applet to fill the list and pick the selected server.
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        /// <summary>
        /// Internal so that only ServerConfigApplet in this assembly can fill the server list and
        /// read the chosen server.
        /// </summary>
        internal DropDownBox ServerConfigName
        {
            get
            {
                return DserverName;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// The handler is wired before base.OnInit.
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
			this.HeaderTitle = "Configure a Server's License";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
