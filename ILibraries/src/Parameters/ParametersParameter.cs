/*
 * Carries one file reference for a library's parameterized Load.
 */
using System.IO;

namespace ILibraries.Parameters;

public class ParametersParameter : ILibraryWithParameters
{
	public FileInfo FileName { get; }

	public ParametersParameter(FileInfo fileName)
	{
		FileName = fileName;
	}
}
