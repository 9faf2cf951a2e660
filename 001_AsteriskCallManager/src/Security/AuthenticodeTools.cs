/*
 * Binds WinVerifyTrust from wintrust.dll, the Windows API that checks a file's Authenticode
 * signature. It also names the values the trust data takes: UI choice, revocation checking, the
 * kind of object checked, the state action, provider flags and UI context.
 */
using System;
using System.Runtime.InteropServices;

namespace AsteriskCallManager.Security
{
    /// <summary>
    /// The wintrust.dll call behind IsTrusted and the values it takes.
    /// </summary>
    public static partial class AuthenticodeTools
    {
        /// <summary>
        /// The Guid is marshalled as a pointer to the action ID. The int result is zero only when
        /// the signature verifies, which TrustError.Success names.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// The Authenticode policy that WinVerifyTrust applies.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
    }

    internal enum TrustError { Success = 0 }

    internal enum UiChoice : uint { All = 1, None = 2, NoBad = 3, NoGood = 4 }

    internal enum RevocationCheckFlags : uint { None = 0, WholeChain = 1 }

    internal enum UnionChoice : uint { File = 1, Catalog = 2, Blob = 3, Signer = 4, Certificate = 5 }

    /// <summary>
    /// Verify opens verification state that a later call with Close releases; Ignore keeps no
    /// state.
    /// </summary>
    internal enum StateAction : uint { Ignore = 0, Verify = 1, Close = 2 }

    [Flags]
    internal enum TrustProviderFlags : uint { RevocationCheckChainExcludeRoot = 0x80 }

    internal enum UIContext : uint { Execute = 0, Install = 1 }

    internal enum AllocMethod { HGlobal, CoTaskMem }
}
