using System;
using System.Runtime.InteropServices;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Authenticode check of a file's embedded signature through wintrust.dll. Without Windows the
    /// call throws (DllNotFoundException), and the caller refuses the file.
    /// </summary>
    public static class WinTrust
    {
        /// <summary>
        /// This is WINTRUST_ACTION_GENERIC_VERIFY_V2, the Authenticode policy for an embedded
        /// signature.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WtdUiNone = 2;
        private const uint WtdRevokeNone = 0;
        private const uint WtdChoiceFile = 1;
        private const uint WtdStateActionVerify = 1;
        private const uint WtdStateActionClose = 2;

        /// <summary>
        /// Unicode, so the path is marshalled as the wide string the API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and widths must match the native WINTRUST_DATA; cbStruct tells the API how
        /// much of it is present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Returns true only when WinVerifyTrust accepts the file's embedded signature.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            fileInfo.pcwszFilePath = fileName;
            // WinTrustData holds the file info by pointer, so it needs a native copy.
            // StructureToPtr also makes a native copy of the path, which DestroyStructure frees
            // below.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WinTrustData data = new WinTrustData();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
                data.dwUIChoice = WtdUiNone;
                data.fdwRevocationChecks = WtdRevokeNone;
                data.dwUnionChoice = WtdChoiceFile;
                data.pFile = pFile;
                data.dwStateAction = WtdStateActionVerify;
                int result = WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, ref data);
                // The close call releases the state data that the verify call left in
                // hWVTStateData; its result is ignored.
                data.dwStateAction = WtdStateActionClose;
                WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, ref data);
                // Zero is success. Anything else, an unsigned or missing file included, refuses
                // the file.
                return result == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
