// Stand-in for the CAD host's documents (Autodesk.AutoCAD.ApplicationServices; the host cannot run here):
// the open drawing with its editor, transaction manager and lock, and the document manager's events.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public enum DocumentLockMode
    {
        NotLocked,
        Write
    }

    public class Document : DisposableWrapper
    {
        private int _locks;

        internal Document(Database database)
        {
            Database = database;
            TransactionManager = new TransactionManager(database);
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager { get; }

        // Set by the host program to the command it runs; a lock taken while the document was
        // unlocked raises DocumentLockModeChanged with it as GlobalCommandName.
        public string CommandInProgress { get; set; } = "";

        public DocumentLock LockDocument()
        {
            if (_locks++ == 0)
            {
                Core.Application.DocumentManager.OnLockModeChanged(this);
            }
            return new DocumentLock(this);
        }

        public DocumentLockMode LockMode()
        {
            return _locks == 0 ? DocumentLockMode.NotLocked : DocumentLockMode.Write;
        }

        internal void Unlock()
        {
            _locks--;
        }

        // The text is typed at the command line: each space or newline is an Enter.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Editor.Type(command);
        }
    }

    public class DocumentLock : DisposableWrapper
    {
        private readonly Document _document;

        internal DocumentLock(Document document)
        {
            _document = document;
        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                _document.Unlock();
            }
            base.Dispose();
        }
    }

    // Hands the host's database transactions to the document, and graphics flushes (no display here) to nothing.
    public class TransactionManager : DatabaseServices.TransactionManager
    {
        public TransactionManager(Database database) : base(database)
        {
        }

        public void QueueForGraphicsFlush()
        {
        }

        public void FlushGraphics()
        {
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }

        public event DocumentCollectionEventHandler DocumentToBeDeactivated;

        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        internal void OnLockModeChanged(Document document)
        {
            DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs(document.CommandInProgress));
        }

        public Task ExecuteInCommandContextAsync(Func<object, Task> callback, object data)
        {
            return callback(data);
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentActivationChangedEventArgs : EventArgs
    {
    }

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        public DocumentLockModeChangedEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
}
