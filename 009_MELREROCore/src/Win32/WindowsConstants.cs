/*
 * Win32 error and machine-type codes the library compares native results against.
 */
namespace MELRERO.Core.Win32
{
    internal static class WindowsConstants
    {
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_NONE_MAPPED = 1332;
        public const uint NERR_Success = 0;
        public const ushort IMAGE_FILE_MACHINE_AMD64 = 0x8664;
        public const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;
    }
}
