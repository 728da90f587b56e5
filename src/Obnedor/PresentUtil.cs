/*
 * Static helpers for present data: parsing fixed-format timestamps and mapping item ids to
 * localized names.
 */
using System;
using System.Globalization;

namespace Obnedor
{
    public sealed class PresentUtil
    {
        public static DateTime ConvertToDateTime(string target)
        {
            // Requires exactly fourteen digits, from year through seconds on a 24-hour clock, and
            // parses with the invariant culture so device locale plays no part. Any other shape
            // throws FormatException.
            return DateTime.ParseExact(target, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetItemName(int itemId)
        {
            string itemName = string.Empty;

            // Ids 100 and 102 both map to the crystal name and 101 maps to crystal piece. Every
            // other id yields the literal "NO DATA." instead of throwing.
            switch (itemId)
            {
                case 100:
                case 102:
                    itemName = Localization.Get("crystal");
                    break;

                case 101:
                    itemName = Localization.Get("crystal_piece");
                    break;

                default:
                    itemName = "NO DATA.";
                    break;
            }

            return itemName;
        }
    }
}
