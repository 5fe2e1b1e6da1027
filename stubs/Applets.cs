// Stand-in of the application framework's applets (Welririx.UI.Web, Welririx.Search): the
// lifecycle that the framework runs around an applet, its page, state, messages and windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Search;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
    public class BusObjPageItem
    {
        public BusObjPageItem(string page, string appletType, string componentId)
        {
            Page = page;
            AppletType = appletType;
            ComponentId = componentId;
        }

        public string Page { get; }
        public string AppletType { get; }
        public string ComponentId { get; }
    }

    public class BusObjPageCollection : List<BusObjPageItem> { }

    public class ViewContext
    {
        public System.Web.UI.Page Page { get; internal set; }
    }

    public abstract class VisualApplet
    {
        readonly Hashtable state = new Hashtable();
        internal AppHost Host;
        internal View View;
        internal string ViewUrl;
        internal string Title;
        internal EventDelegate Callback;
        internal bool Closed;
        internal object[] CallbackArgs;

        public SessionUser CurrentUser { get; internal set; }
        protected ComponentList CompList { get; private set; }
        public string PagePath => Host.PagePath;
        public System.Web.UI.Page Page => View.Root as System.Web.UI.Page;
        public ViewContext VContext => new ViewContext { Page = Page };

        protected virtual string PageUrl => null;
        public virtual Result InitView() => SetViewPage(PageUrl);
        protected virtual Result SetDefaultValues() => Result.Success;
        protected virtual Result InitialLoad() => Result.Success;
        protected virtual Result RetrieveStateSettings() => Result.Success;
        protected virtual void SaveStateSettings(bool final) { }
        protected virtual void CleanUpStateSettings() { }
        public abstract Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl);

        protected Result SetViewPage(string url)
        {
            ViewUrl = url;
            return Result.Success;
        }

        protected object GetStateValue(string key) => state[key];
        protected void SaveStateValue(string key, object value) => state[key] = value;
        protected void ClearStateValue(string key) => state.Remove(key);

        protected object NewComponent(string typeName) => NewComponent(typeName, CurrentUser);
        protected object NewComponent(string typeName, SessionUser user) => BusinessObject.Create(typeName, user);

        protected System.Web.UI.Control FindControl(string id) => View.Controls.TryGetValue(id, out ViewControl c) ? c : null;
        protected object GetControlValue(string id) => View.Controls.TryGetValue(id, out ViewControl c) ? c.Value : null;

        protected Result SetControlValue(string id, object value)
        {
            View.Controls[id].Value = value;
            return Result.Success;
        }

        protected void OpenMessageBox(string text) => Host.Messages.Add(text);
        protected string LoadLocalString(string key) => Welririx.Core.ServerApplication.Strings.LoadLocalString(key, this);

        protected void ReturnToHomePage() => Closed = true;
        protected void CloseModalView() => Closed = true;

        /// <summary>Closes this window; with true the parent's delegate then runs with the args.</summary>
        protected void CloseModalView(bool runCallback, params object[] args)
        {
            Closed = true;
            CallbackArgs = runCallback ? args : null;
        }

        protected Result CallChildApplet(string typeName, EventDelegate callback, params object[] args) =>
            Host.OpenWindow(typeName, callback, args);

        protected bool OpenModalWindow(string url, int width, int height, string title)
        {
            ViewUrl = url;
            Title = title;
            return true;
        }

        /// <summary>Opens the user search with the given filter view, limited by the operatives.</summary>
        protected Result OpenCustomSearchWindow(EventDelegate callback, bool multiSelect, bool modal, string filterUrl, DBOperativeCollection operatives = null) =>
            Host.OpenWindow(typeof(UserSearchApplet).FullName, callback, new object[] { true, filterUrl }, operatives);

        /// <summary>Open: defaults, InitView, the page from its view, InitialLoad, bindings, state.</summary>
        internal Result Open(object[] args)
        {
            CompList = new ComponentList(CurrentUser);
            Result result = SetDefaultValues();
            result += Invoke("InitView", args);
            View = View.Load(ViewUrl ?? PageUrl);
            result += InitialLoad();
            ComponentsToControls();
            SaveStateSettings(false);
            return result;
        }

        /// <summary>An event: state back, controls to components, the action, and back again.</summary>
        internal Result Fire(Func<Result> action)
        {
            Result result = RetrieveStateSettings();
            ControlsToComponents();
            result += action();
            if (!Closed)
            {
                ComponentsToControls();
                SaveStateSettings(false);
            }
            foreach (Grid grid in View.Controls.Values.OfType<Grid>()) grid.State.ClearChanges();
            return result;
        }

        internal void Finish()
        {
            SaveStateSettings(true);
            CleanUpStateSettings();
        }

        /// <summary>Runs the public method of that name and number of arguments.</summary>
        internal Result Invoke(string name, object[] args)
        {
            MethodInfo method = GetType().GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length);
            object[] values = method.GetParameters()
                .Select((p, i) => p.ParameterType == typeof(object) ? args[i] : Convert.ChangeType(args[i], p.ParameterType))
                .ToArray();
            return method.Invoke(this, values) as Result ?? Result.Success;
        }

        IEnumerable<(ViewControl control, object component, PropertyInfo property)> Bindings()
        {
            GetMainBusObjPageCollection(out BusObjPageCollection pages);
            foreach (ViewControl control in View.Controls.Values.Where(c => c.DataField != null))
            {
                string[] parts = control.DataField.Split('.');
                if (!pages.Any(p => p.ComponentId == parts[0])) continue;
                object component = CompList.GetByID(parts[0]);
                yield return (control, component, component.GetType().GetProperty(parts[1]));
            }
        }

        void ComponentsToControls()
        {
            foreach (var b in Bindings()) b.control.Value = b.property.GetValue(b.component);
        }

        void ControlsToComponents()
        {
            foreach (var b in Bindings())
            {
                object value = b.control.Value;
                if (value == null && b.property.PropertyType.IsValueType) continue;
                b.property.SetValue(b.component, value == null ? "" : Convert.ChangeType(value, b.property.PropertyType));
            }
        }
    }

    /// <summary>An applet shown in a child window of another.</summary>
    public abstract class ChildVisualApplet : VisualApplet { }
}

