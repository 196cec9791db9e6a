using System;
using System.Collections;
using System.Web.Services;
using PelroBex.Data;
using PelroBex.Util;
using PelroBex.Util.Cache;

namespace Example
{
    /// <summary>
    /// An entity of the using application, kept in the item table.
    /// </summary>
    public class Item : Cacheable
    {
        public long Id { get; set; }
        public DateTime Modified { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Its broker, published as Items.asmx in the namespace that WsFactoryImpl calls (Mono reads
    /// the attribute from the published class itself).
    /// </summary>
    [WebService(Namespace = "http://schemas.example/tornenia/xmlns-2.4-schema")]
    public class ItemService : WebServiceRelationshipCachingBroker<Item>
    {
        public ItemService() { }

        public ItemService(string name)
        {
            mName = name;
        }
    }
}

namespace Example.Actions
{
    /// <summary>
    /// /item/view/{id}.do: the item, shown by item.aspx. "home" redirects to the index page,
    /// "old" moves permanently to item 1, "away" leaves for another host.
    /// </summary>
    public class ItemViewAction : PelroBex.Util.Action
    {
        protected override void Validate(object[] args, IDictionary variables)
        {
            long id;
            if (!long.TryParse((string)args[0], out id) && Array.IndexOf(new[] { "home", "old", "away" }, args[0]) < 0)
                throw new ActionValidationException("Not an item number: " + args[0]);
        }

        protected override void Acl(object[] args, IDictionary variables) { }

        protected override void Fetch(object[] args, IDictionary variables)
        {
            long id;
            if (long.TryParse((string)args[0], out id))
                variables["item"] = ((ItemService)ItemService.Instance(typeof(ItemService), "Default")).Get(id);
        }

        protected override void Persist(object[] args, IDictionary variables) { }

        protected override string WrapUp(object[] args, IDictionary variables)
        {
            if (variables.Contains(ACTION_VALIDATION_EXCEPTION)) return "notfound.aspx";
            switch ((string)args[0])
            {
                case "home": return ":/index.aspx";
                case "old": return "::/item/view/1.do";
                case "away": return "http://127.0.0.1:18451/hello.txt";
                default: return "item.aspx";
            }
        }
    }

    /// <summary>
    /// Where a URL naming no known action goes.
    /// </summary>
    public class ActionNotfoundAction : PelroBex.Util.Action
    {
        protected override void Validate(object[] args, IDictionary variables) { }
        protected override void Acl(object[] args, IDictionary variables) { }
        protected override void Fetch(object[] args, IDictionary variables) { }
        protected override void Persist(object[] args, IDictionary variables) { }

        protected override string WrapUp(object[] args, IDictionary variables)
        {
            return "notfound.aspx";
        }
    }
}
