// Stand-in for Dapper.Contrib.Extensions (the package does not restore here):
// only the mapping attributes that the AGM/Db*.cs classes carry.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>Names the table a class maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; }
    }

    /// <summary>Marks a property that is not a column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }
}
