/*
 * Turns the door's Unlocked status into a stop-all error: the constructor subscribes a handler to
 * the door's status event, and the finalizer detaches it.
 */
using CommonData.Interfaces;
using CommonException;
using CommonException.Data;
using CommonDataEnumTypes;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic.Door;
using System.Diagnostics;

namespace Supervision.Management.Managers
{
	internal class EventsInspector : IEventsInspector
	{
		#region Fields

		private readonly IErrorManager _errorManager;
		private readonly IDoor _door;

		#endregion

		public EventsInspector(IErrorManager errorManager, IDoor door)
		{
			_errorManager = errorManager;
			_door = door;
			_door.DoorStatusChanged += DoorOnUnlockStatusChanged;
		}

		~EventsInspector()
		{
			_door.DoorStatusChanged -= DoorOnUnlockStatusChanged;
		}

		private void DoorOnUnlockStatusChanged(DoorStatus status)
		{
			if (status == DoorStatus.Unlocked)
			{
				Trace.TraceInformation($"{nameof(DoorOnUnlockStatusChanged)}: the {status} requested a stop all");
				// Only an Unlocked status reaches here; the delegate throws, so the error manager
				// receives a door-opened exception tagged with the StopAll context.
				_errorManager.Handle(() =>
				{
					throw new ManagedException(ErrorCodes.Door_opened, "Door opened");
				}, new ErrorContext(ContextReference.StopAll));
			}
		}
	}
}
