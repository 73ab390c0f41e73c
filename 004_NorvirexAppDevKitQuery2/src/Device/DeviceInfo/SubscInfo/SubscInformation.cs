/*
 * Holds six subscription-related display flags, filled either directly from booleans or by parsing
 * raw maintenance bytes into ID and value blocks. In the parsing path, block 0 decides
 * subscription mode. A non-subscription device gets a fixed set of legacy flag values and parsing
 * stops there. A subscription device takes each remaining flag from blocks 16 to 20. Blocks with
 * other IDs are ignored, and any flag whose block never appears stays false.
 */
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance;

namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo
{
    public class SubscInformation
    {
        /// <summary>
        ///  スマプロ対応BrInfo追加パラメータ
        /// </summary>
        private const int InSubscriptionModeId = 0;
        /// <summary>
        /// Block IDs read by the raw-data constructor; blocks with any other ID are skipped.
        /// </summary>
        private const int InkLowDisplayId = 16;
        private const int SupplyuEcomSiteDisplayId = 17;
        private const int LifePageStatusDisplayId = 18;
        private const int LifePageAnnotationId = 19;
        private const int EcoProRentalId = 20; 

        public bool IsInSubscriptionMode { get; }

        public bool ShouldDisplayInkLow { get; }

        public bool ShouldDisplaySupplyEcomSite { get; }

        public bool ShouldDisplayLifePageStatus { get; }

        public bool ShouldDisplayLifePageAnnotation { get; }

        public bool IsEcoProRental { get; }
        public SubscInformation(bool isInSubscriptionMode,
                                    bool shouldDisplayInkLow,
                                    bool shouldDisplaySupplyEcomSite,
                                    bool shouldDisplayLifePageStatus,
                                    bool shouldDisplayLifePageAnnotation,
                                    bool isEcoProRental)
        {
            IsInSubscriptionMode = isInSubscriptionMode;
            ShouldDisplayInkLow = shouldDisplayInkLow;
            ShouldDisplaySupplyEcomSite = shouldDisplaySupplyEcomSite;
            ShouldDisplayLifePageStatus = shouldDisplayLifePageStatus;
            ShouldDisplayLifePageAnnotation = shouldDisplayLifePageAnnotation;
            IsEcoProRental = isEcoProRental;
        }

        private SubscInformation()
        {
        }

        /// <summary>
        /// デフォルトはnon-SP値いになっていますが、死活監視等で安全サイドに倒す時にはnon-SPで返すようにして下さい
        /// </summary>
        public SubscInformation(byte[] rawData)
        {
            var parsed = BrInfoMaintenanceToBlockDataParser.Parse(rawData);

            foreach (var p in parsed)
            {
                // A null entry gives a null ID, which matches no case and is skipped.
                switch (p?.ID)
                {
                    case InSubscriptionModeId:
                        // 1 = SP機、0 = non-SP機
                        IsInSubscriptionMode = p.Value.Value == 1;
                        // Here and in the cases below, continue moves on to the next block of the
                        // foreach.
                        if (IsInSubscriptionMode == true)
                            continue;

                        // 非スマプロ機器なら、古いしきたりに倒す
                        ShouldDisplayInkLow = true; //InkLow,SuppliesEcomSite=ON
                        ShouldDisplaySupplyEcomSite = true;
                        ShouldDisplayLifePageStatus = true; //LifePageStatus=ON
                        ShouldDisplayLifePageAnnotation = false; //LifePageAnnotation=OFF
                        IsEcoProRental = false; //EcoProRental=OFF

                        // Returning ends parsing, so blocks after ID 0 are ignored. Values set by
                        // earlier blocks are overwritten by the five assignments above, and
                        // IsInSubscriptionMode stays false.
                        return;

                    case InkLowDisplayId:
                        // Inverted: value 1 hides the item, so 1 gives false and 0 or any other
                        // value gives true; the next two cases work the same way.
                        ShouldDisplayInkLow = !(p.Value.Value == 1);
                        continue;
                    case SupplyuEcomSiteDisplayId:
                        ShouldDisplaySupplyEcomSite = !(p.Value.Value == 1);
                        continue;
                    case LifePageStatusDisplayId:
                        ShouldDisplayLifePageStatus = !(p.Value.Value == 1);
                        continue;
                    case LifePageAnnotationId:
                        // Not inverted: only value 1 turns this flag and IsEcoProRental on.
                        ShouldDisplayLifePageAnnotation = p.Value.Value == 1;
                        continue;
                    case EcoProRentalId:
                        IsEcoProRental = p.Value.Value == 1;
                        continue;
                }
            }
        }

        /// <summary>
        /// Lists all six flags as name : value pairs joined by dashes.
        /// </summary>
        public override string ToString() => $"{nameof(IsInSubscriptionMode)} : {IsInSubscriptionMode} - {nameof(ShouldDisplayInkLow)} : {ShouldDisplayInkLow} - {nameof(ShouldDisplaySupplyEcomSite)} : {ShouldDisplaySupplyEcomSite} - {nameof(ShouldDisplayLifePageStatus)} : {ShouldDisplayLifePageStatus} - {nameof(ShouldDisplayLifePageAnnotation)} : {ShouldDisplayLifePageAnnotation} - {nameof(IsEcoProRental)} : {IsEcoProRental}";
    }
}
