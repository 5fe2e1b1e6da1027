using System.Collections;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Search;
using Welririx.UI.Web.Controls;
using Welririx.Core.Data;

namespace Welririx.Core.License
{
	/// <summary>
	/// Entry class for the search applet listing the users of a license.
	/// </summary>
	public class LicSelectUsersApplet : SearchApplet
	{
        /// <summary>
        /// Key of the license whose users are listed; it is kept across requests under PARENT_KEY.
        /// </summary>
        int m_LicKey;

        /// <summary>
        /// This applet always uses a single search file.
        /// </summary>
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();

            //should be pages which compose the applet
            BusObjColl.Add(new BusObjPageItem("LicSelectUsers.ascx",
                "Welririx.Core.License.LicSelectUsersApplet",
                "UserLicenses"));

            return Result.Success;
        }

        protected override string PageUrl
        {
            get
            {
                return this.PagePath + "/LicSelectUsers.ascx";  //Filter page
            }
        }
        protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();

            this.CompList.Add("Welririx.Core.License.UserLicenseCollection", "UserLicenses");
			return res;
		}

        protected override Result RetrieveStateSettings()
		{
			Result result = base.RetrieveStateSettings ();

            // The unboxing cast throws if PARENT_KEY is missing or is not an int, so InitView(int)
            // has to run and save state first.
            m_LicKey = (int) this.GetStateValue("PARENT_KEY");
			return result;
		}

        protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings (final);

            this.SaveStateValue( "PARENT_KEY", m_LicKey );
		}
        protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings (); 

            this.ClearStateValue("PARENT_KEY");

		}

        /// <summary>
        /// Sets the license key before the view is created so that SaveStateSettings persists it.
        /// </summary>
        public Result InitView(int iLicKey)
        {
            m_LicKey = iLicKey;

            return this.InitView(true, this.PagePath + "/LicSelectUsers.ascx");
        }

        /// <summary>
        /// Perform the search, restricted to the users of the current license when there are any.
        /// </summary>
        public override Result PerformSearch()
        {

            Result result = Result.Success;

            ArrayList alUserKeys = null;
            IUserLicenseCollection users = (IUserLicenseCollection)CompList.GetByID("UserLicenses");
            // Clearing the collection first stops users from a previous search from staying in the
            // list.
            users.Clear();

            // alUserKeys stays null if GetUsersList fails, which is why Count is only read inside
            // the success branch.
            result = users.GetUsersList(users.GetProvider(), m_LicKey, ref alUserKeys);
            if (result.IsSuccess)
            {
                // With user keys, the search is limited to those AccessUser keys. With an empty
                // list the search falls back to the plain unfiltered search, so a license with no
                // users shows all users rather than none.
                if (alUserKeys.Count > 0)
                {
                    DBOperativeCollection ColODBOperatives = new DBOperativeCollection();
                    ColODBOperatives.Add(new
                       IDOperativeByCommonID("Core.AccessControl",
                       "AccessUser.UserKey", ComparisonOperator.EqualTo,
                       alUserKeys));
                   
                    result = this.PerformSearchAddingWhereOps(ColODBOperatives);
                }
                else
                {
                    result = base.PerformSearch();
                }
            }
            return result;
        }
    }
}
