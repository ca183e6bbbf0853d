using CommonDataEnumTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{	
	/// <summary>
	/// A chip as stored, with its carrier, job and progress flags.
	/// </summary>
	public interface IChipDal
	{
		string BarCode { get; }

		string? UnloadedBarcode { get; }

		ChipType Kind { get; }

		long? NctId { get; }

		string JobId { get; }

		JobStep? JobSteps { get; }

		/// <summary>
		/// Holds the job steps as text, next to the enum value.
		/// </summary>
		string JobStepsToString { get; }

		string? AmplificationProgram { get; }

		string? ScanProgram { get; }

		/// <summary>
		/// Bit mask that picks which chambers are scanned.
		/// </summary>
		int? ChambersMaskToScan { get; }

		//Current state of the chip
		ChipState State { get; }

		//Last known position of the chip, even when not present in the robotic module
		RoboticLocation? CurrentLocation { get; }

		//Original position of the chip, even when not present in the robotic module
		RoboticLocation? OriginalLocation { get; }

		DateTime? DateTimeAssociation { get; }

		DateTime? ETA { get; }

		ChipFlags? PartitionedFlag { get; }

		ChipFlags? AmplifiedFlag { get; }

		ChipFlags? ReleasedFlag { get; }

		/// <summary>
		/// Scanning status for each chamber name, stored as text through ConvertStringToDictionary.
		/// </summary>
		Dictionary<string, ChipFlags>? ChipChambersScanningStatus { get; }

		bool Cancelled { get; }

		bool? IsChipThermocycled();
		bool IsChipNotInProcess();
		bool IsReadyToBeAssociatedOrEjected();
	}

	/// <summary>
	/// A snapshot of a chip at one change, with the time of that change.
	/// </summary>
	public interface IChipsHistoryDal
	{
		string BarCode { get; }

		ChipType Kind { get; }

		long? NctId { get; }

		string JobId { get; }

		JobStep? JobSteps { get; }

		string JobStepsToString { get; }

		string? AmplificationProgram { get; }

		string? ScanProgram { get; }
		
		int? ChambersMaskToScan { get; }

		//Current state of the chip
		ChipState State { get; }

		//Last known position of the chip, even when not present in the robotic module
		RoboticLocation? CurrentLocation { get; }

		//Original position of the chip, even when not present in the robotic module
		RoboticLocation? OriginalLocation { get; }

		DateTime? DateTimeAssociation { get; }

		DateTime? DateTimeModification { get; }

		DateTime? ETA { get; }

		ChipFlags? PartitionedFlag { get; }

		ChipFlags? AmplifiedFlag { get; }

		ChipFlags? ReleasedFlag { get; }

		Dictionary<string, ChipFlags>? ChipChambersScanningStatus { get; }

		bool Cancelled { get; }
	}

	public interface IJobDal
	{
		string JobId { get; }
	}

	/// <summary>
	/// A production order; ParentId links it to a parent order, and null marks a top-level order.
	/// </summary>
	public interface IManufacturingOrderDal
	{
		long Id { get; }

		DateTime CreationDate { get; }

		DateTime? StartDate { get; }

		DateTime? EndDate { get; }

		int NomenclatureId { get; }

		//Status of the manufacturing order
		ManufacturingOrderStatus Status { get; }

		long? ParentId { get; }
	}

	/// <summary>
	/// A chip carrier, with its loader location and the lift slot it was first placed in.
	/// </summary>
	public interface INctDal
	{
		long Id { get; }

		LoaderLocation LoaderLocationId { get; }

		LoaderLocation? OriginalLiftSlotId {get;}

		DateTime? DateTimeLastChipAssociation { get; }

		DateTime? DateTimeLoadIntoInstrument { get; }

		InProcessNctRequestAction InProcess { get; }

		string? PartitionProgram { get; }

		string? ReleaseProgram { get; }

		/// <summary>
		/// Bit mask with one bit for each chip barcode position that was read.
		/// </summary>
		int? ChipBarcodesReadMask { get; }
	}

	public interface INomenclatureDal
	{
		int Id { get; }

        string Code { get; }

        RequestActionName RequestActionName { get; }

		WorkActionName WorkActionName { get; }

		int Step { get; }

		int Priority { get; }

		string? ProductPlan { get; }

		/// <summary>
		/// Each robotic module this step books, with a flag for each booking.
		/// </summary>
		List<(RoboticModuleName RoboticModuleName, bool IsPriorityRequirement)> RoboticModuleNameBookings { get; }

		List<Features> FeaturesNeeded { get; }

		int ParentId { get; }
	}

}
