/*
 * Declares an exception for a requested cancellation; its constructors only pass any message and
 * inner exception on to Exception.
 */
using System;

namespace Belretec.Dalretro.CADServices;

public class CancelRequestedException : Exception
{
    public CancelRequestedException()
    {
    }

    public CancelRequestedException(string message)
        : base(message)
    {
    }

    public CancelRequestedException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
