/*
 * Records one difference between two schema objects as a tree, holding the object's type, name and
 * operation, a list of properties with the value on each side, and child diffs for nested objects.
 * GetXml turns the tree into XML recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Data.Schema
{
    public class DbSchemaDiff
    {
        public DbSchemaObjectType ObjectType { get; set; }
        public string ObjectName { get; set; }
        public DbOperation Operation { get; set; }
        public List<DbSchemaDiffProperty> Properties { get; set; }
        public List<DbSchemaDiff> Children { get; set; }

        /// <summary>
        /// Both lists start empty so callers can add to them at once. GetXml enumerates both lists
        /// and would throw if either were null.
        /// </summary>
        public DbSchemaDiff()
        {
            Properties = new List<DbSchemaDiffProperty>();
            Children = new List<DbSchemaDiff>();
        }
        
        public DbSchemaDiff(DbOperation operation, DbSchemaObjectType objectType, string objectName)
            : this()
        {
            Operation = operation;
            ObjectType = objectType;
            ObjectName = objectName;
        }


        /// <summary>
        /// Children are grouped by ObjectType in the order each type first appears, with one
        /// element per type named after the enum value. For example, children of types Column,
        /// Index, Column give two elements: Column holds both column diffs and Index holds one.
        /// Each child then calls GetXml again.
        /// </summary>
        public XElement GetXml()
        {
            return new XElement("schema-diff",
                new XAttribute("type", ObjectType),
                new XAttribute("operation", Operation),
                new XAttribute("name", ObjectName),

                new XElement("properties",
                    from p in Properties
                    select new XElement("property",
                        new XAttribute("key", p.Key),
                        new XElement("this-value", p.ThisValue),
                        new XElement("other-value", p.OtherValue)
                    )
                ),

                new XElement("children",
                    from tp in (from d in Children select d.ObjectType).Distinct()
                    select new XElement(tp.ToString(),

                        from c in Children
                        where c.ObjectType == tp
                        select c.GetXml()
                    )
                )
            );
        }
    }
    

    public class DbSchemaDiffProperty
    {
        public string Key { get; set; }
        public Type ValueType { get; set; }

        /// <summary>
        /// These are the two sides of the comparison for Key, and GetXml writes each one as its own
        /// element.
        /// </summary>
        public object ThisValue { get; set; }
        public object OtherValue { get; set; }
    }
}
