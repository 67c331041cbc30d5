/*
 * Wraps a single AutoCAD transaction on one document, along with a disposer for database objects
 * created outside it. Callers call StartTransaction, work through the Transaction property, then
 * end with CommitTransaction or AbortTransaction. Both of those run the callback before ending the
 * transaction. Commit also disposes the tracked objects, while abort leaves them. Dispose aborts
 * any transaction still open, then disposes the tracked objects.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    public class AcadTransactionManager : IDisposable
    {
        Document _acadDoc;
        Transaction _trans;
        DbObjectDisposer _objectDisposer;
        Action _onTransactionDisposed;
        public AcadTransactionManager(Document acadDoc, Action onTransactionDisposed)
        {
            _acadDoc = acadDoc;
            _objectDisposer=new DbObjectDisposer();
            _onTransactionDisposed = onTransactionDisposed;
        }
        public void StartTransaction()
        {
            try
            {
                // Starting while a transaction is open aborts the earlier one, so only one is held
                // at a time.
                if (_trans != null)
                {
                    _trans.Abort();
                }
                if( _acadDoc == null)
                {
                    throw new Exception("Acad doc not set");
                }
                _trans = _acadDoc.TransactionManager.StartTransaction();
            }
            catch (Exception ex)
            {
                // Any failure, including the missing document, is rethrown with this message and
                // the cause as its inner exception.
                throw new Exception("Error in Start Transaction.", ex);
            }
        }

        public Transaction Transaction => _trans;
        public Document AcadDoc => _acadDoc;
        public DbObjectDisposer ObjectDisposer => _objectDisposer;
        

        public void AbortTransaction()
        {

            if (_trans != null)
            {
                // The callback runs while the transaction is still open, before abort or commit.
                _onTransactionDisposed.Invoke();
                _trans.Abort();
                _trans.Dispose();
            }

            // Clearing the field makes later abort, commit or dispose calls skip the transaction
            // work.
            _trans = null;
        }

        public void CommitTransaction()
        {
            if (_trans != null)
            {
                _onTransactionDisposed.Invoke();
                _trans.Commit();
                _trans.Dispose();
                // Tracked objects are released only after a successful commit;
                // transaction-resident ones are skipped by the disposer.
                _objectDisposer.Dispose();
            }
            _trans = null;
        }


        public void Dispose()
        {
            if (_trans != null)
            {
                _trans.Abort();
                _trans.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();            
            }
            _trans = null;
            _objectDisposer.Dispose();
        }
    }
}
