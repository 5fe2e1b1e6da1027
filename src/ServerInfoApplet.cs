/*
 * Runs the modal dialog that adds a server to a purchased license or edits an existing server's
 * entry. The parent opens it through InitView, which records the mode and key and opens
 * ServerInfo.aspx as a modal window. In "Update" mode, InitialLoad then loads the existing server
 * license record into the "sLic" component that SetDefaultValues registered. The fields are
 * written to and read back from applet state under matching names, so they survive between
 * requests. SaveServerLicense ties the record to the purchased license, builds its encrypted
 * content, adds or updates it inside a transaction and closes the dialog with the license key for
 * the parent.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ServerApplication;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
namespace Welririx.Core.License{
    public class ServerInfoApplet : UI.Web.ChildVisualApplet{
        public struct ServerInfoAppletErrors
        {
            /// <summary>
            /// Unable to update server license info.
            /// </summary>
            public const long NotUpdateServerLicense = 3012097;
        }

        /// <summary>
        /// Count passed in by the parent as pCount and carried in state.
        /// </summary>
        int licCount;
        /// <summary>
        /// Key of the purchased license. InitView sets it in "Add" mode, and InitialLoad copies it
        /// from the loaded record in "Update" mode; SaveServerLicense loads that license with it.
        /// </summary>
        int licenseKey;
        /// <summary>
        /// Key of the server license record being edited; set only when the mode is not "Add".
        /// </summary>
        int serverLicenseKey;
        /// <summary>
        /// The mode string given by the parent; SaveServerLicense uses it to choose between Add and
        /// Update.
        /// </summary>
        string mode;
        /// <summary>
        /// Processor count of the record as loaded, before any edit.
        /// </summary>
        int orgProcessNum;

        /// <summary>
        /// Called by the parent through CallChildApplet with a key, a free count and a mode. Any
        /// mode other than "Add" stores licKey as a server license key, while InitialLoad loads a
        /// record only for exactly "Update". If the window cannot be opened,
        /// NoApplicableHandlerFound is folded into the result.
        /// </summary>
        public Result InitView(int licKey, int pCount, string mod){
            Result myResult = Result.Success;
            string tmpS = "";

            licCount = pCount;
            mode = mod;

            // Clear the shared component so values from an earlier dialog do not carry over.
            IServerLicense  License = (IServerLicense)this.CompList.GetByID("sLic");
            License.Clear();

            string url = this.PagePath + "/ServerInfo.aspx";
            if(mod.Equals("Add")){
                licenseKey = licKey;
                Strings.LoadLocalString(ref tmpS, this, "AddServerInfo");
                if(!OpenModalWindow(url, 600, 256, tmpS)){
                    myResult += Result.NoApplicableHandlerFound;
                }
            }else{
                serverLicenseKey = licKey;
                Strings.LoadLocalString(ref tmpS, this, "UpdateServerInfo");
                if(!OpenModalWindow(url, 600, 256, tmpS)){
                    myResult += Result.NoApplicableHandlerFound;
                }
            }
            return myResult;
        }

        protected override Result InitialLoad(){
            Result myResult = Result.Success;
            if(mode.Equals("Update")){
                IServerLicense License = (IServerLicense)this.CompList.GetByID("sLic");
                License.ServerLicenseKey = serverLicenseKey;
                myResult = License.LoadByKey();
                // A successful load can still carry NoDataFound; the fields are copied only when a
                // record was actually found.
                if(myResult.IsSuccess && myResult.Code != Result.NoDataFound.Code){
                    licenseKey = License.LicenseKey.LicenseKey;
                    orgProcessNum = License.ProcessorCount;
                }
            }

            return myResult;
        }

        protected override string PageUrl{
            get{
                return this.PagePath + @"/ServerInfo.aspx";
            }
        }

        protected override Result SetDefaultValues(){
            Result myResult = Result.Success;
            myResult = base.SetDefaultValues();

            // Registers the component under "sLic"; the other methods and the page entry in
            // GetMainBusObjPageCollection refer to it by this ID.
            CompList.Add(this.NewComponent("Welririx.Core.License.ServerLicense"), "sLic");

            return myResult;
        }

        protected override Result RetrieveStateSettings(){
            Result myResult = Result.Success;
            myResult = base.RetrieveStateSettings();

            // Restore under the same names SaveStateSettings writes; a renamed key must change in
            // all three state methods.
            licCount = (int)this.GetStateValue("licCount");
            licenseKey = (int)this.GetStateValue("licenseKey");
            serverLicenseKey = (int)this.GetStateValue("serverLicenseKey");
            orgProcessNum = (int)this.GetStateValue("orgProcessNum");
            mode = (string)this.GetStateValue("mode");

            return myResult;
        }

        protected override void SaveStateSettings(bool final){
            base.SaveStateSettings (final);

            this.SaveStateValue("licCount", licCount);
            this.SaveStateValue("licenseKey", licenseKey);
            this.SaveStateValue("serverLicenseKey", serverLicenseKey);
            this.SaveStateValue("orgProcessNum", orgProcessNum);
            this.SaveStateValue("mode", mode);
        }

        protected override void CleanUpStateSettings(){
            base.CleanUpStateSettings ();

            this.ClearStateValue("licCount");
            this.ClearStateValue("licenseKey");
            this.ClearStateValue("serverLicenseKey");
            this.ClearStateValue("orgProcessNum");
            this.ClearStateValue("mode");
        }

        public override Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection BusObjColl){
            BusObjColl = new BusObjPageCollection();
            BusObjColl.Add(new BusObjPageItem("ServerInfo.aspx", "Welririx.Core.License.ServerInfoApplet", "sLic"));
            return Result.Success;
        }

        public Result SaveServerLicense(){
            Result myResult = Result.Success;
            string tmpS = "";
            IPurchasedLicense pLicence;
            // Load the purchased license first; nothing is written if it cannot be loaded.
            pLicence = (IPurchasedLicense)NewComponent("Welririx.Core.License.PurchasedLicense", this.CurrentUser);
            pLicence.LicenseKey = licenseKey;
            myResult += pLicence.LoadByKey();
            if(myResult.IsSuccess){
                IServerLicense serverLicense = (IServerLicense)this.CompList.GetByID("sLic");
                int myCount = 1;
                serverLicense.ProcessorCount = 1;
                if(myCount >= 0){
                    serverLicense.LicenseKey = pLicence;
                    string myLicName = pLicence.LicenseName;
                    // The encrypted content is computed from the server name, processor count,
                    // license name and the user's agency key, so it has to be built after
                    // ProcessorCount is set above.
                    serverLicense.EncryptedContent = serverLicense.getEncryptStr(serverLicense.ServerName, serverLicense.ProcessorCount, myLicName, this.CurrentUser.GetAgencyKey());

                    myResult += serverLicense.BeginTransaction();
                    if(myResult.IsSuccess){
                        try{
                            if(mode.Equals("Add")){
                                myResult += serverLicense.Add();
                            }else{
                                myResult += serverLicense.Update();
                            }

                            if(myResult.IsSuccess){
                                myResult += serverLicense.CommitTransaction();
                                // Commit before closing; the parent's callback receives the
                                // license key as the first value and refreshes its view from it.
                                this.CloseModalView(true, pLicence.LicenseKey, myCount);
                            }else{
                                myResult += serverLicense.RollBackTransaction();
                            }
                        }catch(Exception e){
                            Strings.LoadLocalString(ref tmpS, this, "UpdateLicense");
                            myResult += new Result(ServerInfoAppletErrors.NotUpdateServerLicense, ResultSeverity.Warning, tmpS, e);
                            myResult += serverLicense.RollBackTransaction();
                        }
                    }
                }else{
                    Strings.LoadLocalString(ref tmpS, this, "NotEnoughLicense");
                    OpenMessageBox(tmpS);
                }
            }
            return myResult;
        }

        public void CloseRoleWin(){
            this.CloseModalView();
        }
    }
}
