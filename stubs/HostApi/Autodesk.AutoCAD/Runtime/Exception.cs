// Stand-in for the CAD host's exception (Autodesk.AutoCAD.Runtime.Exception) and its error status codes.
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        KeyNotFound,
        DuplicateRecordName,
        NullObjectId,
        UnknownHandle,
        WasErased,
        NoActiveTransactions,
        AlreadyInDb,
        NotInDatabase,
        FileNotFound,
        BadDwgFile,
        InvalidExtents,
        NotApplicable
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus)
        {
        }
    }
}
