/*
 * Checks three decisions of the optimise job against a fixed clock: whether hidden content may be
 * removed from an item, whether an item is old enough, and how engine statuses map to reported
 * error codes. Each item date is Start plus a day offset, and Start itself is passed as "now", so
 * results don't depend on the real clock. The hidden-content test rewrites the settings through
 * ScanRig.Reset, so it needs the in-memory state database that ScanRig opens.
 */
using System;
using BellaLix;
using NXExchangeShared.Scanner;
using SharedCS.Counters;
using Valmeria.NXPowerLite;
using Xunit;

namespace BackEnd.Tests.Scanner
{
    /// <summary>
    /// The rules the optimise job rests on: the age and hidden-content decisions and the engine's error mapping.
    /// </summary>
    public class ScanRuleTests
    {
        private static readonly DateTime Start = new DateTime(2024, 3, 15, 12, 0, 0);

        /// <summary>
        /// The first two rows show that turning off either the switch or the options is enough to
        /// refuse. The last two put the age boundary between 30 days before Start (old enough) and
        /// 29 days (not).
        /// </summary>
        [Theory]
        [InlineData(false, true, -60, "UserHasDisabledRemovalOfHiddenContent")]
        [InlineData(true, false, -60, "UserHasDisabledRemovalOfHiddenContent")]
        [InlineData(true, true, -30, "ItemIsOldEnoughForRemovalOfHiddenContent")]
        [InlineData(true, true, -29, "ItemIsNotOldEnoughForRemovalOfHiddenContent")]
        public void HiddenContentGoesOnlyWithTheSwitchAnOptionAndAnItemOlderThanTheMonths(bool removeHidden, bool option, int itemDays, string expected)
        {
            ScanRig.Reset(removeHidden, "pdf");
            // All four hidden-content option columns get the same value, so one parameter turns
            // every option on or off together.
            ScanRig.Exec("UPDATE [Config].[Settings] SET HidContMSODiscardCropped=@h, HidContMSOFlattenEmbedded=@h, HidContPDFDeletePrivateData=@h, HidContJPEGRemoveEXIF=@h", option);

            Assert.Equal(expected, ExchangeOptimiserHelper.ApplyHiddenContentOptions(Start.AddDays(itemDays), new PersistedSettingsDB(), Start).ToString());
        }

        /// <summary>
        /// Strictly older: an item 8 days before Start passes a 7-day limit, while one exactly 7
        /// days before does not.
        /// </summary>
        [Theory]
        [InlineData(-8, 7, true)]
        [InlineData(-7, 7, false)]
        public void ItemIsOldEnoughOnlyWhenOlderThanTheDays(int itemDays, int olderThanDays, bool expected)
        {
            Assert.Equal(expected, ExchangeOptimiserHelper.IsItemOldEnough(Start.AddDays(itemDays), olderThanDays, Start));
        }

        /// <summary>
        /// NX_USER_CANCELLED is expected to report DefaultUnknown rather than a code of its own.
        /// </summary>
        [Theory]
        [InlineData(NXStatus.FILE_IS_CORRUPT, ErrorCodes.ErrorCode.FileIsCorrupt)]
        [InlineData(NXStatus.WORD_FILE_REMOVE_DIGITAL_SIGNATURE, ErrorCodes.ErrorCode.FileIsDigitalySigned)]
        [InlineData(NXStatus.XLSX_OPTIMIZE_CHANGES_IMAGE_FORMAT, ErrorCodes.ErrorCode.UnsupportImageFormatFailure)]
        [InlineData(NXStatus.NX_USER_CANCELLED, ErrorCodes.ErrorCode.DefaultUnknown)]
        public void EngineStatusMapsToTheReportedErrorCode(NXStatus status, ErrorCodes.ErrorCode expected)
        {
            Assert.Equal(expected, ErrorCodeConverter.FromNXStatus(status));
        }
    }
}
