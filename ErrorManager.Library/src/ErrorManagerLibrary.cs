/*
 * Connects the error manager to an injection container by passing registration and then
 * initialization to two bootstrappers in list order. The load overload that takes a parameter
 * always throws, and start and dispose do nothing.
 */
using System;
using System.Collections.Generic;
using ILibraries;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using ErrorManager.Core.ErrorManager.Core;
using ErrorManager.Strategies;
using CommonDataEnumTypes;

namespace ErrorManager.Library;

public class ErrorManagerLibrary : ILibrary, IDisposable
{
	private readonly List<IBootstrapperCore> _bootSupervision = new()
	{
		new ErrorManagerStrategiesBoot(),
		new ErrorManagerCoreBoot()
	};

	public void Register(IInjectionContainer container)
	{
		// Each boot registers in list order, strategies before core.
		foreach (var b in _bootSupervision) b.Register(container);
	}

	public void Load(IInjectionContainer container)
	{
		// Initialization walks the same list, so strategies initialize before core.
		foreach (var b in _bootSupervision) b.Initialize(container);
	}

	/// <summary>
	/// This overload can only be called through an ILibrary reference, and every call throws.
	/// </summary>
	void ILibrary.Load<T>(IInjectionContainer container, T parameter) =>
		 throw new InvalidOperationException("No load with parameter in the error manager library");

	public void Start(IInjectionContainer container)
	{	
	}

	public void Dispose()
	{	
	}

	public LibraryName Name => LibraryName.ErrorManager;
}
