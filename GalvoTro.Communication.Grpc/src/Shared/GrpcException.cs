/*
 * Exception that carries a numeric error code alongside the message passed to the base Exception.
 */
using System;

namespace GalvoTro.Communication.Grpc.Shared
{
    public class GrpcException : Exception
    {
        public uint ErrorCode { get; }

        public GrpcException(uint errorCode, string Message) : base(Message)
        {
            ErrorCode = errorCode;
        }
    }
}
