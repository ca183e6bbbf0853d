/*
 * Base board message: BuildData yields an empty frame, and ParseData stamps LastUpdateDateTime
 * with local time and reports NoError. Derived types override these and the two ToString hooks,
 * while the constructor starts both string fields as empty rather than null.
 */
using System;
using CommonException.Data;

namespace Robotic.Com232
{
    public class BoardData : IBoardData
    {
        public DateTime LastUpdateDateTime { get; set; }
        public byte FunctionCode { get; set; }
        public void SetTime() => LastUpdateDateTime = DateTime.Now;
        public string BoardDataId { get; set; }
        public bool AnswerOk { get; set; }
        public ErrorCodesBoardDriverIndex ErrCode { get; set; }
        public string ErrMsg { get; set; }
        protected const string LogDataSeparator = " & ";

        public BoardData()
        {
            BoardDataId = "";
            ErrMsg = "";
        }
        public virtual byte[] BuildData()
        {
            return new byte[0];
        }
        /// <summary>
        /// An override that skips this base call leaves LastUpdateDateTime unchanged.
        /// </summary>
        public virtual ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            SetTime();
            return ErrorCodesBoardDriverIndex.NoError;
        }
        
        public virtual string ParsedDataToString() => String.Empty;
        public virtual string BuiltDataToString() => String.Empty;
    }
}
