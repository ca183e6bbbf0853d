/*
 * Models the loading area as reported over REST: its occupancy status, the tray placed there with
 * its chip ids, and an optional reason for ejection. The constructor wraps the tray id and chip
 * array in a nested NaicaChipTrayToLoad, and Equals compares two instances field by field.
 */
using System;
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public enum LoadingAreaStatus
    {
        Empty,
        NctInserted,
        NctToRetrieve,
        Unknown
    }


    /// <summary>
    /// EjectReason is nullable, so no reason is expressed as null rather than as Requested, the
    /// zero value.
    /// </summary>
    public enum EjectReasonStatus
    {
        Requested,
        Store_full,
        NCT_ReInserted,
        Double_insert,
        Initialization,
        machineFailure
    }

    public class LoadingArea
    {
        public LoadingArea(LoadingAreaStatus loadingAreaStatus, string nctId, String[] chips, EjectReasonStatus? ejectReason)
        {
            status = loadingAreaStatus;
            // The tray object is built here and the given chip array reference is stored directly
            // in it.
            nct = new NaicaChipTrayToLoad();
            nct.id = nctId;
            nct.chips = chips;
            EjectReason = ejectReason;
        }

        public class NaicaChipTrayToLoad
        {
            public string id { get; set; }

            public String[] chips { get; set; }
        }

        public LoadingAreaStatus status { get; set; }
        public NaicaChipTrayToLoad nct { get; set; }
        /// <summary>
        /// Equality covers the first three chip ids, the status, the tray id and the eject reason.
        /// Chip ids are compared slot by slot: null matches only null, otherwise string equality
        /// decides, so chips must hold at least three entries. For example, {"A", null, "C"} equals
        /// {"A", null, "C"} but not {"A", "B", "C"}, because slot 1 is null on one side only.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The as operator yields null for an argument that is not a LoadingArea instead of
            // throwing.
            LoadingArea lAobj=obj as LoadingArea;

            if (lAobj==null && nct!=null)
            {
                return false;
            }
            if (lAobj != null && nct == null)
            {
                return false;
            }

            if (lAobj != null && nct != null)
            {
                if (nct.chips[0] == null && lAobj.nct.chips[0] != null)
                {
                    return false;
                }
                if (nct.chips[0] != null && lAobj.nct.chips[0] == null)
                {
                    return false;
                }
            if (nct.chips[0] != null && lAobj.nct.chips[0] != null)
                {
                    if (!nct.chips[0].Equals(lAobj.nct.chips[0]))
                        return false;
                }
                if (nct.chips[1] == null && lAobj.nct.chips[1] != null)
                {
                    return false;
                }
                if (nct.chips[1] != null && lAobj.nct.chips[1] == null)
                {
                    return false;
                }
            if (nct.chips[1] != null && lAobj.nct.chips[1] != null)
                {
                    if (!nct.chips[1].Equals(lAobj.nct.chips[1]))
                        return false;
                }
                if (nct.chips[2] == null && lAobj.nct.chips[2] != null)
                {
                    return false;
                }
                if (nct.chips[2] != null && lAobj.nct.chips[2] == null)
                {
                    return false;
                }
                if (nct.chips[2] != null && lAobj.nct.chips[2] != null)
                {
                    if (!nct.chips[2].Equals(lAobj.nct.chips[2]))
                        return false;
                }
            }
            
            if (status != lAobj.status)
            {
                return false;
            }
            if (nct.id != lAobj.nct.id)
            {
                return false;
            }

           
            // Comparison of nullable values: two null reasons are equal, while a null reason and a
            // set one are not.
            if (EjectReason != lAobj.EjectReason)
            {
                return false;
            }

            return true;
        }

        public EjectReasonStatus? EjectReason { get; set; }
    }
}
