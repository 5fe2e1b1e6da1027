// Stand-in of the application framework's host: builds pages from their views, keeps the open
// windows and runs the applets' lifecycle for the commands of a console host or a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Search;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    /// <summary>A page or user control made from an .aspx/.ascx file, and its controls by ID.</summary>
    internal class View
    {
        static readonly Dictionary<Type, Type> derived = new Dictionary<Type, Type>();

        public object Root;
        public readonly Dictionary<string, ViewControl> Controls = new Dictionary<string, ViewControl>();

        /// <summary>Inherits names the code-behind class (an abstract one is derived at run time);
        /// each &lt;wx:Type id="…"/&gt; makes a control with its attributes, in the field of that id.</summary>
        public static View Load(string file)
        {
            string text = File.ReadAllText(file);
            Type type = BusinessObject.FindType(Regex.Match(text, "Inherits=\"([^\"]+)\"").Groups[1].Value);
            var view = new View { Root = Activator.CreateInstance(type.IsAbstract ? Derive(type) : type) };
            var open = new Stack<object>();
            foreach (Match tag in Regex.Matches(text, @"<(/?)wx:(\w+)((?:\s+\w+=""[^""]*"")*)\s*(/?)>"))
            {
                if (tag.Groups[1].Value == "/")
                {
                    open.Pop();
                    continue;
                }
                Type controlType = typeof(ViewControl).Assembly.GetType("Welririx.UI.Web.Controls." + tag.Groups[2].Value);
                object control = Activator.CreateInstance(controlType);
                string id = null;
                foreach (Match attribute in Regex.Matches(tag.Groups[3].Value, @"(\w+)=""([^""]*)"""))
                {
                    string name = attribute.Groups[1].Value;
                    if (name == "id") id = attribute.Groups[2].Value;
                    PropertyInfo property = controlType.GetProperty(name);
                    if (property != null && property.PropertyType == typeof(string)) property.SetValue(control, attribute.Groups[2].Value);
                }
                if (control is DropDownItem item) ((DropDownBox)open.Peek()).Items.Add(item);
                if (control is ViewControl viewControl)
                {
                    viewControl.ID = id;
                    view.Controls[id] = viewControl;
                }
                for (Type t = view.Root.GetType(); t != null; t = t.BaseType)
                {
                    t.GetField(id, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(view.Root, control);
                }
                if (tag.Groups[4].Value != "/") open.Push(control);
            }
            foreach (string step in new[] { "OnInit", "OnLoad" })
            {
                typeof(System.Web.UI.Control).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view.Root, new object[] { EventArgs.Empty });
            }
            return view;
        }

        static Type Derive(Type type)
        {
            if (!derived.TryGetValue(type, out Type result))
            {
                var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ASP." + type.Name), AssemblyBuilderAccess.Run).DefineDynamicModule("ASP");
                var builder = module.DefineType("ASP." + type.Name, TypeAttributes.Public, type);
                builder.DefineDefaultConstructor(MethodAttributes.Public);
                derived[type] = result = builder.CreateType();
            }
            return result;
        }
    }

    /// <summary>The framework's part: the session, the open windows (the top one takes the
    /// commands) and the message boxes raised since they were last read.</summary>
    public class AppHost : IDisposable
    {
        readonly List<VisualApplet> windows = new List<VisualApplet>();

        /// <param name="database">The SQLite file; a new one gets the schema files.</param>
        public AppHost(string database, params string[] schemaFiles)
        {
            User = new SessionUser(0, new DBProvider(database, schemaFiles));
        }

        public SessionUser User { get; }
        /// <summary>Where the views are.</summary>
        public string PagePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public List<string> Messages { get; } = new List<string>();
        public VisualApplet Top => windows.LastOrDefault();

        /// <summary>A person in the user directory.</summary>
        public void AddUser(int key, string userName, string firstName, string lastName, string department, string section, string supervisor) =>
            User.GetProvider().Execute("INSERT INTO AccessUser VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                key, userName, firstName, lastName, department, section, supervisor);

        /// <summary>Starts an applet by its full type name; InitView gets the args.</summary>
        public Result Open(string typeName, params object[] args) => OpenWindow(typeName, null, args);

        internal Result OpenWindow(string typeName, EventDelegate callback, object[] args, DBOperativeCollection operatives = null)
        {
            var applet = (VisualApplet)Activator.CreateInstance(BusinessObject.FindType(typeName));
            applet.Host = this;
            applet.CurrentUser = User;
            applet.Callback = callback;
            if (operatives != null) ((SearchApplet)applet).Operatives = operatives;
            windows.Add(applet);
            return applet.Open(args);
        }

        /// <summary>Types into an EditBox, chooses in a drop-down or clicks a tree node; a control
        /// with a Command then runs that method.</summary>
        public Result Set(string id, string value)
        {
            ViewControl control = Control(id);
            control.Value = value;
            return control.Command == null ? Result.Success : Call(control.Command);
        }

        /// <summary>A control of the top window.</summary>
        public ViewControl Control(string id) => Top.View.Controls[id];

        GridState Grid(string id) => ((Grid)Control(id)).State;

        /// <summary>Selects these rows (1-based), and no others.</summary>
        public void Select(string grid, params int[] rows)
        {
            GridState state = Grid(grid);
            List<GridState.GridRow> all = state.Rows;
            state.SelectedRows.Clear();
            state.SelectedRows.AddRange(rows.Select(r => all[r - 1]));
        }

        public void Edit(string grid, int row, string column, string value)
        {
            GridState state = Grid(grid);
            GridState.GridRow edited = state.Rows[row - 1];
            edited.Cells[column].Value = value;
            state.UpdatedRows.Add(edited);
        }

        public void Delete(string grid, int row)
        {
            GridState state = Grid(grid);
            GridState.GridRow deleted = state.Rows[row - 1];
            state.DeletedKeys.Add(state.KeyOf(deleted));
            state.SelectedRows.RemoveAll(r => r.Row == deleted.Row);
            state.Data.Rows.Remove(deleted.Row);
        }

        /// <summary>What a button, menu command or grid link does: the top window's method.</summary>
        public Result Call(string method, params string[] args) => Run(Top, () => Top.Invoke(method, args));

        Result Run(VisualApplet applet, Func<Result> action)
        {
            Result result = applet.Fire(action);
            if (applet.Closed)
            {
                windows.Remove(applet);
                applet.Finish();
                if (applet.CallbackArgs != null && applet.Callback != null)
                    result += Run(Top, () => applet.Callback(applet.CallbackArgs));
            }
            return result;
        }

        /// <summary>The top window: title, each control's value, grid rows and tree nodes.</summary>
        public string Show()
        {
            if (Top == null) return "(home page)";
            string title = Top.Title ?? (Top.Page as Controls.Page)?.HeaderTitle;
            var lines = new List<string> { "[" + Top.GetType().Name + "] " + title };
            lines.AddRange(Top.View.Controls.Values.Select(c => c.Show()).Where(s => s != null));
            return string.Join(Environment.NewLine, lines);
        }

        public void Dispose() => User.GetProvider().Dispose();
    }
}
