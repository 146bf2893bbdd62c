using RemotePLC.Utilities;

namespace RemotePLC.Models
{
    public enum ErrorType
    {
        Error,
        Warning
    }

    /// <summary>
    /// One record of the PLC's error history.
    /// </summary>
    public class PLCError
    {
        public int Code { get; set; }
        public string Message { get; set; }
        // "yyyy/MM/dd HH:mm:ss", so records sort by it as text.
        public string Timestamp { get; set; }
        public ErrorType Type { get; set; }
        public ImageSource ImgSrcErrorType { get; set; }

        /// <summary>
        /// An 8-byte record: error code (big-endian), then year - 2000, month, day, hour, minute
        /// and second. An empty record (code 0) or a bad date gives null.
        /// </summary>
        public static PLCError Parse(byte[] data, int offset)
        {
            if (data == null || offset + 8 > data.Length)
            {
                return null;
            }
            int code = data[offset] << 8 | data[offset + 1];
            Error err = ErrorTable.Get((ushort)code);
            if (err == null)
            {
                return null;
            }
            try
            {
                DateTime time = new DateTime(2000 + data[offset + 2], data[offset + 3], data[offset + 4], data[offset + 5], data[offset + 6], data[offset + 7]);
                return new PLCError
                {
                    Code = code,
                    Message = err.Message,
                    Timestamp = time.ToString("yyyy/MM/dd HH:mm:ss"),
                    Type = err.Type == 0 ? ErrorType.Error : ErrorType.Warning
                };
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The error for a PLC error code: its message from PLCErrorCatalog, and Type 0 (error) for
    /// the fatal codes or 1 (warning) for the others; null for code 0, no error.
    /// </summary>
    internal static class ErrorTable
    {
        public static Error Get(ushort code)
        {
            if (code == 0)
            {
                return null;
            }
            bool fatal = (code >= (int)ErrorCode.E100 && code < (int)ErrorCode.E110) || (code >= (int)ErrorCode.E300 && code <= (int)ErrorCode.E308);
            var field = typeof(PLCErrorCatalog).GetField("PLCERR_" + code.ToString("000"));
            return new Error(code, fatal ? 0 : 1, field != null ? (string)field.GetValue(null) : "Error " + code, field != null);
        }
    }
}
