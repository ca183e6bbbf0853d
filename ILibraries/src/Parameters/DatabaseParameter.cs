/*
 * Carries the database directory handed to a library's parameterized Load.
 */
using System.IO;
using ILibraries;

namespace ILibraries.Parameters;

public class DatabaseParameter : ILibraryWithParameters
{
	public DirectoryInfo DbPath { get; }

	public DatabaseParameter(DirectoryInfo dbPath)
	{
		DbPath = dbPath;
	}
}
