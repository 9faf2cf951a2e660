/*
 * Asks Windows' WinVerifyTrust whether a file's Authenticode signature verifies, with no UI and
 * with revocation checking that leaves out the root. The path goes into a WINTRUST_FILE_INFO,
 * which WINTRUST_DATA copies into native memory it owns, and that data is copied to native memory
 * for the call. Any exception ends in false, including a missing or empty path. UnmanagedPointer
 * wraps an HGlobal pointer and frees it at most once, on Dispose or finalization.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AsteriskCallManager.Security {
	public static partial class AuthenticodeTools {
		/// <summary>
		/// Checks if a file has a valid digital signature by getting CodeSignerInformation and using Trust.
		/// </summary>
		/// <param name="fileName">The name of the file to verify</param>
		/// <returns>A bool depending on if the file is signed or not</returns>
		public static bool IsTrusted(string fileName) {
			try {
#pragma warning disable CA1416 // Validate platform compatibility
				// No known subject is given in the file info; WINTRUST_ACTION_GENERIC_VERIFY_V2
				// selects the policy for WinVerifyTrust.
				using WINTRUST_FILE_INFO info = new WINTRUST_FILE_INFO(fileName, Guid.Empty);
				using WINTRUST_DATA data = new WINTRUST_DATA(info);
				// The data is copied to native memory only for the call, and the finally block
				// frees it even if WinVerifyTrust throws.
				IntPtr dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
				int result;
				try {
					Marshal.StructureToPtr(data, dataPtr, false);
					result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, dataPtr);
				}
				finally {
					Marshal.FreeHGlobal(dataPtr);
				}

				// Any result other than success, such as an unsigned file or a chain that does not
				// verify, gives false.
				if (result != (int) TrustError.Success)
					return false;
#pragma warning restore CA1416 // Validate platform compatibility
				return true;
			}
			catch (Exception ignored) {
				// The file info constructor throws on an empty or missing path; those errors end
				// here as false.
				return false;
			}
		}
	}

	#region Exported PInvoke structures

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct WINTRUST_FILE_INFO : IDisposable {
		public uint cbStruct;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string pcwszFilePath;
		public IntPtr hFile;
		public IntPtr pgKnownSubject;

		public WINTRUST_FILE_INFO(string fileName, Guid subject)
			: this() {
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException("fileName");

			if (File.Exists(fileName) == false) {
				throw new FileNotFoundException("File not found", fileName);
			}

			// cbStruct gives the API the size of the structure it was handed.
			cbStruct = (uint) Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
			pcwszFilePath = fileName;

			// With Guid.Empty, as IsTrusted passes, nothing is allocated and pgKnownSubject stays
			// zero, so Dispose has nothing to free.
			if (subject != Guid.Empty) {
				pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
				Marshal.StructureToPtr(subject, pgKnownSubject, true);
			}
		}

		public void Dispose() {
			if (pgKnownSubject != IntPtr.Zero) {
				Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
				Marshal.FreeHGlobal(pgKnownSubject);
			}
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct WINTRUST_DATA : IDisposable {
		public uint cbStruct;
		public IntPtr pPolicyCallbackData;
		public IntPtr pSIPCallbackData;
		public UiChoice dwUIChoice;
		public RevocationCheckFlags fdwRevocationChecks;
		public UnionChoice dwUnionChoice;
		public IntPtr pInfoStruct;
		public StateAction dwStateAction;
		public IntPtr hWVTStateData;
		// ReSharper disable once NotAccessedField.Local
		private readonly IntPtr pwszURLReference;
		public TrustProviderFlags dwProvFlags;
		public UIContext dwUIContext;

		public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo) : this() {
			cbStruct = (uint) Marshal.SizeOf(typeof(WINTRUST_DATA));

			// Verify authenticode signature and disable any UI
			dwUIChoice = UiChoice.None;
			dwStateAction = StateAction.Ignore;
			dwProvFlags = TrustProviderFlags.RevocationCheckChainExcludeRoot;

			// Not interested in catalog files
			dwUnionChoice = UnionChoice.File;

			// Set file to verify
			pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
			// This copies the file info, path string included, into the block that Dispose
			// releases.
			Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
		}

		public void Dispose() {
			// DestroyStructure releases the native copy of the path string before the block itself
			// is freed.
			Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
			Marshal.FreeHGlobal(pInfoStruct);
		}
	}

	internal sealed class UnmanagedPointer : IDisposable {
		private IntPtr m_ptr;
		private AllocMethod m_meth;
		internal UnmanagedPointer(IntPtr ptr, AllocMethod method) {
			m_meth = method;
			m_ptr = ptr;
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~UnmanagedPointer() {
			Dispose(false);
		}

		private void Dispose(bool disposing) {
			if (m_ptr != IntPtr.Zero) {
				// Only HGlobal memory is freed; for any other method the pointer is just dropped.
				if (m_meth == AllocMethod.HGlobal) {
					Marshal.FreeHGlobal(m_ptr);
				}

				// Zeroing the pointer makes a second Dispose, or the finalizer after Dispose, do
				// nothing.
				m_ptr = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The conversion hands out the raw pointer; it still refers to freed memory if it is used
		/// after Dispose.
		/// </summary>
		public static implicit operator IntPtr(UnmanagedPointer ptr) {
			return ptr.m_ptr;
		}
	}
	#endregion
}
