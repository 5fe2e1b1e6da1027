/*
 * Drives the server license administration page: a tree of purchased server licenses, a grid of
 * the servers assigned to the selected one, and counts of total, used and free processor slots.
 * InitialLoad fills the tree, and selecting a node calls DisplayServerLicense, which reloads the
 * "sLic" collection for that license, rebuilds the grid and computes the free count. Adding or
 * editing a server opens ServerInfoApplet as a child with AddServerToLicense as the callback,
 * which redisplays the license when the child closes. RemoveUser deletes one server record in a
 * transaction and adjusts the counts in place.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using Welririx.Core.ServerApplication;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core.License{
	public class ServerLicenseApplet: Welririx.UI.Web.VisualApplet{
        public struct ServerLicAppletErrors
        {
            /// <summary>
            /// Unable to delete server license.
            /// </summary>
            public const long NotDeleteServerLicense = 3012098;
        }

        /// <summary>
        /// Key of the license last selected or displayed.
        /// </summary>
        int licenseKey;
        /// <summary>
        /// Free processor slots of the displayed license; it gates AddUsers and is passed to the
        /// child as its count.
        /// </summary>
        int myfree;
        Hashtable purLic;

        public override Result InitView(){
            return this.SetViewPage(this.PagePath + "/UserLicenseAdmin.aspx");
        }

        protected override string PageUrl{
            get{
                return this.PagePath + @"/UserLicenseAdmin.aspx";
            }
        }

        protected override Result SetDefaultValues(){
            Result myResult = Result.Success;
            myResult = base.SetDefaultValues();

            // Registers the server license collection as "sLic"; DisplayServerLicense reloads it
            // for each license.
            CompList.Add("Welririx.Core.License.ServerLicenseCollection", "sLic");

            return myResult;
        }

        protected override Result RetrieveStateSettings(){
            Result myResult = Result.Success;
            myResult = base.RetrieveStateSettings();

            // These names must match those in SaveStateSettings and CleanUpStateSettings.
            licenseKey = (int)this.GetStateValue("licenseKey");
            myfree = (int)this.GetStateValue("myfree");
            purLic = (Hashtable)this.GetStateValue("purLic");

            return myResult;
        }

        protected override void SaveStateSettings(bool final){
            base.SaveStateSettings (final);

            this.SaveStateValue("licenseKey", licenseKey);
            this.SaveStateValue("myfree", myfree);
            this.SaveStateValue("purLic", purLic);
        }

        protected override void CleanUpStateSettings(){
            base.CleanUpStateSettings ();

            this.ClearStateValue("licenseKey");
            this.ClearStateValue("myfree");
            this.ClearStateValue("purLic");
        }

        public override Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection BusObjColl){
            BusObjColl = new BusObjPageCollection();
            BusObjColl.Add(new BusObjPageItem("UserLicenseAdmin.aspx", "Welririx.Core.License.ServerLicenseApplet", "sLic"));
            return Result.Success;
        }

        protected override Result InitialLoad(){
            Result myResult = Result.Success;
            string tmpS = "";

            Strings.LoadLocalString(ref tmpS, this, "ServerLicense");
            ((Welririx.UI.Web.Controls.Page)this.Page).HeaderTitle = tmpS;

            // The tree control is reached through the page's LicenseTree property.
            Tree myTree = ((UserLicAdmin)this.VContext.Page).LicenseTree;
            Hashtable myHashlist = this.CurrentUser.GetPurchasedServerLicListByID();

            // One leaf per purchased license; the node ID carries the license key as text, which
            // MenuClick and AddUsers parse back to an int.
            foreach(DictionaryEntry d in myHashlist){
                int myLicenseKey = (int)d.Key;
                ILicenseStructure myvalue = (ILicenseStructure)d.Value;
                string licenseName = myvalue.LicenseName;
                TreeNodeWeb tmpNode = new TreeNodeWeb();
                tmpNode.DisplayText = licenseName;
                tmpNode.NodeId = myLicenseKey.ToString();
                tmpNode.MightHaveChildren = false;
                myTree.RootNode.Children.Add(tmpNode);
            }
            return myResult;
        }

        public Result MenuClick(){
            Result myResult = Result.Success;

            TreeSelectionState sTree = this.GetControlValue("LicTree") as TreeSelectionState;
            string tmpID = sTree.ActionNodeId;
            // Nothing happens when there is no action node.
            if(tmpID != null && tmpID != ""){
                myResult = DisplayServerLicense(tmpID);
            }
            return myResult;
        }

        public Result DisplayServerLicense(string licKey){
            Result myResult = Result.Success;
            // licKey must be a numeric string, since Int32.Parse throws otherwise.
            licenseKey = Int32.Parse(licKey);

            Hashtable myHashlist = this.CurrentUser.GetPurchasedServerLicListByID();
            ILicenseStructure licenseStruct = (ILicenseStructure)myHashlist[licenseKey];

            int numQuantity = licenseStruct.NumberLicense;
            SetControlValue("TotalLic", numQuantity.ToString());

            //Update the DataGrid
            GridState gridModify = (GridState)this.GetControlValue("licesedUsers");
            DataTable newTable = new DataTable();
            // The grid and DataTable columns are rebuilt on every call, so rows from an earlier
            // license do not remain.
            SetupServerLicGrid(gridModify, newTable);

            IServerLicenseCollection serverLicColl = (IServerLicenseCollection)this.CompList.GetByID("sLic");
            serverLicColl.Clear();
            serverLicColl.LicenseKey = licenseKey;
            int myCount = 0;

            int used = 0;
            // If the load fails, the grid stays empty and used stays 0, so free equals the total.
            if(serverLicColl.Load().IsSuccess){
                myCount = serverLicColl.Count;
                IServerLicense license;
                for(int i = 0; i<myCount;i++){
                    license = (IServerLicense) serverLicColl[i];
                    // used sums processor counts, not servers.
                    used+=license.ProcessorCount;
                    // The value order matches the DataTable columns set up in SetupServerLicGrid:
                    // key, name, processor count.
                    newTable.Rows.Add(new object[3]{license.ServerLicenseKey.ToString(), 
                                                       license.ServerName,
                                                       license.ProcessorCount.ToString()});
                }
                gridModify.AddData(newTable);
            }
            // Example: a total of 5 with servers using 1 and 2 processors gives used 3 and free 2.
            this.myfree = numQuantity - used;
            SetControlValue("UsedLic", used.ToString());
            SetControlValue("FreeLic", myfree.ToString());

            return myResult;
        }

        public Result AddUsers(){
            Result myResult = Result.Success;
            string tmpS = "";
            TreeSelectionState sTree = this.GetControlValue("LicTree") as TreeSelectionState;
            string tmpID = sTree.ActionNodeId;//Get Selection Node
            if(tmpID == null || tmpID ==""){
                Strings.LoadLocalString(ref tmpS, this, "PleaseSelectALicense");
                OpenMessageBox(tmpS);//Show message box
            }else{
                licenseKey = Int32.Parse(tmpID);
                // myfree holds the value from the last DisplayServerLicense or RemoveUser; with no
                // free slots a message is shown instead of the dialog.
                if(myfree>0){
                    EventDelegate del = new EventDelegate(AddServerToLicense);
                    // These arguments reach ServerInfoApplet.InitView as licKey, pCount and mod.
                    this.CallChildApplet("Welririx.Core.License.ServerInfoApplet", del, licenseKey, myfree, "Add");
                }else{
                    Strings.LoadLocalString(ref tmpS, this, "CheckLicense");
                    OpenMessageBox(tmpS);//Show message box
                }
            }

            return myResult;
        }

        /// <summary>
        /// Callback run when the child dialog closes. ServerInfoApplet closes with the license key
        /// as the first value, and only a positive key triggers a redisplay.
        /// </summary>
        public Result AddServerToLicense(params object[] obj){
            Result myResult = Result.Success;
            if(obj.Length > 0){
                int licKey = (int)obj[0];
                if(licKey>0){
                    myResult = DisplayServerLicense(licKey.ToString());
                }
            }
            return myResult;
        }

        public Result UpdateServer(object key){
            Result myResult = Result.Success;
            int tmpKey = 0;
            // key must be a numeric string, and a parsed 0 opens nothing. In "Update" mode the
            // child treats the key as a server license key.
            tmpKey = Int32.Parse((string)key);
            
            if(tmpKey != 0){
                EventDelegate del = new EventDelegate(AddServerToLicense);
                this.CallChildApplet("Welririx.Core.License.ServerInfoApplet", del, tmpKey, myfree, "Update");
            }

            return myResult;
        }

        public Result RemoveUser(){
            Result myResult = Result.Success;
            string tmpS = "";

            //Get the keys of the lines need deleting
            GridState gridModify = (GridState)this.GetControlValue("licesedUsers");
            // Only the first deleted key of the grid is handled; it is a server license key
            // because SetupServerLicGrid made that column the key column.
            string tmpID = (string)gridModify.DeletedKeys[0];
            if(tmpID != null){
                IServerLicense serverLicense = (IServerLicense)NewComponent("Welririx.Core.License.ServerLicense", this.CurrentUser);
                serverLicense.ServerLicenseKey = Int32.Parse(tmpID);
                myResult = serverLicense.LoadByKey();
                if(myResult.IsSuccess && myResult != Result.NoDataFound)
                {
                    int oldCount = serverLicense.ProcessorCount;
                    myResult = serverLicense.BeginTransaction();
                    if(myResult.IsSuccess){
                        try{
                            myResult = serverLicense.Delete();
                            if(myResult.IsSuccess){
                                myResult = serverLicense.CommitTransaction();
                                // The counts are adjusted from the text fields rather than
                                // reloaded. Example: with used 3 and free 2, removing a
                                // 2-processor server gives used 1 and free 4; myfree is updated as
                                // well, so AddUsers sees the new capacity.
                                int intUsed = Int32.Parse((string)this.GetControlValue("UsedLic")) - oldCount;
                            
                                SetControlValue("UsedLic", intUsed.ToString());
                                myfree = Int32.Parse((string)this.GetControlValue("FreeLic")) + oldCount;
                                SetControlValue("FreeLic", myfree.ToString());
                            }else{
                                myResult += serverLicense.RollBackTransaction();
                            }
                        }catch(Exception e){
                            // On an exception the transaction is rolled back first, and then a
                            // warning result with localized text is added.
                            myResult += serverLicense.RollBackTransaction();
                            Strings.LoadLocalString(ref tmpS, this, "DeleteServerLicense");
                            myResult += new Result(ServerLicAppletErrors.NotDeleteServerLicense, ResultSeverity.Warning, tmpS, e);
                        }
                    }
                }
            }
            return myResult;
        }

        private void SetupServerLicGrid(GridState gridModify, DataTable dataTable){
            gridModify.ClearColumns();

            string serverLicenseKey = "";
            string serverName = "";
            string processNum = "";

            Strings.LoadLocalString(ref serverLicenseKey, this, "ServerLicenseKey");
            Strings.LoadLocalString(ref serverName, this, "ServerName");
            Strings.LoadLocalString(ref processNum, this, "ServerProcessor");

            // Hidden key column; its values identify rows for DeletedKeys.
            GridColumn serLicenseKey = new GridColumn("serverLicKey", serverLicenseKey, null); //The column is used to stored the license key.Not show in the table.
            serLicenseKey.HideAlways = true;
            gridModify.AddColumn(serLicenseKey);

            GridColumn serName = new GridColumn("serverName", serverName, null);
            serName.Width=300;
            gridModify.AddColumn(serName);

            GridColumn processorNum = new GridColumn("processNum", processNum, null);
            // The processor count travels with each row but is not shown.
            processorNum.Width=0;
            processorNum.Visible=false;
            gridModify.AddColumn(processorNum);

            gridModify.CanEdit = true;
            gridModify.Sort(serName);
            gridModify.SetKeyColumn(serLicenseKey);
			
            // Column names match the grid column IDs above.
            dataTable.Columns.Add("serverLicKey");
            dataTable.Columns.Add("serverName");
            dataTable.Columns.Add("processNum");
        }

        public void BackHome(){
            this.ReturnToHomePage();//Return the first page
        }
	}
}
