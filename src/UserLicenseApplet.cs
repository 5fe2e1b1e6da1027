/*
 * Administers which users hold each purchased license of the current user on the UserLicenseAdmin
 * page. InitialLoad reads the user's license list into purLic and shows one tree node per license.
 * Choosing a node goes through MenuClick to DisplayUserLicense, which shows the total, used and
 * free counts and fills the licensed-users grid from the "uLic" collection. AddUsers opens a user
 * search that leaves out users already on the license and passes the chosen rows to
 * AddUsersToLicense; RemoveUser deletes one user license and adjusts the counts. licenseKey,
 * myfree and purLic are saved and restored between requests, so the later handlers depend on
 * InitialLoad and DisplayUserLicense having set them.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Encryption;
using Welririx.Core.ServerApplication;
using Welririx.Core.AccessControl;
using Welririx.Core.Utilities;

using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.License
{
    public class UserLicenseApplet : Welririx.UI.Web.VisualApplet
    {
        /// <summary>
        /// Key of the license being worked on; DisplayUserLicense and AddUsers set it from the tree
        /// node id, and AddUsersToLicense and RemoveUser read it.
        /// </summary>
        private int licenseKey;
        /// <summary>
        /// Free seats on the selected license (total minus used), as last computed;
        /// AddUsersToLicense checks the size of a selection against it.
        /// </summary>
        private int myfree;
        /// <summary>
        /// Maps a license key (int) to its ILicenseStructure; it is filled once in InitialLoad and
        /// indexed by licenseKey afterwards.
        /// </summary>
        private Hashtable purLic;

        public override Result InitView()
        {
            // InitView and PageUrl name the same page, so the view that opens and the page URL
            // agree.
            return SetViewPage(PagePath + "/UserLicenseAdmin.aspx");
        }

        protected override string PageUrl
        {
            get { return PagePath + "/UserLicenseAdmin.aspx"; }
        }

        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();
            // Registers a UserLicenseCollection under the id "uLic"; DisplayUserLicense fetches it
            // again by that id through CompList.GetByID.
            this.CompList.Add("Welririx.Core.License.UserLicenseCollection", "uLic");
            return result;
        }

        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();
            // These unboxing casts need values of the same types that SaveStateSettings stored
            // under the same names.
            this.licenseKey = (int) this.GetStateValue("licenseKey");
            this.myfree = (int) this.GetStateValue("myfree");
            this.purLic = (Hashtable) this.GetStateValue("purLic");

            return result;
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            // The names must match those in RetrieveStateSettings and CleanUpStateSettings, or
            // values are lost or left behind.
            this.SaveStateValue("licenseKey", this.licenseKey);
            this.SaveStateValue("myfree", this.myfree);
            this.SaveStateValue("purLic", this.purLic);
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Removes the three values this applet added to state, after the base class clears its
            // own.
            this.ClearStateValue("licenseKey");
            this.ClearStateValue("myfree");
            this.ClearStateValue("purLic");
        }

        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();

            // Links the admin page to this applet and to the "uLic" component id registered in
            // SetDefaultValues.
            BusObjColl.Add(new BusObjPageItem("UserLicenseAdmin.aspx", "Welririx.Core.License.UserLicenseApplet", "uLic"));

            return Result.Success;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            ((Welririx.UI.Web.Controls.Page) this.Page).HeaderTitle = "User License";
            // The cast expects the view page to be a UserLicAdmin, which exposes the license tree.
            Tree LT = ((UserLicAdmin) this.VContext.Page).LicenseTree;
            this.purLic = this.CurrentUser.GetUserLicList();

            // Adds one leaf per license; NodeId holds the license key as decimal text, which
            // DisplayUserLicense and AddUsers later turn back into an int.
            IDictionaryEnumerator enumerator = this.purLic.GetEnumerator();
            while (enumerator.MoveNext())
            {
                int key = (int) enumerator.Key;
                ILicenseStructure license = (ILicenseStructure) enumerator.Value;
                string text = license.LicenseName;

                TreeNodeWeb RLT = new TreeNodeWeb();
                RLT.DisplayText = text;
                // int.Parse of this id later yields the key again, so it must stay a plain integer
                // string.
                RLT.NodeId = key.ToString();

                //设置 MightHaveChildren
                RLT.MightHaveChildren = false;

                //将Node增加到子列表中
                LT.RootNode.Children.Add(RLT);
            }
            
            return result;
        }

        public Result MenuClick()
        {
            Result result = Result.Success;
            // ActionNodeId is the id of the tree node that was acted on, meaning the license key.
            TreeSelectionState Tree_State = this.GetControlValue("LicTree") as TreeSelectionState;
            string Key = Tree_State.ActionNodeId;
            // With no node id nothing is shown and Success is returned.
            if (Key != null && Key != "")
            {
                result = this.DisplayUserLicense(Key);
            }
            return result;
        }

        public Result DisplayUserLicense(string licKey)
        {
            Result result = Result.Success;

            // licKey must be integer text, such as a tree NodeId, because int.Parse throws on
            // anything else.
            this.licenseKey = int.Parse(licKey);

            //license总数量
            ILicenseStructure liceStru = (ILicenseStructure) this.purLic[this.licenseKey];
            // The license total comes from the cached purLic entry, so the key must be one that
            // InitialLoad loaded.
            int totalLic = liceStru.NumberLicense;
            this.SetControlValue("TotalLic", totalLic.ToString());

            //已找到的资源数量
            GridState licesedUsers = (GridState)this.GetControlValue("licesedUsers");
            DataTable resDisplay = new DataTable();
            // Rebuilds the grid columns and adds the two matching DataTable columns, so
            // Rows.Add(userKey, userName) below fills them in that order.
            this.SetupUserLicGrid(licesedUsers, resDisplay);

            //通过licesekey获取用户数量
            IUserLicenseCollection userLicColl = (IUserLicenseCollection) this.CompList.GetByID("uLic");
            // Clearing the collection and then setting License makes Load return only the user
            // licenses of this key.
            userLicColl.Clear();
            userLicColl.License = this.licenseKey;

            int usedLic = 0;
            // If loading fails, usedLic stays 0 and UsedLic is left as it was, so FreeLic shows
            // the full total.
            if (userLicColl.Load().IsSuccess)
            {
                //数量
                usedLic = userLicColl.GetTotalCount();
                this.SetControlValue("UsedLic", usedLic.ToString());

                //内容
                foreach (IUserLicense userLic in userLicColl)
                {
                    IAccessUser accUser = userLic.AccessUser;

                    // result keeps the last user's load outcome, so the method returns failure if
                    // the last user fails to load, even when earlier rows were shown.
                    result = accUser.Load();
                    if (result.IsSuccess)
                    {
                        resDisplay.Rows.Add(accUser.UserKey, accUser.UserName);
                    }
                }
                licesedUsers.AddData(resDisplay);
            }
            //剩余数量
            this.myfree = totalLic - usedLic;
            // For example, a total of 10 with 7 used gives myfree = 3, which is shown and kept for
            // AddUsersToLicense.
            this.SetControlValue("FreeLic", this.myfree.ToString());
            return result;
        }

        public Result AddUsers()
        {
            Result result = Result.Success;

            string ErrorMessage = "";
            TreeSelectionState Tree_State = this.GetControlValue("LicTree") as TreeSelectionState;
            string licKeyStr = Tree_State.ActionNodeId;
            if (licKeyStr == null || licKeyStr == "")
            {
                // With no license selected, only a localized message is shown and Success is
                // returned.
                Strings.LoadLocalString(ref ErrorMessage, this, "PleaseSelectALicense");
                this.OpenMessageBox(ErrorMessage);
            }
            else
            {
                this.licenseKey = int.Parse(licKeyStr);

                // Get the users that are in the license already

                IUserLicenseCollection userLicColl = (IUserLicenseCollection)this.NewComponent("Welririx.Core.License.UserLicenseCollection", this.CurrentUser);
                ArrayList list = null;
                // Fills list with the keys of users who already hold this license.
                result = userLicColl.GetUsersList(this.CurrentUser.GetProvider(), this.licenseKey, ref list);

                EventDelegate onClick = new EventDelegate(this.AddUsersToLicense);
                // The NotIn filter is used only when list has entries; otherwise the search opens
                // with no filter.
                if (result.IsSuccess && list.Count != 0)
                {
                    DBOperativeCollection operatives = new DBOperativeCollection();
                    operatives.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessUser.UserKey", ComparisonOperator.NotIn, list));
                    // The search window calls AddUsersToLicense with the selection grid when it
                    // finishes.
                    result = this.OpenCustomSearchWindow(onClick, true, true, this.PagePath + "/LicSelectUsers.ascx", operatives);
                }
                else
                    result = this.OpenCustomSearchWindow(onClick, true, true, this.PagePath + "/LicSelectUsers.ascx");
            }
            return result;
        }

        public Result AddUsersToLicense(params object[] obj)
        {
            Result result = Result.Success;
            string ErrorMessage = "";
            // obj[0] should be the GridState of the search window; with no arguments nothing is
            // added.
            if (obj.Length >= 1)//obj[0] v GridState
            {
                GridState SelectGrid = (GridState)obj[0];

                // The check covers the whole selection: with myfree 3 and 4 rows selected, the
                // message is shown and no user is added.
                if (SelectGrid.SelectedRows.Count <= this.myfree)
                {
                    foreach (GridState.GridRow gridRow in SelectGrid.SelectedRows)
                    {
                        //添加到UserLicense
                        IUserLicense userLic = (IUserLicense)this.NewComponent("Welririx.Core.License.UserLicense", this.CurrentUser);
                        // The key cell is converted to a string and then to an int, so the row
                        // value may be of any type.
                        int key = Converter.CastToInt(Converter.CastToString(gridRow.Cells["AccessUser.UserKey"].Value));
                        userLic.AccessUser.UserKey = key;
                        userLic.License.LicenseKey = licenseKey;
                        ILicenseStructure liceStru = (ILicenseStructure)this.purLic[this.licenseKey];
                        string licenseName = liceStru.LicenseName;
                        // Each record's encrypted content is built from the user key, the license
                        // name and the current user's agency key.
                        userLic.EncryptedContent = userLic.getEncryptStr(key, licenseName, this.CurrentUser.GetAgencyKey());

                        // Each row runs in its own transaction, so a failure on one row does not
                        // undo rows already committed, and result shows only the last row.
                        result = userLic.BeginTransaction();
                        if (result.IsSuccess)
                        {
                            try
                            {
                                result = userLic.Add();
                                if (result.IsSuccess)
                                {
                                    result = userLic.CommitTransaction();
                                    if (result.IsSuccess)
                                    {
                                        // The redisplay after each commit recomputes myfree and
                                        // rebuilds the grid, so the counts stay current while the
                                        // loop runs.
                                        result = this.DisplayUserLicense(licenseKey.ToString());
                                    }
                                }
                                else
                                    result = userLic.RollBackTransaction();
                            }
                            catch (Exception exception)
                            {
                                Strings.LoadLocalString(ref ErrorMessage, this, "AddUserLicense");
                                // Result supports +=, which joins the new error and the rollback
                                // outcome into the returned result.
                                result += new Result(UserLicenseAppletErrors.NotAddUserLicense, ResultSeverity.Error, ErrorMessage, exception);
                                result += userLic.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    Strings.LoadLocalString(ref ErrorMessage, this, "EnoughUserLicense");
                    this.OpenMessageBox(ErrorMessage);
                }
            }
            return result;
        }

        public Result RemoveUser()
        {
            Result result = Result.Success;
            string ErrorMessage = "";

            GridState licesedUsers = (GridState)this.GetControlValue("licesedUsers");
            // Only the first deleted key in the grid is handled; the key column is userKey, so
            // this is an AccessUser key.
            String delKey = (string)licesedUsers.DeletedKeys[0];
            if (delKey != null)
            {
                IUserLicense userLic = (IUserLicense)this.NewComponent("Welririx.Core.License.UserLicense", this.CurrentUser);

                int key = int.Parse(delKey);
                IAccessUser accUser = (IAccessUser)this.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser);
                accUser.UserKey = key;
                userLic.AccessUser = accUser;

                IPurchasedLicense purLic = (IPurchasedLicense)this.NewComponent("Welririx.Core.License.PurchasedLicense", this.CurrentUser);
                purLic.LicenseKey = this.licenseKey;
                userLic.License = purLic;

                // The user license is found by the pair of user key and the selected licenseKey.
                result = userLic.LoadByKey();
                // NoDataFound is compared by reference, so a load that succeeds but finds no row
                // skips the delete.
                if (result.IsSuccess && (object)result != (object)Result.NoDataFound)
                {
                    result = userLic.BeginTransaction();
                    if (result.IsSuccess)
                    {
                        try
                        {
                            result = userLic.Delete();
                            if (result.IsSuccess)
                            {
                                result = userLic.CommitTransaction();

                                //Reset the licenses can be added
                                int myUsed = int.Parse((string)this.GetControlValue("UsedLic")) - 1;
                                this.SetControlValue("UsedLic", myUsed.ToString());
                                this.myfree = int.Parse((string)this.GetControlValue("FreeLic")) + 1;
                                this.SetControlValue("FreeLic", this.myfree.ToString());                                
                            }
                            else
                                result += userLic.RollBackTransaction();
                        }
                        catch (Exception exception)
                        {
                            Strings.LoadLocalString(ref ErrorMessage, this, "DeleteUserLicense");
                            result += new Result(UserLicenseAppletErrors.NotDeleteUserLicense, ResultSeverity.Error, ErrorMessage, exception);
                            result += userLic.RollBackTransaction();
                        }
                    }
                }
            }
            return result;
        }

        //设置控件和控件中的数据
        private void SetupUserLicGrid(GridState gridModify, DataTable dataTable)
        {
            // Removes old columns, because DisplayUserLicense calls this setup each time it runs.
            gridModify.ClearColumns();

            GridColumn userKey = new GridColumn("userKey", "User Key", null);
            userKey.HideAlways = true;
            gridModify.AddColumn(userKey);

            GridColumn userName = new GridColumn("userName", "User Name", null);
            userName.Width = Unit.Pixel(150);
            gridModify.AddColumn(userName);

            // The default sort by name applies only when no sort column is set, so the user's
            // chosen sort is kept.
            if (string.IsNullOrWhiteSpace(gridModify.SortColumn))
            {
                gridModify.Sort(userName);
            }
            // Making userKey the key column is what gives RemoveUser user keys through
            // DeletedKeys.
            gridModify.SetKeyColumn(userKey);

            //设置数据表的列

            dataTable.Columns.Add("userKey");
            dataTable.Columns.Add("userName");
        }

        public void BackHome()
        {
            // Leaves the applet for the home page.
            this.ReturnToHomePage();
        }


        /// <summary>
        /// Error codes put into Result when adding or deleting a user license throws.
        /// </summary>
        public struct UserLicenseAppletErrors
        {
            public const long NotAddUserLicense = 2998099L;
            public const long NotDeleteUserLicense = 2998098L;

        }
    }
}
