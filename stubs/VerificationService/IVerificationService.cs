/*
 * Stand-in for the maker's admin-mode password check: the service the program asks whether the
 * password given for a GLN opens admin mode. See VerificationService for how it works here.
 */
using System;

namespace Alnotor.Core.Services
{
    public interface IVerificationService
    {
        /// <summary>
        /// Whether <paramref name="password"/> is the admin-mode password of the organisation
        /// <paramref name="gln"/>.
        /// </summary>
        bool Verify(string gln, string password);

        /// <summary>
        /// The day from which admin mode is open only by password. Before it, a user who is
        /// already in admin mode may go on without one.
        /// </summary>
        DateTime TimeStamp { get; }
    }
}
