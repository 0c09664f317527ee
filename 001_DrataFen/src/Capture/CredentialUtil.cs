using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace DrataFen.Capture
{
    /// <summary>
    /// Keeps a user name and password as a generic credential in the Windows Credential Manager,
    /// under a target name, for the current user on this machine.
    /// </summary>
    public static class CredentialUtil
    {
        private const int CRED_TYPE_GENERIC = 1;
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// Stores (or replaces) the credential of the target. Returns false when Windows refuses it.
        /// </summary>
        public static bool StoreCredentials(string target, string userName, string password)
        {
            var blob = Encoding.Unicode.GetBytes(password ?? string.Empty);
            var credential = new CREDENTIAL
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = target,
                UserName = userName,
                CredentialBlobSize = blob.Length,
                CredentialBlob = Marshal.AllocCoTaskMem(Math.Max(blob.Length, 1)),
                Persist = CRED_PERSIST_LOCAL_MACHINE
            };
            try
            {
                Marshal.Copy(blob, 0, credential.CredentialBlob, blob.Length);
                return CredWrite(ref credential, 0);
            }
            finally
            {
                Marshal.FreeCoTaskMem(credential.CredentialBlob);
            }
        }

        /// <summary>
        /// Reads the credential of the target, or null when none is stored.
        /// </summary>
        public static NetworkCredential ReadCredentials(string target)
        {
            if (!CredRead(target, CRED_TYPE_GENERIC, 0, out var pointer))
            {
                return null;
            }
            try
            {
                var credential = (CREDENTIAL)Marshal.PtrToStructure(pointer, typeof(CREDENTIAL));
                var password = credential.CredentialBlobSize > 0
                    ? Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2)
                    : string.Empty;
                return new NetworkCredential(credential.UserName, password);
            }
            finally
            {
                CredFree(pointer);
            }
        }

        /// <summary>
        /// Deletes the credential of the target. Returns false when none was stored.
        /// </summary>
        public static bool RemoveCredentials(string target)
        {
            return CredDelete(target, CRED_TYPE_GENERIC, 0);
        }
    }
}
