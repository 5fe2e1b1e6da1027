using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.License
{
    /// <summary>
    /// Entry class for the "Configure a Server's License" page.
    /// </summary>
    public class ServerConfigApplet : VisualApplet
    {
        /// <summary>
        /// serverName, myfree and purLic survive postbacks only through the state storage methods
        /// below; myfree and purLic are only saved and restored here.
        /// </summary>
        string serverName;
        int myfree;
        Hashtable purLic;

        protected override string PageUrl
        {
            get
            {
                return this.PagePath + "/ServerConfig.aspx";
            }
        }

        // Set up the license and server license components together, associating new keys with their respective component ID's.
        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();

            this.CompList.Add("Welririx.Core.License.PurchasedLicenseCollection", "lics");
            this.CompList.Add("Welririx.Core.License.ServerLicense", "ServerLicense");

            return res;
        }
        // Function to retrieve the current state settings.
        // The state settings include the name of the current server, the free count and the purchased license table.
        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();
            serverName = (string)this.GetStateValue("serverName");
            // The unboxing cast throws if "myfree" has never been saved, since a null cannot be
            // unboxed to int.
            myfree = (int)this.GetStateValue("myfree");
            purLic = (Hashtable)this.GetStateValue("purLic");
            return result;
        }
        // Store the current server name, the free count and the purchased license table in the current StateStorage object.
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);

            this.SaveStateValue("serverName", serverName);
            this.SaveStateValue("myfree", myfree);
            this.SaveStateValue("purLic", purLic);
        }
        // Clean up the stored state values in the StateStorage object.
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            this.ClearStateValue("serverName");
            this.ClearStateValue("myfree");
            this.ClearStateValue("purLic");
        }
        // Set up the page collection with the server configuration page, which corresponds to the "ServerConfig.aspx" URL.
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();

            // Both the components, "ServerLicense" and "lics", are bound to the same page.
            BusObjColl.Add(new BusObjPageItem("ServerConfig.aspx",
                "Welririx.Core.License.ServerConfigApplet",
                "ServerLicense"));
            BusObjColl.Add(new BusObjPageItem("ServerConfig.aspx",
                "Welririx.Core.License.ServerConfigApplet",
                "lics"));
            return Result.Success;

        }
        // Initialize the ServerConfig.aspx page.
        public override Result InitView()
        {
            return this.SetViewPage(this.PagePath + "/ServerConfig.aspx");
        }
        // Called initially upon initializing the page.
        // The main function of this function is the fetch all the available servers in the database.
        // Once the list of all servers are fetched, the drop-down box on the ServerConfig.aspx page will be
        // filled with all the available servers (if there are any).
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            ArrayList alServer = null;
            // Servers are listed only if GetServerNames succeeds. If none are returned, serverName
            // stays unset and no license lookup is made.
            ServerConfig conPage = this.VContext.Page as ServerConfig;

            IServerLicenseCollection serverLics = (IServerLicenseCollection)this.NewComponent
                ("Welririx.Core.License.ServerLicenseCollection", this.CurrentUser);

            // Check to see if there is a valid list of servers returned from the database.
            result = serverLics.GetServerNames(this.CurrentUser.GetProvider(), ref alServer);
            if (result.IsSuccess)
            {
                // Store each server name in the Selected Server combo box.
                for (int i = 0; i < alServer.Count; i++)
                {
                    conPage.ServerConfigName.Items.Add(new DropDownItem(
                        (string) (alServer[i]), (string) (alServer[i]), ""));
                }
            }

            // Once the combo box is filled with all the servers, take the first server in the list 
            // as default and fetch all the server licenses associated with that server.
            if (conPage.ServerConfigName.Items.Count > 0)
            {
                // The first server listed is selected by default, and its licenses are loaded
                // straight away.
                serverName = conPage.ServerConfigName.Items[0].Value;	
                result = GetServerLicense();
            }
            return result;
        }
        // Fetch a server's license information.
        // The license grid is filled with every purchased server license and the processor count
        // and server license key the current server holds for it.
        public Result GetServerLicense()
        {
            Result result = Result.Success;

            Hashtable htSl = new Hashtable();
            DataTable dt = new DataTable();
            // numPro stays null unless the grid state had to be taken from the control; the null
            // check at the end then chooses between SetControlValue and setting the EditBox
            // directly.
            EditBox numPro = null;

            // Get the state of the license grid.
            GridState grd = GetControlValue("licList") as GridState;
                
            if (!string.IsNullOrEmpty(serverName))
            {
                // If the grid state is not available yet, take it from the grid control.
                if (grd == null)
                {
                    Grid licList = FindControl("licList") as Grid;

                    if (licList != null)
                    {
                        grd = licList.State;

                        numPro = FindControl("numPro") as EditBox;
                    }
                }
                if (grd != null)
                {
                    SetupLicGrid(grd, dt);

                    IServerLicense slic = (IServerLicense)this.CompList.GetByID("ServerLicense");

                    IPurchasedLicenseCollection lics = (IPurchasedLicenseCollection)this.CompList.GetByID("lics");
                    // A server name already on the bound ServerLicense component takes priority
                    // over the one chosen from the drop-down.
                    if (!slic.ServerName.Equals(""))
                    {
                        serverName = slic.ServerName;
                    }

                    // Only purchased licenses of type "Server" are listed in the grid.
                    lics.LicenseType = "Server";
                    result = lics.Load();
                    if(result.IsSuccess == true)
                    {
                        IServerLicenseCollection slics = (IServerLicenseCollection)this.NewComponent("Welririx.Core.License.ServerLicenseCollection", this.CurrentUser);
                        slics.ServerName = serverName;

                        result = slics.LoadByID();
                        if(result.IsSuccess == true)
                        {
                            foreach (IServerLicense hSlic in slics)
                            {
                                // Keyed by purchased license key. Hashtable.Add throws on a
                                // duplicate key, so a server is expected to hold at most one
                                // server license per purchased license.
                                htSl.Add(hSlic.LicenseKey.LicenseKey, hSlic);
                            }

                            foreach (IPurchasedLicense purLic in lics)
                            {
                                int iProcC = 0;
                                int iSerLicKey = 0;
                                int iLicKey = purLic.LicenseKey;
                                string strLicName = purLic.LicenseName;

                                // Licenses the server doesn't hold get processor count 0 and
                                // server license key 0, and the other methods use that 0 to mean
                                // "not assigned". For example, license 7 held with 4 processors
                                // and server key 15 gives the row {7, name, 4, 15}, while license
                                // 8 not held gives {8, name, 0, 0}.
                                if(true == htSl.ContainsKey(iLicKey))
                                {
                                    IServerLicense tmpLic = (IServerLicense)htSl[iLicKey];
                                    iProcC = tmpLic.ProcessorCount;
                                    iSerLicKey = tmpLic.ServerLicenseKey;
                                }

                                dt.Rows.Add(new object[] {iLicKey,strLicName,iProcC,iSerLicKey});
                            }

                            grd.AddData(dt);

                            if (numPro == null)
                            {
                                // After every reload the processor count box is reset to 1.
                                result = this.SetControlValue("numPro", 1);
                            }
                            else
                            {
                                numPro.Text = "1";
                            }
                        }
                    }
                }
            }
            else
            {
                // Shown when no server is selected, which includes the case where none exist.
                string messageBoxText = Welririx.Core.ServerApplication.Strings.LoadLocalString("AddServerInfo", this);
                this.OpenMessageBox(messageBoxText);
            }
            return result;
        }
        // Add the selected licenses to the current server.
        // This function allows the administrator of the server to pick a license (or several) to add to the server's
        // list of available licenses.
        // These additions will also be reflected in the database.
        public Result AddServerLicense()
        {
            // Failure codes from ServerLicense.AddServerLicense that are shown to the user as a
            // message and then reset to success for that row, so the remaining rows are still processed.
            const long NoLicenseAvailable = 3012002;
            const long EnoughServerLicense = 3012006;

            Result result = Result.Success;
            GridState grd = (GridState)this.GetControlValue("licList");
            
            foreach (GridState.GridRow row in grd.SelectedRows)
            {
                int iKey = (int)row.Cells["licKey"].Value;
                string strName = (string)row.Cells["licName"].Value;
                // A server license key of 0 means the server doesn't hold the license yet, so
                // rows that are already assigned are skipped.
                int iSerCtrl = (int)row.Cells["serverLicenseKey"].Value;
                if (0 == iSerCtrl)
                {
                    IServerLicense slic = (IServerLicense)this.NewComponent("Welririx.Core.License.ServerLicense", this.CurrentUser);
                    // Each row's outcome is classified on its own and then added to result, so a
                    // failed row stays failed and doesn't decide how later rows are reported.
                    Result addResult = slic.AddServerLicense(iKey, serverName, strName, CurrentUser);
                    if (!addResult.IsSuccess)
                    {
                        switch (addResult.Code)
                        {
                            case NoLicenseAvailable:
                                {
                                    this.OpenMessageBox(this.LoadLocalString("NoLicenseAvailable"));
                                    addResult = Result.Success;
                                    break;
                                }
                            case EnoughServerLicense:
                                {
                                    this.OpenMessageBox(this.LoadLocalString("EnoughServerLicense"));
                                    addResult = Result.Success;
                                    break;
                                }
                            default:
                                {
                                    addResult += new Result(ServerConfigApplet.ServerConfigErrors.NotAddServerLicense,
                                        ResultSeverity.Error, this.LoadLocalString("CannotAddServerLicense"));
                                    break;
                                }
                        }
                    }
                    result += addResult;
                }
            }
            // The grid is reloaded whatever happened, so it shows the assignments as they are now.
            result += GetServerLicense();
            return result;
        }
        /// <summary>
        ///	The method deletes the selected server licenses whose server license key is greater than 0.
        ///	For any other selected row a message is shown that no license is available.
        /// </summary>
        public Result DeleteServerLicense()
        {

            Result result = Result.Success;
            string strMsg = "";
            int k = (int)this.GetControlValue("numPro");
            GridState grd = (GridState)this.GetControlValue("licList");
            

            List<int> iDelLic = new List<int>();
            foreach (GridState.GridRow row in grd.SelectedRows)
            {
                int iKey = (int)row.Cells["licKey"].Value;
                string strName = (string)row.Cells["licName"].Value;
                int iProc = (int)row.Cells["proNum"].Value;
                int iSerCtrl = (int)row.Cells["serverLicenseKey"].Value;
              
                // Only rows with a server license key greater than 0 are deleted. An unassigned
                // row (key 0) is reported as having no license.
                if (0 < iSerCtrl)
                {
                    IServerLicense ser = (IServerLicense)this.NewComponent("Welririx.Core.License.ServerLicense", this.CurrentUser);
                    ser.ServerLicenseKey = iSerCtrl;
                    // Each row has its own result, added to result below, so a later row's
                    // success doesn't hide an earlier row's failure.
                    Result delResult = ser.LoadByKey();

                    // A key that no longer exists in the database is skipped silently.
                    if (delResult.IsSuccess == true && delResult.Code != Result.NoDataFound.Code)
                    {
                        delResult += ser.BeginTransaction();
                        if (delResult.IsSuccess)
                        {
                            try
                            {
                                delResult = ser.Delete();
                                if (delResult.IsSuccess)
                                {
                                    delResult += ser.CommitTransaction();
                                    iDelLic.Add(iSerCtrl);
                                }
                                else
                                {
                                    delResult += ser.RollBackTransaction();
                                }
                            }
                            catch (System.Exception e)
                            {
                                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strMsg, this, "CannotAddServerLicense");
                                delResult += new Result(ServerConfigApplet.ServerConfigErrors.NotAddServerLicense,
                                    ResultSeverity.Error, strMsg, e) + ser.RollBackTransaction();
                            }
                        }
                    }
                    result += delResult;
                }
                else
                {
                    Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strMsg, this, "NoLicenseAvailable");
                    this.OpenMessageBox(strMsg);
                }
            }

            // Rows deleted successfully are deselected so the reloaded grid doesn't keep them
            // selected.
            foreach (int i in iDelLic)
            {
                grd.SelectRowByKey(i, false);
            }
            result += GetServerLicense();
            return result;
        } 
        // This function allows the server in question to change a license's processor count.
        // If the license is active (i.e., has a server license key), then it will update that license's processor count
        // upon clicking the update button in the grid.
        public Result UpdateServerLicense()
        {
            Result result = Result.Success;
            string strMsg = "";
            
            GridState grd = GetControlValue("licList") as GridState;
            // Only the first updated row is handled; if no row was updated, indexing [0] throws.
            GridState.GridRow row = grd.UpdatedRows[0];

            int iKey = (int)row.Cells["licKey"].Value;
            string strName = (string)row.Cells["licName"].Value;
            int iProc = (int)row.Cells["proNum"].Value;
            int iSerCtrl = (int)row.Cells["serverLicenseKey"].Value;
            if (0 != iSerCtrl)
            {
                // Only purchased server licenses found in the user's list can be updated;
                // otherwise nothing happens and the result stays as it was.
                Hashtable htPL = CurrentUser.GetPurchasedServerLicListByID();
                if (htPL.ContainsKey(iKey))
                {
                    ILicenseStructure plic = (ILicenseStructure)htPL[iKey];
                    int iUsedCount = 0;

                    // Get the number of server licenses that is being used by other servers (excluding the current one)
                    IServerLicenseCollection slics = (IServerLicenseCollection)this.NewComponent("Welririx.Core.License.ServerLicenseCollection", this.CurrentUser);
                    result += slics.GetNumberOfUsedLicense(CurrentUser.GetProvider(), iKey, ref iUsedCount);

                    if (result.IsSuccess)
                    {
                        // Instantiate the "SerLic" object, which fetches the server license based on the current server license key.
                        IServerLicense SerLic = (IServerLicense)this.NewComponent("Welririx.Core.License.ServerLicense", this.CurrentUser);
                        SerLic.ServerLicenseKey = iSerCtrl;
                        result += SerLic.LoadByKey();
                        if (result.IsSuccess)
                        {
                            // If the server license exists and enough licenses remain after the usage of the other
                            // servers, the current server can update its processor count.
                            if (result.Code != Result.NoDataFound.Code && plic.NumberLicense
                                - iUsedCount + SerLic.ProcessorCount  - iProc >= 0)
                            {
                                // The narrowing cast to short truncates values above 32767.
                                SerLic.ProcessorCount = (short)iProc;
                                // The encrypted content is rebuilt from the new count so that it
                                // stays consistent with ProcessorCount.
                                SerLic.EncryptedContent = SerLic.getEncryptStr(serverName, iProc, strName, CurrentUser.GetAgencyKey());

                                result += SerLic.BeginTransaction();
                                if (result.IsSuccess)
                                {
                                    try
                                    {
                                        result += SerLic.Update();
                                        if (result.IsSuccess)
                                        {
                                            result += SerLic.CommitTransaction();
                                        }
                                        else
                                        {
                                            result += SerLic.RollBackTransaction();
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        Welririx.Core.ServerApplication.Strings.LoadLocalString(
                                            ref strMsg, this, "CannotAddServerLicense");
                                        result += new Result(ServerConfigApplet.ServerConfigErrors.NotAddServerLicense,
                                            ResultSeverity.Error, strMsg, e) + SerLic.RollBackTransaction();
                                    }
                                }
                            }
                            else
                            {
                                string[] strName1 = { strName };
                                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strMsg, this, "NoServerLicense", strName1);
                                result += new Result(ServerConfigApplet.ServerConfigErrors.NoServerLicense,
                                    ResultSeverity.Error, strMsg);
                            }
                        }
                    }

                }

            }
            else
            {
                // Unassigned licenses (server license key 0) can't be updated, so the user is
                // asked to save first and the grid is reloaded.
                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strMsg, this, "SaveLicense");
                this.OpenMessageBox(strMsg);
                result += GetServerLicense();
            }
            return result;
        }
        // Function to set up the grid with the license key (internal ID), license name, processor count, and server license key.
        private void SetupLicGrid(GridState gridModify, DataTable dataTable)
        {
            // The column names must match the cell names read in the Add, Delete and Update
            // methods: licKey, licName, proNum and serverLicenseKey. The row order in
            // GetServerLicense follows this column order.
            gridModify.ClearData();
            dataTable.Columns.Add("licKey", Type.GetType("System.Int32"));
            dataTable.Columns.Add("licName");
            dataTable.Columns.Add("proNum", Type.GetType("System.Int32"));
            dataTable.Columns.Add("serverLicenseKey", Type.GetType("System.Int32"));
        }
        // Function that returns the server configuration page back to the home page.
        // Nothing is performed afterwards during upon this function call.
        public void BackToHome()
        {
            this.ReturnToHomePage();
        }

        // Structure to define custom error messages that could possibly be thrown.
        public struct ServerConfigErrors
        {
            /// <summary>
            /// Codes for errors this applet raises, separate from the 3012002 and 3012006 codes
            /// that come back from AddServerLicense.
            /// </summary>
            public const long NotAddServerLicense = 3012099;
            public const long NoServerLicense = 3012096;
        }
    }
}
