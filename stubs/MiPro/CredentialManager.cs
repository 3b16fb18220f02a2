// Stand-in for the host program's credential manager. The credential cache is a real
// System.Net.CredentialCache; the host's sign-in prompt is not rebuilt, so Authenticate does nothing.
using System;
using System.Net;

namespace TeltaTro.MiPro.micm
{
    public class CredentialManager
    {
        public static CredentialManager DefaultCredentialManager { get; } = new CredentialManager();

        public CredentialCache Credentials { get; } = new CredentialCache();

        public IWebProxy Proxy { get; set; }

        public void Authenticate(IntPtr hwnd, Uri uri, int connectTimeOut, int sendTimeOut, bool interactive, object owner)
        {
        }
    }
}
