/*
 * Hands out the user name and password of the remote repository. Each remote operation takes its own
 * CredentialsProvider, which counts how often the credentials were asked for: when the remote asks
 * again after the second try, the provider gives none, so the operation fails and the caller throws
 * the provider's AuthenticationException.
 */
using System.Security.Authentication;

using LibGit2Sharp;

namespace RentaZo.CP.Connectors.Git.GitClient.Credentials
{
    internal class CredentialsFactory
    {
        private readonly string userName;
        private readonly string password;

        public CredentialsFactory(string userName, string password)
        {
            this.userName = userName ?? string.Empty;
            this.password = password ?? string.Empty;
        }

        public CredentialsProvider GetCredentialsProvider()
        {
            return new CredentialsProvider(this);
        }

        internal class CredentialsProvider
        {
            private const int MaxTries = 2;

            private readonly CredentialsFactory factory;

            public CredentialsProvider(CredentialsFactory factory)
            {
                this.factory = factory;
            }

            /// <summary>
            /// How many times the credentials were asked for.
            /// </summary>
            public int TryCount { get; private set; }

            public System.Exception AuthenticationException
            {
                get
                {
                    return new AuthenticationException(
                        "The remote repository refused the credentials of the user \"" + factory.userName + "\".");
                }
            }

            /// <summary>
            /// The credentials for the next try; null (no credentials) after the second try failed.
            /// </summary>
            public LibGit2Sharp.Credentials GetCredentials()
            {
                TryCount++;
                if (TryCount > MaxTries)
                {
                    return null;
                }

                return new UsernamePasswordCredentials() { Username = factory.userName, Password = factory.password };
            }
        }
    }
}
