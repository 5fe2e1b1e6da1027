// Stand-in of the application framework's user directory (Welririx.Core.AccessControl): a
// person read from table AccessUser (AccessControl.sql).
using System;
using System.Data;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        int UserKey { get; set; }
        string UserName { get; }
        Result Load();
    }

    public class AccessUser : BusinessObject, IAccessUser
    {
        public int UserKey { get; set; }
        public string UserName { get; private set; } = "";

        public Result Load()
        {
            DataTable rows = GetProvider().Query("SELECT UserName FROM AccessUser WHERE UserKey = @p0", UserKey);
            if (rows.Rows.Count == 0) return Result.NoDataFound;
            UserName = (string)rows.Rows[0][0];
            return Result.Success;
        }
    }
}
