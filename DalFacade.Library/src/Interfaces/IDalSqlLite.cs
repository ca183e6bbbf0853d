/*
 * Declares a log facade whose Insert takes a variable list of values, plus a disposable loader
 * keyed by instrument serial number that exposes a connection, a trace source and an OnFileLoaded
 * event.
 */
using ILibraries.Parameters;
using GalvoTro.Tracer;
using System;
using System.Data.SQLite;

namespace DalFacade.Library.Interfaces
{
	public interface IDalSqlLiteFacade
	{
		bool Insert(params object[] param);
	}

	public interface IDalSqlLiteLoader : IDisposable
	{
		SQLiteConnectionStringBuilder ConnectionStringBuilder { get; }

		InternalTraceSourceCommunication LogSource { get; }

		void Load(LogParameter parameter, string serialNumberInstrument);
        void LoadFile(string? serialNumberInstrument=null);

        event Action OnFileLoaded;
    }

}
