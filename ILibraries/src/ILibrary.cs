using System;
using CommonDataEnumTypes;
using GalvoTro.Injection.Containers;
using ILibraries.Parameters;

namespace ILibraries;

///<summary>
/// Contains basic method for any library
///</summary>
public interface ILibrary : IDisposable
{
	/// <summary>
	/// Register injections in the container
	/// </summary>
	/// <param name="container">Injection container</param>
	void Register(IInjectionContainer container);
	
	
	/// <summary>
	/// Specific method to load library
	/// </summary>
	/// <param name="container">Injection container</param>
	void Load(IInjectionContainer container);

	/// <summary>
	/// Specific method to load library
	/// </summary>
	/// <param name="container">Injection container</param>
	/// <param name="parameter">Object to parameter</param>
	void Load<T>(IInjectionContainer container, T parameter) where T : class, ILibraryWithParameters;
	
	
	/// <summary>
	/// Specific method to run library
	/// </summary>
	/// <param name="container">Injection container</param>
	void Start(IInjectionContainer container);

	/// <summary>
	/// Get library name
	/// </summary>
	LibraryName Name { get; }
}
