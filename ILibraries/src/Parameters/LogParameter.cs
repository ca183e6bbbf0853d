/*
 * Carries a log directory for a library's parameterized Load, with RemoveDefaultTracer defaulting
 * to true and minimum level Information.
 */
using System.Diagnostics;
using System.IO;
using ILibraries;

namespace ILibraries.Parameters;

public class LogParameter : ILibraryWithParameters
{
	public bool RemoveDefaultTracer { get; set; } = true;
	public SourceLevels LogLevelMinimum { get; set; } = SourceLevels.Information;
	public DirectoryInfo LogPath { get; }

	public LogParameter(DirectoryInfo logPath)
	{
		LogPath = logPath;
	}
}
