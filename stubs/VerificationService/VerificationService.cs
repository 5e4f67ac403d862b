/*
 * Stand-in for the maker's admin-mode password check (a sign-in service). Here the passwords are
 * set in a text file, %APPDATA%\Alnotor\AdminPasswords.txt, one line per organisation:
 *
 *     <GLN>=<password>
 *     TimeStamp=<yyyy-MM-dd>
 *
 * Verify accepts exactly the password set for the GLN. The optional TimeStamp line gives the day
 * from which the password is required (without it: always). The file is read on every call, so a
 * changed file takes effect at once; without the file no password is accepted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Alnotor.Core.Services
{
    public class VerificationService : IVerificationService
    {
        private const string TimeStampKey = "TimeStamp";

        /// <summary>
        /// The file that holds the passwords.
        /// </summary>
        public static string PasswordsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Alnotor", "AdminPasswords.txt");
            }
        }

        public bool Verify(string gln, string password)
        {
            if (string.IsNullOrEmpty(gln) || string.IsNullOrEmpty(password))
                return false;

            string setPassword;
            return ReadFile().TryGetValue(gln.Trim(), out setPassword) && setPassword == password;
        }

        public DateTime TimeStamp
        {
            get
            {
                string value;
                if (!ReadFile().TryGetValue(TimeStampKey, out value))
                    return DateTime.MinValue;
                return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The "key=value" lines of the file; empty when there is no file.
        /// </summary>
        private static Dictionary<string, string> ReadFile()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(PasswordsFile))
                return values;

            foreach (var line in File.ReadAllLines(PasswordsFile))
            {
                var separator = line.IndexOf('=');
                if (separator > 0)
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
            }
            return values;
        }
    }
}