namespace Welririx.Search
{
    using Welririx.UI.Web;

    /// <summary>Searches table AccessUser: each filter EditBox bound to "AccessUser.Column" with a
    /// value adds Column LIKE value%, each operative Column IN / NOT IN (…); rows go to the filter
    /// view's grid, keyed on AccessUser.UserKey.</summary>
    public abstract class SearchApplet : VisualApplet
    {
        internal DBOperativeCollection Operatives = new DBOperativeCollection();

        public Result InitView(bool multiSelect, string filterUrl) => SetViewPage(filterUrl);

        public virtual Result PerformSearch() => PerformSearchAddingWhereOps(new DBOperativeCollection());

        public Result PerformSearchAddingWhereOps(DBOperativeCollection operatives)
        {
            var where = new List<string>();
            var args = new List<object>();
            foreach (EditBox box in View.Controls.Values.OfType<EditBox>())
            {
                if (box.DataField == null || !box.DataField.StartsWith("AccessUser.") || box.Text == "") continue;
                where.Add(box.DataField.Substring(11) + " LIKE @p" + args.Count);
                args.Add(box.Text + "%");
            }
            foreach (IDOperativeByCommonID op in Operatives.Concat(operatives))
            {
                var names = new List<string>();
                foreach (object value in op.Values)
                {
                    names.Add("@p" + args.Count);
                    args.Add(value);
                }
                string column = op.Field.Substring(op.Field.IndexOf('.') + 1);
                where.Add(column + (op.Operator == ComparisonOperator.NotIn ? " NOT IN (" : " IN (") + string.Join(", ", names) + ")");
            }
            string columns = string.Join(", ", new[] { "UserKey", "UserName", "FirstName", "LastName", "Department", "Section", "Supervisor" }
                .Select(c => c + " AS \"AccessUser." + c + "\""));
            string sql = "SELECT " + columns + " FROM AccessUser" + (where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", where)) + " ORDER BY UserKey";
            GridState grid = View.Controls.Values.OfType<Grid>().First().State;
            grid.SetKeyColumn(new GridColumn("AccessUser.UserKey", "", null));
            grid.AddData(CurrentUser.GetProvider().Query(sql, args.ToArray()));
            return Result.Success;
        }

        /// <summary>The search window's OK: closes it and hands the result grid to the caller.</summary>
        public Result OK()
        {
            CloseModalView(true, View.Controls.Values.OfType<Grid>().First().State);
            return Result.Success;
        }
    }

    /// <summary>The user search window that OpenCustomSearchWindow opens.</summary>
    public class UserSearchApplet : SearchApplet
    {
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            return Result.Success;
        }
    }
}
