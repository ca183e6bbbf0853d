#region Using Directives

using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using CommonDataEnumTypes;

using GalvoTro.Injection.Containers;

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion

namespace Supervision.Management.Managers
{
	/// <summary>
	/// Actions Resolver permits to resolve all RequestActions and WorkActions.
	/// </summary>
	internal sealed class ActionsResolver : IActionsResolver
	{
		#region Fields

		private Dictionary<RequestActionName, IRequestAction> _requestActions;

		private Dictionary<WorkActionName, IWorkAction> _workActions;

		private readonly IInjectionContainer _container;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionsResolver"/> class.
		/// </summary>
		/// <param name="container">The container.</param>
		public ActionsResolver(IInjectionContainer container)
		{
			_container = container;
		}

		/// <summary>
		/// Resolves all actions.
		/// </summary>
		public void ResolveAllActions()
		{
			// ToDictionary throws if two registered actions share a Name. This must run before any
			// lookup, otherwise the dictionaries are null.
			_requestActions = _container.ResolveAll<IRequestAction>().ToDictionary(k => k.Name);
			_workActions = _container.ResolveAll<IWorkAction>().ToDictionary(k => k.Name);
		}

		public void LoadWorkActionsSimulation()
		{
			// Has an effect only after ResolveAllActions has filled _workActions.
			string workActionSimulationFilePath = Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName, "WorkActions.json");

			if (File.Exists(workActionSimulationFilePath))
			{
				string[] lines = File.ReadAllLines(workActionSimulationFilePath);

				foreach (var workAction in _workActions)
				{
					foreach(string line in lines)
					{
						// This is a substring match, so a line naming a longer action that
						// contains this name also matches. When several lines match, the last one
						// wins.
						if(line.Contains(workAction.Key.ToString()))
						{
							string[] lineSplit = line.Split(';');
							// Lines are read as name;flag;duration. The flag must be exactly
							// "True". A line with fewer fields, or a duration that is not an
							// integer, throws.
							if(lineSplit[1] == "True")
							{
								workAction.Value.WaitingDuration = int.Parse(lineSplit[2]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the Request action by its name.
		/// </summary>
		/// <param name="requestActionName">Request Action name.</param>
		/// <returns>Request action matching that name.</returns>
		/// <exception cref="ArgumentException">valid injected action.</exception>
		public IRequestAction GetRequestActionByName(RequestActionName requestActionName)
		{
			// None means no action, so null is returned instead of throwing.
			if (requestActionName == RequestActionName.None)
			{
				return null;
			}

			if (_requestActions.TryGetValue(requestActionName, out IRequestAction request))
			{
				return request;
			}

			Trace.TraceError($"No RequestAction named {requestActionName} registered: CRITICAL ERROR");

			throw new ArgumentException($"No RequestAction named {requestActionName} registered: CRITICAL ERROR");
		}

		/// <summary>
		/// Gets the work action by  its name.
		/// </summary>
		/// <param name="workActionName">Work action name.</param>
		/// <returns>Work action matching that name.</returns>
		/// <exception cref="ArgumentException">valid injected action.</exception>
		public IWorkAction GetWorkActionByName(WorkActionName workActionName)
		{
			// None means no action, so null is returned instead of throwing.
			if (workActionName == WorkActionName.None)
			{
				return null;
			}

			if (_workActions.TryGetValue(workActionName, out IWorkAction instrumentControllerAction))
			{
				return instrumentControllerAction;
			}

			Trace.TraceError($"No WorkAction named {workActionName} registered: CRITICAL ERROR");

			throw new ArgumentException($"No WorkAction named {workActionName} registered: CRITICAL ERROR");
		}
	}
}
