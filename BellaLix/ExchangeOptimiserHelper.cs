/*
 * Static helpers check whether an Exchange item is old enough for processing by comparing an item
 * date with a run start time, and decide whether hidden-content removal applies to it. Both age
 * checks take an item date such as the one GetItemDateTime returns. ConvertToString and
 * ConvertToDateTime pair up on a colon-separated year:month:day:hours:minutes:seconds text form,
 * and parse failures are logged and returned as null.
 */
using System;
using SharedCS;
using SharedCS.Settings;
using Microsoft.Exchange.WebServices.Data;


namespace BellaLix
{
    public class ExchangeOptimiserHelper
    {
        public enum HiddenContentStatus
        {
            UserHasDisabledRemovalOfHiddenContent, ItemIsNotOldEnoughForRemovalOfHiddenContent, ItemIsOldEnoughForRemovalOfHiddenContent,
        }

        /// <summary>
        /// The comparison is strict: an item dated on day D with a limit of 30 days qualifies only
        /// if startTime is later than D plus 30 days, and exactly equal returns false.
        /// </summary>
        public static bool IsItemOldEnough(DateTime itemDt, int fileTypesOptOlderThan, DateTime startTime)
        {
            DateTime oldEnoughAfter = itemDt.AddDays(fileTypesOptOlderThan);
            if (oldEnoughAfter < startTime)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// On a tie DateTimeSent is returned, which holds the same value.
        /// </summary>
        public static DateTime GetItemDateTime(Item item)
        {
            if (item.DateTimeReceived > item.DateTimeSent)
            {
                return item.DateTimeReceived;
            }
            else
            {
                return item.DateTimeSent;
            }
        }

        /// <summary>
        /// Removal counts as disabled unless the master switch is on and at least one of the four
        /// specific options is set. The age limit here is in months, not days: an item created on
        /// the 15th with HidContOlderThan of 3 expires on the 15th three months later, and is old
        /// enough only if startTime is strictly after that.
        /// </summary>
        public static HiddenContentStatus ApplyHiddenContentOptions(DateTime itemCreationTime, ISettingsValuesImmutable settings, DateTime startTime)
        {
            bool hiddenContentOptionsAreSet = (settings.HidContRemoveHidCont == true && (settings.HidContMSODiscardCropped == true || settings.HidContMSOFlattenEmbedded == true || settings.HidContPDFDeletePrivateData == true || settings.HidContJPEGRemoveEXIF == true));
            // false if HidContRemoveHidCont==false or the HidCont options are not set.
            if (hiddenContentOptionsAreSet == true)
            {
                DateTime itemExpirationTime = itemCreationTime.AddMonths(settings.HidContOlderThan);
                if (itemExpirationTime < startTime)
                {
                    return HiddenContentStatus.ItemIsOldEnoughForRemovalOfHiddenContent;
                }
                else
                {
                    return HiddenContentStatus.ItemIsNotOldEnoughForRemovalOfHiddenContent;
                }
            }
            else
            {
                return HiddenContentStatus.UserHasDisabledRemovalOfHiddenContent;
            }

        }

        public static DateTime? ConvertToDateTime(string dtString)
        {
            //Format: year:month:day:hours:minutes:seconds
            string[] dtArray = dtString.Split(':');
            // Any input without exactly five colons is rejected here, before any number is parsed.
            if (6 != dtArray.Length)
            {
                // can't split as the string is not in the expected format
                NXLogger.LogError(String.Format("The string cannot be converted to a DateTime object as it is in the wrong format.  String = {0}", dtString));
                return null;
            }

            UInt32 year;
            UInt32 month;
            UInt32 day;
            UInt32 hours;
            UInt32 minutes;
            UInt32 seconds;
            try
            {
                // Convert.ToUInt32 throws on empty parts, non-digits, negative numbers or values
                // above the uint range, and the catch below turns each of these into a logged
                // null.
                year = Convert.ToUInt32(dtArray[0]);
                month = Convert.ToUInt32(dtArray[1]);
                day = Convert.ToUInt32(dtArray[2]);
                hours = Convert.ToUInt32(dtArray[3]);
                minutes = Convert.ToUInt32(dtArray[4]);
                seconds = Convert.ToUInt32(dtArray[5]);
            }
            catch (Exception)
            {
                NXLogger.LogError(String.Format("The string cannot be converted to a DateTime object as string value can't be converted to an unsigned integer.  String = {0}", dtString));
                return null;
            }

            DateTime? dtReturned = null;
            try
            {
                // Values above int.MaxValue become negative under the unchecked cast, and
                // impossible combinations such as month 13 or day 31 in a 30-day month also make
                // the constructor throw ArgumentOutOfRangeException.
                dtReturned = new DateTime((int)year, (int)month, (int)day, (int)hours, (int)minutes, (int)seconds);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                NXLogger.LogException(ex, false, string.Format("The string cannot be converted to a DateTime object as some values are out of range. Values are: Year={0}, Month={1}, Day={2}, Hour={3}, Minutes={4}, Seconds={5}", year, month, day, hours, minutes, seconds), string.Empty);
                dtReturned = null;
            }
            catch (Exception ex)
            {
                NXLogger.LogException(ex, false, string.Format("The string cannot be converted to a DateTime object as an exception was thrown. Values are: Year={0}, Month={1}, Day={2}, Hour={3}, Minutes={4}, Seconds={5}", year, month, day, hours, minutes, seconds), string.Empty);
                dtReturned = null;
            }

            return dtReturned;
        }



        public static string ConvertToString(DateTime dt)
        {
            // Format: year:month:day:hours:minutes:seconds
            return dt.Year.ToString() + ":" + dt.Month.ToString() + ":" + dt.Day.ToString() + ":" + dt.Hour.ToString() + ":" + dt.Minute.ToString() + ":" + dt.Second.ToString();
        }
    }
}
