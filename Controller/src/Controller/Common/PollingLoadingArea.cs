/*
 * Keeps a snapshot of what is in the NCT loading area as a LoadingArea value. Connect computes the
 * first snapshot and then subscribes to the NCT events. Insert and eject events recompute the
 * snapshot, and load and user-retrieval events reset it to the shared empty value.
 * GetNctInLoadingArea picks the state in this order: a machine-failure status, then an NCT on the
 * retrieve position, then an empty loading location, then a full loader, and otherwise an inserted
 * NCT. GetNctValue returns the snapshot, except that two insert-area cases make it report Unknown.
 */
using CommonData;
using CommonData.EnumTypes;

using CommunicationPocos;
using CommunicationRestApi;

using Controller.SharedObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.Common
{
    public interface IPollingLoadingArea
    {
        LoadingArea GetNctInLoadingArea(List<string> cbs, NctInsertionStatus status);

        void Connect();

        LoadingArea GetNctValue();
    }

    public class PollingLoadingArea : IPollingLoadingArea
    {
        /// <summary>
        /// Shared sentinel for an empty area: no NCT id, three empty chip ids and no eject reason.
        /// The same instance is returned each time.
        /// </summary>
        LoadingArea _noNct = new LoadingArea(LoadingAreaStatus.Empty, "", new string[3] { "", "", "" }, null);

        LoadingArea _unknown = new LoadingArea(LoadingAreaStatus.Unknown, "", new string[3] { "", "", "" }, null);

        /// <summary>
        /// Null until Connect runs; each event handler swaps the whole reference, so readers see
        /// either the old snapshot or the new one.
        /// </summary>
        private LoadingArea _nctInLoadingArea;

        private LoadingArea NctInLoadingArea
        {
            get
            {
                return _nctInLoadingArea;
            }
        }

        public void Connect()
        {
            // The first snapshot uses three empty chip ids and NewNCT, so an NCT already on the
            // retrieve position is reported with the eject reason Requested.
            _nctInLoadingArea = GetNctInLoadingArea(new List<string>() { "", "", "" }, NctInsertionStatus.NewNCT);

            MainServiceLibraries.BusinessServices.NCTInserted += BusinessServices_NCTInserted;
            MainServiceLibraries.BusinessServices.NCTLoaded += BusinessServices_NCTLoaded;
            MainServiceLibraries.BusinessServices.NCTEjected += BusinessServices_NCTEjected;
            MainServiceLibraries.BusinessServices.NCTRetrievedByUser += BusinessServices_NCTRetrievedByUser;
            
        }

        private void BusinessServices_NCTInserted(List<string> cbs, DateTime insertedTime, NctInsertionStatus status)
        {
            _nctInLoadingArea = GetNctInLoadingArea(cbs, status);
        }

        private void BusinessServices_NCTRetrievedByUser()
        {
            _nctInLoadingArea = _noNct;
        }

        private void BusinessServices_NCTEjected(List<string> obj, NctInsertionStatus status )
        {
            _nctInLoadingArea = GetNctInLoadingArea(obj, status);
        }

        private void BusinessServices_NCTLoaded(List<string> obj)
        {
            _nctInLoadingArea = _noNct;
        }

        /// <summary>
        /// Maps an insertion status to an eject reason; any status not listed gives a null reason.
        /// </summary>
        EjectReasonStatus? Convert(NctInsertionStatus status)
        {
            switch (status)
            {
                case NctInsertionStatus.LoaderFull:
                    {
                        return EjectReasonStatus.Store_full;
                    }
                case NctInsertionStatus.NCT_re_inserted:
                    {
                        return EjectReasonStatus.NCT_ReInserted;
                    }
                case NctInsertionStatus.NewNCT:
                case NctInsertionStatus.NoBarcode:
                    {
                        return EjectReasonStatus.Requested;
                    }
                case NctInsertionStatus.Initialization:
                    {
                        return EjectReasonStatus.Initialization;
                    }
                case NctInsertionStatus.ImfKilled:
                    {
                        return EjectReasonStatus.machineFailure;
                    }
            }

            return null;
        }

        public LoadingArea GetNctInLoadingArea(List<string> cbs, NctInsertionStatus status)
        {
            // A machine-failure status short-circuits without querying the services, so the result
            // has an empty NCT id and keeps the chip ids it was given.
            if (status == NctInsertionStatus.ImfKilled)
            {
                return new LoadingArea(
                    LoadingAreaStatus.NctToRetrieve,
                    "",
                    cbs.ToArray(),
                    EjectReasonStatus.machineFailure);
            }

            var nctRetrieved = MainServiceLibraries.BusinessServices.GetNctOnRetrievePosition();

            // An NCT waiting on the retrieve position wins over one on the loading location, and
            // its reason comes from the insertion status.
            if (!string.IsNullOrEmpty(nctRetrieved.NCT_ID))
            {
                EjectReasonStatus? ejectReason = Convert(status);

                return new LoadingArea(LoadingAreaStatus.NctToRetrieve, nctRetrieved.NCT_ID, cbs.ToArray(), ejectReason);
            }

            var nct = MainServiceLibraries.BusinessServices.GetNctOnLoadingLocation();

            if (String.IsNullOrEmpty(nct.NCT_ID))
            {
                return _noNct;
            }

            // When the loader is full, the NCT on the loading location must be retrieved, with
            // reason Store_full whatever the status was.
            if (MainServiceLibraries.LocationManager.IsLoaderFull())
            {
                return new LoadingArea(LoadingAreaStatus.NctToRetrieve, nct.NCT_ID, cbs.ToArray(), EjectReasonStatus.Store_full);
            }

            return new LoadingArea(LoadingAreaStatus.NctInserted, nct.NCT_ID, cbs.ToArray(), null);
        }

        public LoadingArea GetNctValue()
        {
            // In these two insert-area cases the cached snapshot is not returned, and the shared
            // Unknown value is reported instead.
            if (MainServiceLibraries.Loading.CurrentInsertAreaStatus == InsertAreaCase.Case6_NctInInsertionAreaWithFlapOutside ||
               MainServiceLibraries.Loading.CurrentInsertAreaStatus == InsertAreaCase.Case10_TwoNctInserted)
            {
                return _unknown;
            }

            return NctInLoadingArea;
        }
    }
}
