/*
 * Sorts grid rows by IP address, firmware version or firmware id. Each method splits the string on
 * dots and orders by the pieces in turn through OrderBy/ThenBy chains. The result is a lazy LINQ
 * ordering, so keys are computed, and parse errors thrown, only when it is enumerated, and again
 * on each enumeration. In every method a false flag produces ascending order and true produces
 * descending order. Missing or empty values get neutral keys (0 or an empty string), so they sort
 * with the smallest values.
 */
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Extensions;
using Allanor.RecoveryTool.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.RecoveryTool.Helpers
{
    /// <summary>
    /// Static methods only, with no shared state, so calls can come in any order.
    /// </summary>
    public class SortingGridHelper
    {
        /// <summary>
        /// Sort lst by IPAddress
        /// </summary>
        public static IEnumerable<IHasIp> SortByIp(bool isSortedAscending, IEnumerable<IHasIp> items)
        {

            return !isSortedAscending
                ? items.OrderBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 0
                        ? s.IPAddress.Split('.')[0].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 1
                        ? s.IPAddress.Split('.')[1].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 2
                        ? s.IPAddress.Split('.')[2].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenBy(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 3
                        ? s.IPAddress.Split('.')[3].ToInt32()
                        : 0
                    )
                    : 0)
                : items.OrderByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 0
                        ? s.IPAddress.Split('.')[0].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 1
                        ? s.IPAddress.Split('.')[1].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 2
                        ? s.IPAddress.Split('.')[2].ToInt32()
                        : 0
                    )
                    : 0)
                .ThenByDescending(s => IPAddressValidityChecker.IsIPAddressValid(s.IPAddress)
                    ? (s.IPAddress.Split('.').Count() > 3
                        ? s.IPAddress.Split('.')[3].ToInt32()
                        : 0
                    )
                    : 0);
        }

        /// <summary>
        /// Sort lst by FirmwareVersion
        /// </summary>
        public static IEnumerable<IHasFirmwareVersion> SortByVersion(bool isSortedAscending, IEnumerable<IHasFirmwareVersion> items)
        {
            // Null or empty versions sort as 0.0.0 with an empty fourth part. The first three
            // parts compare as integers, so 1.9.5 precedes 1.10.0, and a missing part counts as 0,
            // so 1.2 and 1.2.0 tie. The fourth part stays text, so "10" sorts before "9". Parts
            // past the fourth are ignored. OrderBy is stable, so tied rows keep their input order.
            return !isSortedAscending
                ? items.OrderBy(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 0
                        ? s.FirmwareVersion.Split('.')[0].ToInt32()
                        : 0)
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 1
                        ? s.FirmwareVersion.Split('.')[1].ToInt32()
                        : 0)
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 2
                        ? s.FirmwareVersion.Split('.')[2].ToInt32()
                        : 0)
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? ""
                    : s.FirmwareVersion.Split('.').Count() > 3
                        ? s.FirmwareVersion.Split('.')[3]
                        : "")
                : items.OrderByDescending(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 0
                        ? s.FirmwareVersion.Split('.')[0].ToInt32()
                        : 0)
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 1
                        ? s.FirmwareVersion.Split('.')[1].ToInt32()
                        : 0)
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? 0
                    : s.FirmwareVersion.Split('.').Count() > 2
                        ? s.FirmwareVersion.Split('.')[2].ToInt32()
                        : 0)
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareVersion)
                    ? ""
                    : s.FirmwareVersion.Split('.').Count() > 3
                        ? s.FirmwareVersion.Split('.')[3]
                        : "");
        }

        /// <summary>
        /// Sort lst by FirmwareId
        /// </summary>
        public static IEnumerable<IHasFirmwareId> SortByFirmware(bool isSortedAscending, IEnumerable<IHasFirmwareId> items)
        {
            // The first two parts compare as text and only the third as an integer. So "ab.cd.2"
            // precedes "ab.cd.10", while "ab.10.1" precedes "ab.9.1" because "10" sorts before "9"
            // as text. Null or empty ids get the keys "", "" and 0 and sort first when ascending.
            // Parts past the third are ignored, and a non-numeric third part throws on
            // enumeration.
            return !isSortedAscending
                ? items.OrderBy(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? ""
                    : s.FirmwareId.Split('.').Count() > 0
                        ? s.FirmwareId.Split('.')[0]
                        : "")
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? ""
                    : s.FirmwareId.Split('.').Count() > 1
                        ? s.FirmwareId.Split('.')[1]
                        : "")
                .ThenBy(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? 0
                    : s.FirmwareId.Split('.').Count() > 2
                        ? s.FirmwareId.Split('.')[2].ToInt32()
                        : 0)
                : items.OrderByDescending(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? ""
                    : s.FirmwareId.Split('.').Count() > 0
                        ? s.FirmwareId.Split('.')[0]
                        : "")
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? ""
                    : s.FirmwareId.Split('.').Count() > 1
                        ? s.FirmwareId.Split('.')[1]
                        : "")
                .ThenByDescending(s => string.IsNullOrEmpty(s.FirmwareId)
                    ? 0
                    : s.FirmwareId.Split('.').Count() > 2
                        ? s.FirmwareId.Split('.')[2].ToInt32()
                        : 0);
        }
    }
}
