/*
 * Observer that receives added and removed discovered records plus integer scan status events.
 */
using NSS;
using PeerMedia;

namespace NSSModel
{
    public interface BelongingsScanObserver
    {
        void addDiscoverBelongingRecord(BelongingsRecordManaged record);
        void delDiscoverBelongingRecord(BelongingsRecordManaged record);
        void OnScanEvent(int status);
    }

}
