/*
 * Every board data record implements this contract. BuildData yields a byte array and ParseData
 * takes one and returns an ErrorCodesBoardDriverIndex. The properties keep the function code, the
 * answer status, the error code and message, and the last update time.
 */
using CommonException.Data;
using System;

namespace Robotic.Com232
{
    public interface IBoardData
    {
        ErrorCodesBoardDriverIndex ParseData(byte[] dataArray);
        byte[] BuildData();
        void SetTime();

        string ParsedDataToString();
        string BuiltDataToString();

        DateTime LastUpdateDateTime { get; set; }
        byte FunctionCode { get; set; }
        string BoardDataId { get; }
        bool AnswerOk { get; set; }
        ErrorCodesBoardDriverIndex ErrCode { get; set; }
        string ErrMsg { get; set; }
    }
}
