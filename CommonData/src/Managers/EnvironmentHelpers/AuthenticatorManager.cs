/*
 * Accepts a login only when two conditions hold. The user name must match an entry of a fixed
 * list, ignoring case. The password must be the integer PIN that ComputePin derives from today's
 * local date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonData.Managers.EnvironmentHelpers
{
    /// <summary>
    /// Manager class to check Login and Password information.
    /// </summary>
    public static class AuthenticatorManager
    {
        internal static List<string> allowedUsers = new()
        { "FSEQX700" };

        /// <summary>
        /// Method to Check Login and Password informations.
        /// </summary>
        /// <param name="username">Login.</param>
        /// <param name="password">Password.</param>
        /// <returns>Ok or KO.</returns>
        public static bool CheckLoginAndPassword(String username, String password)
        {
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                return false;
            }
            if (!allowedUsers.Any(a => String.Equals(username, a, StringComparison.CurrentCultureIgnoreCase)))
            {
                return false;
            }
            int paswo;
            // Int32.TryParse with the current culture accepts surrounding whitespace and leading
            // zeros, so "02908" compares equal to 2908.
            if (!Int32.TryParse(password, out paswo))
            {
                return false;
            }
            int auto = ComputePin(DateTime.Today);
            if (paswo != auto)
            {
                return false;
            }
            return true;
        }

        internal static int ComputePin(DateTime dateTime)
        {
            int day = dateTime.Day;
            int month = dateTime.Month;
            int year = dateTime.Year;

            // Example: day 5, month 3 and a year ending in 24 give day1 29 and day2 8, so the PIN
            // is 2908. day2 stays below 100, so the two parts never overlap.
            int day1 = day + year % 100;
            int day2 = day + month;

            return (day1 * 100) + day2;
        }
    }
}
