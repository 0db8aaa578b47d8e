/*
 * Receives scan callbacks: discovered records added or removed, plus an integer scan status.
 */
using System.Windows;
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
