using System;
using PelroBex.Data;
using PelroBex.Util.Cache;

namespace Tests.PelroBex
{
    /// <summary>
    /// The entity a using application hands in: mapped by MappingDbFactory to the item table.
    /// </summary>
    public class Item : Cacheable
    {
        public long Id { get; set; }
        public DateTime Modified { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }

        public Item() { }

        public Item(string name, int quantity)
        {
            Name = name;
            Quantity = quantity;
            Modified = DateTime.Now;
        }
    }

    /// <summary>
    /// Its broker: "Default" on MariaDB, "Sqlite" on SQLite (tornenia/brokers in App.config).
    /// </summary>
    public class ItemBroker : WebServiceRelationshipCachingBroker<Item>
    {
        public ItemBroker() { }

        public ItemBroker(string name)
        {
            mName = name;
        }

        public static ItemBroker Named(string name)
        {
            return (ItemBroker)Instance(typeof(ItemBroker), name);
        }
    }
}

namespace Tests.PelroBex
{
    /// <summary>
    /// An entity kept in an XML file (connection "Xml"); XML values are text, so its fields are.
    /// </summary>
    public class Note : Cacheable
    {
        public long Id { get; set; }
        public DateTime Modified { get; set; }
        public string Title { get; set; }
    }

    public class NoteBroker : WebServiceRelationshipCachingBroker<Note>
    {
        public NoteBroker() { }

        public NoteBroker(string name)
        {
            mName = name;
        }
    }
}
