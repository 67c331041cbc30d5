/*
 * Collects disposable objects without duplicates and disposes them together, leaving alone
 * database objects that are already disposed or owned by a transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Belretec.Dalretro.CADServices
{
    public class DbObjectDisposer : List<IDisposable>, IDisposable
    {
        public void AddCollection(DBObjectCollection collection)
        {
            foreach (DBObject item in collection)
            {
                Add(item);
            }
        }
        public void AddCollection(List<Curve> collection)
        {
            // Each Curve is added through the duplicate-checking Add below.
            foreach (DBObject item in collection)
            {
                Add(item);
            }
        }
        /// <summary>
        /// This hides List.Add rather than overriding it, so calls made through a List reference
        /// skip the duplicate check.
        /// </summary>
        public void Add(IDisposable item)
        {
            if (!Contains(item))
            {
                base.Add(item);
            }
        }

        public void Dispose()
        {
            // The list is not cleared, so a second Dispose visits the same items again.
            foreach (IDisposable item in this)
            {
                if (item != null)
                {
                    if (item is DBObject)
                    {
                        DBObject dbObject = item as DBObject;
                        // Transaction-resident objects are left for their transaction to release.
                        if (!dbObject.IsDisposed && !dbObject.IsTransactionResident)
                        {
                            dbObject.Dispose();
                        }
                    }
                    else
                    {
                        item.Dispose();
                    }
                }
            }
        }
    }
}
