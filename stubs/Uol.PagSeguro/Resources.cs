// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Resources): environment and credentials, no configuration file.
using Uol.PagSeguro.Domain;

namespace Uol.PagSeguro.Resources
{
    public static class EnvironmentConfiguration
    {
        public static bool IsSandbox { get; private set; }

        public static void ChangeEnvironment(bool isSandbox)
        {
            IsSandbox = isSandbox;
        }
    }

    public static class PagSeguroConfiguration
    {
        public static AccountCredentials Credentials(bool isSandbox)
        {
            // Sets no email or token, unlike the library.
            return new AccountCredentials { IsSandbox = isSandbox };
        }
    }
}
