// Stand-in of the application framework's business layer (Welririx.Core.Business): the base
// component and collection that the module's own components build on, and the component list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public interface IBusinessObject
    {
        DBProvider GetProvider();
        Result BeginTransaction();
        Result CommitTransaction();
        Result RollBackTransaction();
        void Clear();
    }

    public interface IBusinessCollection : IBusinessObject, IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
    }

    /// <summary>Holds the session user; the components write their own SQL.</summary>
    public abstract class BusinessObject : IBusinessObject
    {
        public SessionUser CurrentUser { get; set; }
        public DBProvider GetProvider() => CurrentUser.GetProvider();
        public Result BeginTransaction() => GetProvider().BeginTransaction();
        public Result CommitTransaction() => GetProvider().CommitTransaction();
        public Result RollBackTransaction() => GetProvider().RollBackTransaction();
        public virtual void Clear() { }

        /// <summary>Creates a component by its full type name, for the given user.</summary>
        public static object Create(string typeName, SessionUser user)
        {
            object component = Activator.CreateInstance(FindType(typeName));
            ((BusinessObject)component).CurrentUser = user;
            return component;
        }

        /// <summary>The type of that full name in the loaded assemblies.</summary>
        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
    }

    public abstract class BusinessCollection : BusinessObject, IBusinessCollection
    {
        protected readonly ArrayList Items = new ArrayList();
        public int Count => Items.Count;
        public object this[int index] => Items[index];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
        public override void Clear() => Items.Clear();
    }

    /// <summary>The components of an applet, by their IDs.</summary>
    public class ComponentList
    {
        readonly SessionUser user;
        internal readonly Dictionary<string, object> ByID = new Dictionary<string, object>();

        public ComponentList(SessionUser user)
        {
            this.user = user;
        }

        public void Add(string typeName, string id) => ByID[id] = BusinessObject.Create(typeName, user);
        public void Add(object component, string id) => ByID[id] = component;
        public object GetByID(string id) => ByID[id];
    }
}
