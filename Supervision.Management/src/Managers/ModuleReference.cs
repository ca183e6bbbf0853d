/*
 * Maps each robotic module name to a module object from the global instrument and relays the
 * instrument's state-change and stop-all events to its own subscribers. WorkingTray has no
 * instrument module, so it gets a standalone ModuleBase that is already set to Initialized. The
 * subscriptions made in the constructor are removed in the finalizer.
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;
using Robotic;

namespace Supervision.Management.Managers
{
	internal class ModuleReference : IModuleReference
	{
		public IGlobalInstrument GlobalInstrument { get; private set; }

		/// <summary>
		/// Filled once in the constructor with exactly seven entries.
		/// </summary>
		private Dictionary<RoboticModuleName, IModuleBase> _modulesReference = new Dictionary<RoboticModuleName, IModuleBase>();

		public ModuleReference(IGlobalInstrument globalInstrument)
		{
			GlobalInstrument = globalInstrument;
			_modulesReference.Add(RoboticModuleName.WorkingTray, CreateFakeReadyModule());
			_modulesReference.Add(RoboticModuleName.TransferRobot, GlobalInstrument.Robot);
			_modulesReference.Add(RoboticModuleName.Pressure, GlobalInstrument.Pressure);
			_modulesReference.Add(RoboticModuleName.Optical, GlobalInstrument.Optical);
			_modulesReference.Add(RoboticModuleName.Thermocycler1, GlobalInstrument.Thermo1);
			_modulesReference.Add(RoboticModuleName.Thermocycler2, GlobalInstrument.Thermo2);
			_modulesReference.Add(RoboticModuleName.Loading, GlobalInstrument.Loading);
			GlobalInstrument.InstrumentStateChanged += OnInstrumentStateChanged;
			GlobalInstrument.StopAllRequested += OnInstrumentStopAllRequested;
		}

		~ModuleReference()
		{
			GlobalInstrument.InstrumentStateChanged -= OnInstrumentStateChanged;
			GlobalInstrument.StopAllRequested -= OnInstrumentStopAllRequested;
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for any name outside the seven registered.
		/// </summary>
		public IModuleBase GetModule(RoboticModuleName roboticModuleName)
		{
			return _modulesReference[roboticModuleName];
		}

		public void StopInstrument()
		{
			GlobalInstrument.Stop();
		}

		public void StopAllRoboticModules()
		{
			GlobalInstrument.StopAll();
		}

		private static IModuleBase CreateFakeReadyModule()
		{
			// Built with both constructor arguments null and marked Initialized, so a lookup for
			// WorkingTray finds a ready module.
			ModuleBase module = new ModuleBase(null, null);
			module.ChangeStatus(false, ModuleStatus.Initialized);
			return module;
		}

		public event Action<InstrumentState>? InstrumentStateChanged;
		private void OnInstrumentStateChanged(InstrumentState instrumentState)
		{
			InstrumentStateChanged?.Invoke(instrumentState);
		}

		public event Action? InstrumentStopAllRequested;
		/// <summary>
		/// Sender and arguments are dropped; subscribers get a notification with no parameters.
		/// </summary>
		private void OnInstrumentStopAllRequested(object? sender, EventArgs e)
		{
			InstrumentStopAllRequested?.Invoke();
		}
	}
}
