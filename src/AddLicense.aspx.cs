/*
 * Code-behind for the page that adds a purchased license: it declares the form's controls, sets
 * the header title during initialization and exposes the agency drop-down so AddLicenseApplet can
 * fill it.
 */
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
  public class AddaLic : Welririx.UI.Web.Controls.Page
  {
    //Page Controls
    protected Welririx.UI.Web.Controls.Button button1;
    protected Welririx.UI.Web.Controls.Button button2;
    protected Welririx.UI.Web.Controls.Button button3;
    protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
    protected Welririx.UI.Web.Controls.EditBox LicName;
    /// <summary>
    /// AddLicenseApplet.SaveLicense reads LicNum and LicExpire by these control IDs; an empty
    /// expiry is stored as DateTime.MinValue.
    /// </summary>
    protected Welririx.UI.Web.Controls.EditBox LicNum;
    protected Welririx.UI.Web.Controls.EditBox LicExpire;
    protected Welririx.UI.Web.Controls.Button Home;
    protected Welririx.UI.Web.Controls.Button button4;
    /// <summary>
    /// SaveLicense reads this box's value by the ID "AgencyKey" and encrypts it as the license's
    /// Agency entry.
    /// </summary>
    protected Welririx.UI.Web.Controls.DropDownBox AgencyKey;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem1;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem2;
    protected Welririx.UI.Web.Controls.DropDownItem dropDownItem3;
    protected Welririx.UI.Web.Controls.DropDownBox LicType;
    protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;

    private void Page_Load(object sender, System.EventArgs e)
    {
    }
    /// <summary>
    /// AddLicenseApplet.InitialLoad uses this getter to add the current user's agency key as an
    /// item.
    /// </summary>
    public DropDownBox AgenKey
    {
      get
      {
        return AgencyKey;
      }
    }
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      // InitializeComponent runs first, so the header title and Load handler are set before the
      // base class initializes the page.
      base.OnInit(e);
    }
		
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.HeaderTitle = "Add a Purchased License";
      this.Load += new System.EventHandler(this.Page_Load);

    }
  }
}
