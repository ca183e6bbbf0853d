/*
 * Carries one NCT record as read-only values assigned once by its constructor, with no parsing or
 * validation.
 */
using System;
using CommonDataEnumTypes;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    // ReSharper disable once InconsistentNaming
    public class NctDal : INctDal
    {
        /// <summary>
        /// Every value is taken as given. Nullable values stay null when the stored column is
        /// empty.
        /// </summary>
        public NctDal(long id, 
            LoaderLocation loaderLocationId, 
            LoaderLocation? originalLiftSlotId, 
            InProcessNctRequestAction inProcess, 
            DateTime? dateTimeLastChipAssociation,
            DateTime? dateTimeLoadIntoInstrument,
            string? partitionProgram,
            string? releaseProgram,
            int? chipBarcodesReadMask
            )
        {
            Id = id;
            LoaderLocationId = loaderLocationId;
            // Unlike LoaderLocationId this may be null, so callers must check it before use.
            OriginalLiftSlotId = originalLiftSlotId;
            InProcess = inProcess;
            DateTimeLastChipAssociation = dateTimeLastChipAssociation;
            DateTimeLoadIntoInstrument = dateTimeLoadIntoInstrument;
            // Program names may be null and are not checked for emptiness.
            PartitionProgram = partitionProgram;
            ReleaseProgram = releaseProgram;
            // The mask is kept as the raw nullable int, and no bit decoding happens in this class.
            ChipBarcodesReadMask = chipBarcodesReadMask;
        }
        
        /// <summary>
        /// All properties are get-only, so an instance cannot change after construction and a new
        /// NctDal is needed for new values.
        /// </summary>
        public long Id { get; }
        public LoaderLocation LoaderLocationId { get; }
        public LoaderLocation? OriginalLiftSlotId { get; }
        public InProcessNctRequestAction InProcess { get; }
        public DateTime? DateTimeLastChipAssociation { get; }
        public DateTime? DateTimeLoadIntoInstrument { get; }
        public string? PartitionProgram { get; }
        public string? ReleaseProgram { get; }
        public int? ChipBarcodesReadMask { get; }
    }
}
