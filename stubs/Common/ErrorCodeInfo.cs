// Stand-in for the error code table: a text for an error code.
namespace Apps.ErrorCode
{
    public static class ErrorCodeInfo
    {
        public static string GetErrorInfo(int code)
        {
            switch (unchecked((uint)code))
            {
                case 0xE0000705:
                    return "Licence not activated";
                case 0xE0000706:
                    return "Licence expired";
                default:
                    return "error code 0x" + code.ToString("X8");
            }
        }
    }
}
