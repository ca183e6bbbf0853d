/*
 * Base for libraries that must be loaded with a typed parameter object: the parameterless Load
 * always throws, and the generic Load checks that the argument is a T before handing it to the
 * subclass's LoadSpecific.
 */
using System;
using CommonDataEnumTypes;
using GalvoTro.Injection.Containers;
using ILibraries.Parameters;

namespace ILibraries.BaseClass;

public abstract class LibraryWithParameters<T> : ILibrary where T : class, ILibraryWithParameters
{
	public abstract void Register(IInjectionContainer container);

	public void Load(IInjectionContainer container)
	{
		throw new InvalidOperationException("Loading without parameter in the Parameter Library is not allowed");
	}

	public void Load<T1>(IInjectionContainer container, T1 parameter) where T1 : class, ILibraryWithParameters
	{
		// A null parameter fails this type test, so it also throws, with its own message.
		if (parameter is T castedParameter)
			LoadSpecific(castedParameter);
		else
			throw new InvalidCastException(
				(parameter == null)
				? ("Parameter type used in the method Load is null. "
				   + $"Waiting {typeof(T).Name}")
				: ($"Parameter type {parameter.GetType().Name} used in the method {nameof(Load)} is not valid. "
				   + $"Waiting {typeof(T).Name}"));
	}

	public abstract void Start(IInjectionContainer container);

	protected abstract void LoadSpecific(T castedParameter);

	public virtual void Dispose()
	{
	}

	public abstract LibraryName Name { get; }
}
