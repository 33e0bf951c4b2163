using System;
using System.Runtime.InteropServices;

namespace NXExchangeShared.Credentials
{
    /// <summary>
    /// Reads credentials persisted in the Windows Credential Manager.
    /// </summary>
    public static class CredentialManagerWrapper
    {
        /// <summary>
        /// The generic credential stored under the label, or null when there is none.
        /// </summary>
        public static Credential ReadCredential(string applicationName)
        {
            IntPtr nCredPtr;
            if (!CredRead(applicationName, CredentialType.Generic, 0, out nCredPtr))
            {
                return null;
            }
            try
            {
                NativeCredential cred = (NativeCredential)Marshal.PtrToStructure(nCredPtr, typeof(NativeCredential));
                string password = cred.CredentialBlobSize > 0 ? Marshal.PtrToStringUni(cred.CredentialBlob, (int)cred.CredentialBlobSize / 2) : string.Empty;
                return new Credential((CredentialType)cred.Type, Marshal.PtrToStringUni(cred.TargetName), Marshal.PtrToStringUni(cred.UserName), password);
            }
            finally
            {
                CredFree(nCredPtr);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeCredential
        {
            public uint Flags;
            public uint Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);
    }
}
