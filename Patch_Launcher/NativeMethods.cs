/*
 * Declares kernel32's CreateSymbolicLink; its one-byte result is marshalled as I1, and
 * SetLastError keeps the failure code.
 */
namespace Patch_Launcher {
  using System.Runtime.InteropServices;

  internal static class NativeMethods {
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    internal static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);
  }
}
