using System;
using System.Collections;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;

namespace Welririx.Core.License
{
	public class AddLicenseApplet : VisualApplet
	{
        string m_ParentKey;
		public override Result InitView()
		{
			return this.SetViewPage(this.PagePath+"/AddLicense.aspx");
		}
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            //Initialized the Agency combo box as the form loads to be the current user's agency key.
            AddaLic MyPage = this.Page as AddaLic;
            // This assumes the current page is an AddaLic; if the applet were shown on another
            // page, MyPage would be null and this line would throw.
            DropDownBox AgenBox = MyPage.AgenKey;
            // The agency key is cast to int and offered as the only choice in the combo box, so
            // the saved license always carries the current user's agency. For example, key 12
            // gives one item whose text and value are both "12".
            int intAgenKey = (int)this.CurrentUser.GetAgencyKey();

            AgenBox.Items.Add(new DropDownItem(intAgenKey.ToString(), intAgenKey.ToString(), ""));

            return res;
        }
        // Returns a getter to fetch the value of the pageURL, which is "AddLicense.aspx."
        protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/AddLicense.aspx";
			}
		}
        // Sets up the default values of the Add License page by adding the purchased license component.
        protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();
			// The component ID "aLic" must match the ID used by GetMainBusObjPageCollection and by
			// SaveLicense's GetByID lookup.
			this.CompList.Add(this.NewComponent("Welririx.Core.License.PurchasedLicense"),"aLic");
			return res;
		}
        // Fetch the PARENT_KEY string from the state storage.
        protected override Result RetrieveStateSettings()
		{
			Result result = base.RetrieveStateSettings ();
			// The cast assumes PARENT_KEY was stored as a string; a missing value gives null
			// rather than an exception.
			m_ParentKey = (string) this.GetStateValue("PARENT_KEY");
			return result;
		}
        // Store the parent key of the current object in the StateStorage object.
        protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings (final);

			this.SaveStateValue( "PARENT_KEY", m_ParentKey );
		}
        // Clean up the key in the current StateStorage object.
        protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings (); 

			this.ClearStateValue("PARENT_KEY");
		}
        // These pages will always be part of this applet.
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();

			BusObjColl.Add(new BusObjPageItem("AddLicense.aspx",
				"Welririx.Core.License.AddLicenseApplet",
				"aLic"));		
	
			return Result.Success;
		}
        // Function to save the license added by the user.
        // This function checks to see if this license name and type combination exists in the database.
        // If the license exists, do an update; otherwise do an insert.
        // The license values are encrypted into the license content before saving.
        // A message box tells the user whether the license was saved; an exception during saving
        // rolls back the transaction and is returned as an error result.
        public Result SaveLicense()
		{
			Result result = Result.Success;
			// Name and type are taken from the bound component, while the agency and license
			// number are read straight from the page controls.
			IPurchasedLicense lic = (IPurchasedLicense)this.CompList.GetByID("aLic");
			string messageBoxText = "";

            // Hashtable holding the license values to be encrypted
            Hashtable hshData = new Hashtable();

            string agencyKey = GetControlValue("AgencyKey") as string;
            hshData.Add("Agency", agencyKey);

			hshData.Add("Name", lic.LicenseName);
			hshData.Add("Type", lic.LicenseType);
			hshData.Add("Licnumber",GetControlValue("LicNum") as string);
			
            // Attempt to add Expiration Date if entered
			DateTime dtExpire = DateTime.MinValue;
			if(GetControlValue("LicExpire")!=null)
			{
				dtExpire = (DateTime)GetControlValue("LicExpire");
			}
			hshData.Add("Expire",dtExpire);

			// A fresh component keyed by name and type is used to find out whether the record
			// exists, so the bound "aLic" component is not overwritten by the load.
			IPurchasedLicense purchaseLic = (IPurchasedLicense)this.NewComponent("Welririx.Core.License.PurchasedLicense", this.CurrentUser);
			purchaseLic.LicenseName = lic.LicenseName;
			purchaseLic.LicenseType = lic.LicenseType;

            // Check to see if this license already exists in the database
			result = purchaseLic.LoadByID();

            if (result.IsSuccess == true)
			{
				int lngOperation = 0;

                // LoadByID counts as a success even when nothing is found; NoDataFound means
                // insert (0), and any other success code means update (1).
                if (result.Code != Result.NoDataFound.Code)
				{
                    // Update operation
					lngOperation = 1;
				}

                // Encrypt the license values and store the value in the lic object
                string mystr = null;
                result = purchaseLic.getEncryptStr(hshData, ref mystr);

                // Nothing is saved and no message is shown if encryption fails or returns null;
                // the failing result is simply returned.
                if(result.IsSuccess && null != mystr)
                {
                    purchaseLic.LicenseContent = mystr;
                    result = purchaseLic.BeginTransaction();
                    if (result.IsSuccess)
                    {
                        try
                        {
                            if (0 == lngOperation)
                            {
                                result = purchaseLic.Add();
                            }
                            else
                            {
                                result = purchaseLic.Update();
                            }	

                            if (result.IsSuccess)
                            {
                                result = purchaseLic.CommitTransaction();
                                Welririx.Core.ServerApplication.Strings.LoadLocalString(
                                   ref messageBoxText, this
                                    , "AddLicense", new string[] { purchaseLic.LicenseName });
                                OpenMessageBox(messageBoxText);
                            }
                            else
                            {
                                // Add or Update failed, so the rollback result is combined with
                                // the failure and the user is told the license could not be added.
                                result += purchaseLic.RollBackTransaction();
                                Welririx.Core.ServerApplication.Strings.LoadLocalString(
                                    ref messageBoxText, this
                                    , "CannotAddLicense", new string[] { lic.LicenseName });
                                OpenMessageBox(messageBoxText);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Welririx.Core.ServerApplication.Strings.LoadLocalString(ref messageBoxText, this, "UpdateLicense", new string[0]);
                            // The exception is folded into the result together with the rollback,
                            // so the caller sees one combined Result rather than an exception.
                            result = result
                                + new Result(AddLicenseAppletErrors.NotUpdatePurchaseLicense,
                                    ResultSeverity.Error, messageBoxText, e)
                                + purchaseLic.RollBackTransaction();
                        }
                    }
                }	
			}
			return result;
		}
        // Function that returns the user to the home page.
        // Nothing is executed after it is called. This can be a useful cancel method when necessary.
		public void BackHome()
		{
			this.ReturnToHomePage();
		}

        // Struct to set up error codes to be returned with a Result.
        public struct AddLicenseAppletErrors
        {
            /// <summary>
            /// Error code carried by the Result when saving throws; it is distinct from the
            /// ServerConfigApplet codes.
            /// </summary>
            public const long NotUpdatePurchaseLicense = 2997099;
        }
    }
}
