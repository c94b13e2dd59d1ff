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
                case 0xE0000A01:
                    return "Not allowed in the global script's run state";
                default:
                    return "error code 0x" + code.ToString("X8");
            }
        }
    }
}
