/*
 * Stand-in for LicensingInfo of the maker's licensing library: what a valid licence file says. No
 * licence is ever found here (see LicenseManager), so no instance is ever made.
 */
using System;

namespace Alnotor.Licensing
{
    public class LicensingInfo
    {
        /// <summary>
        /// The day the licence ends; null for a licence without end.
        /// </summary>
        public DateTime? EndDate { get; }

        /// <summary>
        /// The day support ends: builds made after it are not covered; null for unlimited support.
        /// </summary>
        public DateTime? SupportUntilDate { get; }
    }
}
