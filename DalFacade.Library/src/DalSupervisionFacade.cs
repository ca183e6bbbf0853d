/*
 * Stores the supervision state of an instrument in a SQLite database. That state covers chips,
 * plates (table NCT), jobs, manufacturing orders, nomenclatures and feature history. Most public
 * methods take _lockObject, call Connect to open or reuse the one shared connection, and, when
 * they write, begin a transaction. A typical write updates a main row, appends a snapshot through
 * a Keep*History helper, then commits, or rolls back on any exception. The private
 * *WithoutTransaction helpers and the history helpers expect the caller to hold the lock and the
 * open transaction. The read methods map rows through the FromDb* helpers into ChipDal, NctDal,
 * ChipsHistoryDal or NomenclatureDal objects.
 */
using CommonData;
using CommonData.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using DalFacade.Library.Common;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace DalFacade.Library
{
    /// <summary>
    /// Holds one lazily opened SQLite connection, the database version read the first time that
    /// connection opens, and the lock that serializes database calls. Several locked methods call
    /// other locked public methods, such as GetChipsByBarcode, GetNct and GetChipsByNct, while they
    /// hold the lock. That works because a C# lock can be entered again by the thread that already
    /// owns it.
    /// </summary>
    public class DalSupervisionFacade : IDalSupervisionFacade, IDisposable
    {
        /// <summary>
        /// Stays null until the first Connect that opens the database reads the Version table. Once
        /// it holds a value, Connect skips the version check. The failure path in Connect then no
        /// longer drops _connection, because its test also requires this field to be empty.
        /// </summary>
        private string _databaseVersion = null;
        /// <summary>
        /// Supplies ConnectionStringBuilder. Connect reads its ConnectionString again on each
        /// attempt to open, both for the trace line and for the new SQLiteConnection. Nothing else
        /// in the class uses this dependency.
        /// </summary>
        private readonly IDalSupervisionLoader _dalSupervisionInitialization;

        /// <summary>
        /// Null before the first database call, and null again after a failed first opening. Every
        /// command in the class is built on this one connection. The helper commands therefore run
        /// on the same connection on which the calling method began its transaction.
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// A NULL column comes back as DBNull, so each helper below maps it to null. FromDbBool
        /// maps it to false instead.
        /// </summary>
        private static string FromDbStr(object str)
        {
            // The cast to string needs the column to hold text. Any other boxed type throws
            // InvalidCastException instead of being converted.
            return str is DBNull ? null : (string)str;
        }

        private static int? FromDbInt(object i)
        {
            // The (int?) cast is an unbox, so it succeeds only when the reader returns a boxed
            // Int32. A value that comes back as a boxed Int64 throws InvalidCastException instead
            // of being narrowed.
            return i is DBNull ? null : (int?)i;
        }

        private static bool FromDbBool(object i)
        {
            // A NULL Cancelled value reads as false, not as null.
            return (!(i is DBNull)) && ((bool)i);
        }

        private static long? FromDbLong(object l)
        {
            // This is the 64-bit form of the same pattern. The unbox to long? throws if the boxed
            // value is any other numeric type, such as Int32.
            return l is DBNull ? null : (long?)l;
        }

        private static RoboticLocation? FromDbRoboticLocation(object rl)
        {
            // The value is first unboxed to RoboticLocation, which works only when the boxed
            // value's type is the enum's underlying type. The result is then lifted to the
            // nullable form, so a NULL column and a real location share one return type.
            return rl is DBNull ? null : (RoboticLocation?)(RoboticLocation)rl;
        }

        private static ChipFlags? FromDbChipFlags(object l)
        {
            // Used for the partition, amplification and release flag columns. Every chip read and
            // the chip history snapshot pass these columns through this helper, so a NULL flag
            // becomes null rather than a default enum value.
            return l is DBNull ? null : (ChipFlags?)(ChipFlags)l;
        }

        private static LoaderLocation? FromDbLoaderLocation(object l)
        {
            // Used for OriginalLiftSlotId, which CreateNct does not set and SetNctLiftSlot fills
            // once. LoaderLocationId itself is cast directly by the readers, so that column must
            // never be NULL.
            return l is DBNull ? null : (LoaderLocation?)(LoaderLocation)l;
        }

        /// <summary>
        /// This is the one monitor that every locking method enters before it touches _connection.
        /// A second thread waits until the outermost lock held by the first thread is released.
        /// Nested lock calls on the owning thread pass straight through.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Only stores the loader. No connection is opened and no version is checked until the
        /// first method that calls Connect.
        /// </summary>
        public DalSupervisionFacade(IDalSupervisionLoader dalSupervisionInitialization)
        {
            _dalSupervisionInitialization = dalSupervisionInitialization;
        }

        /// <summary>
        /// On return, _connection is open and the database version has been confirmed; otherwise
        /// the method throws. The first success reads Version through GetDatabaseVersion and
        /// compares it with GetExpectedVersion. Later calls only test _connection for null, so they
        /// return immediately once a connection object exists.
        /// </summary>
        private void Connect()
        {
            // The connection is opened lazily and reused for the whole life of the instance. Calls
            // are serialized by _lockObject, and Connect is always called with it held.
            if (_connection != null)
            {
                return;
            }

            // The connection string is traced each time a new connection is attempted. That
            // happens once per instance, unless the first attempt fails and the catch below resets
            // _connection.
            Trace.TraceInformation($"{nameof(DalSupervisionFacade)}.{nameof(Connect)}", "ConnectionString=" +
                _dalSupervisionInitialization.ConnectionStringBuilder.ConnectionString);

            try
            {
                // A fresh connection object is built from the loader's current connection string.
                // If Open throws, the catch disposes that object and clears the field, so the next
                // call starts again from scratch.
                _connection = new SQLiteConnection(_dalSupervisionInitialization.ConnectionStringBuilder.ConnectionString);
                _connection.Open();

                // The version is checked only once for each instance, the first time a connection
                // succeeds. A mismatch closes the connection, but _connection keeps the closed
                // object, and the next call to Connect returns early because it is not null.
                if (string.IsNullOrEmpty(_databaseVersion))

                {
                    // GetDatabaseVersion calls Connect again. That inner call returns at once
                    // because _connection is already set, so the two calls do not recurse.
                    _databaseVersion = GetDatabaseVersion();
                    // string.Equals here is an exact ordinal comparison. A stored version that
                    // differs only in letter case or surrounding spaces still counts as a mismatch
                    // and closes the connection.
                    if (!_databaseVersion.Equals(GetExpectedVersion()))
                    {
                        _connection.Close();
                        throw new ManagedException("Database supervision version error. Expected:" + GetExpectedVersion() +
                            " Database:" + _databaseVersion);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"{nameof(DalSupervisionFacade)}.{nameof(Connect)} error:" + e.Message);
                // If Open itself failed, the connection is dropped so a later call opens it again.
                if (_connection?.State != System.Data.ConnectionState.Open && string.IsNullOrEmpty(_databaseVersion))
                {
                    _connection?.Dispose();
                    _connection = null;
                }
                // A bare throw keeps the original exception and its stack trace, so callers see
                // the SQLite or version error itself and not a wrapper.
                throw;
            }
        }

        /// <summary>
        /// This takes a snapshot of the current Chips row into ChipsHistory, with the modification
        /// time set to now. It must run after the update it records, inside the caller's
        /// transaction, so that the snapshot and the change commit or roll back together.
        /// </summary>
        private void KeepChipHistory(string barCode, bool throwIfError = true)
        {
            // The subquery copies the plate's current loader location into the history row, so
            // each snapshot records where the plate was at that moment.
            using (var getChipCmd = new SQLiteCommand($@"
                            select *,
                            (
                                select LoaderLocationId from NCT
                                where Chips.NctId=Nct.Id
                            ) as LoaderLocationId
                            from Chips 
                            where BarCode=@barCode
                            ", _connection))
            {
                // The barcode is bound as a parameter value. The same name is bound again on the
                // INSERT below, so the history row always carries the barcode that was asked for.
                getChipCmd.Parameters.Add(new SQLiteParameter("barCode", barCode));
                // The SELECT reader stays open while each INSERT below runs on the same
                // connection. The copy is therefore made row by row, inside whatever transaction
                // the caller has open.
                using (var reader = getChipCmd.ExecuteReader())
                {
                    int count = 0;
                    while (reader.Read())
                    {
                        // The column list mirrors Chips, with one addition: NctLoaderLocation,
                        // which takes the plate's LoaderLocationId from the subquery. RETURNING
                        // makes the INSERT give back the new history Id as a result row.
                        // ExecuteScalar reads that row, but the Id is not kept anywhere.
                        using (var cmd = new SQLiteCommand(@"INSERT INTO ChipsHistory (BarCode,UnloadedBarCode,ChipKindId,NctId,NctLoaderLocation,JobId,JobSteps,AmplificationProgram,ScanProgram,ChambersMaskToScan,ChipStateId,CurrentLocationId,OriginalLocationId,DateTimeAssociation,DateTimeModification,ETA,PartitionedFlag,AmplifiedFlag,ReleasedFlag,ChipChambersScanningStatus,Cancelled)
                            VALUES (@barCode,@unloadedBarCode,@chipKindId,@nctId,@nctLoaderLocation,@jobId,@jobSteps,@amplificationProgram,@scanProgram,@chambersMaskToScan,@chipStateId,@currentLocationId,@originalLocationId,@dateTimeAssociation,@dateTimeModification,@ETA,@PartitionedFlag,@AmplifiedFlag,@ReleasedFlag,@ChipChambersScanningStatus,@cancelled)
                            RETURNING Id -- Return Id AutoIncremented value
                            ", _connection))
                        {
                            cmd.Parameters.Add(new SQLiteParameter("barCode", barCode));
                            cmd.Parameters.Add(new SQLiteParameter("unloadedBarCode", FromDbStr(reader["UnloadedBarCode"])));
                            // ChipKindId is cast without a DBNull check, and ChipStateId below is
                            // cast the same way. A chip row with NULL in either column makes the
                            // snapshot throw, and the caller's catch then rolls back the change
                            // being recorded.
                            cmd.Parameters.Add(new SQLiteParameter("chipKindId", (int)reader["ChipKindId"]));
                            cmd.Parameters.Add(new SQLiteParameter("nctId", FromDbInt(reader["NctId"])));
                            // LoaderLocationId comes from the correlated subquery. It is NULL when
                            // the chip has no NctId or no plate row has that id, and FromDbInt
                            // then turns it into null.
                            cmd.Parameters.Add(new SQLiteParameter("nctLoaderLocation", FromDbInt(reader["LoaderLocationId"])));
                            cmd.Parameters.Add(new SQLiteParameter("jobId", FromDbInt(reader["JobId"])));
                            cmd.Parameters.Add(new SQLiteParameter("jobSteps", (FromDbStr(reader["JobSteps"]))));
                            cmd.Parameters.Add(new SQLiteParameter("amplificationProgram", FromDbStr(reader["AmplificationProgram"])));
                            cmd.Parameters.Add(new SQLiteParameter("scanProgram", FromDbStr(reader["ScanProgram"])));
                            cmd.Parameters.Add(new SQLiteParameter("chambersMaskToScan", FromDbInt(reader["ChambersMaskToScan"])));
                            cmd.Parameters.Add(new SQLiteParameter("chipStateId", (int)reader["ChipStateId"]));
                            cmd.Parameters.Add(new SQLiteParameter("currentLocationId", FromDbInt(reader["CurrentLocationId"])));
                            cmd.Parameters.Add(new SQLiteParameter("originalLocationId", FromDbInt(reader["OriginalLocationId"])));
                            // This inline DBNull test does the same job as FromDbStr. The stored
                            // association-time text is copied unchanged, while the modification
                            // time two lines down is replaced.
                            cmd.Parameters.Add(new SQLiteParameter("dateTimeAssociation", (reader["DateTimeAssociation"]) is DBNull ?
                                null : (string)reader["DateTimeAssociation"]));
                            // The snapshot time is always "now", not the chip's stored
                            // modification time.
                            cmd.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                            cmd.Parameters.Add(new SQLiteParameter("ETA", (reader["ETA"]) is DBNull ?
                                null : (string)reader["ETA"]));
                            cmd.Parameters.Add(new SQLiteParameter("PartitionedFlag", FromDbChipFlags(reader["PartitionedFlag"])));
                            cmd.Parameters.Add(new SQLiteParameter("AmplifiedFlag", FromDbChipFlags(reader["AmplifiedFlag"])));
                            cmd.Parameters.Add(new SQLiteParameter("ReleasedFlag", FromDbChipFlags(reader["ReleasedFlag"])));
                            cmd.Parameters.Add(new SQLiteParameter("ChipChambersScanningStatus", FromDbStr(reader["ChipChambersScanningStatus"])));
                            cmd.Parameters.Add(new SQLiteParameter("cancelled", FromDbBool(reader["Cancelled"])));
                            cmd.ExecuteScalar();
                            // count records how many Chips rows matched the barcode. Each match
                            // adds one history row, and the checks after the loop use this total.
                            count++;
                        }
                    }

                    //Check if nothing was touched
                    if (throwIfError)
                    {
                        // Zero rows means the barcode is unknown. More than one row means the
                        // barcode is not unique in Chips.
                        if (count == 0)
                        {
                            // These checks run only when throwIfError is true. With false, zero or
                            // several matching rows pass without any exception.
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"DalSurfaceFacade.{nameof(KeepChipHistory)} error. Inserted{count} instead of 1 for BarCode={barCode}");
                        }
                        else if (count != 1)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"DalSurfaceFacade.{nameof(KeepChipHistory)} error. Inserted{count} instead of 1 for BarCode={barCode}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This takes a snapshot of a plate row into NCTHistory. It throws unless exactly one row
        /// exists for the id, which rolls back the caller's transaction.
        /// </summary>
        private void KeepNctHistory(long nctId)
        {
            // Reads the whole plate row. Every column that NCTHistory needs is copied from this
            // reader, except the modification time.
            using (var getNctCmd = new SQLiteCommand("SELECT * FROM Nct WHERE Id=@nctId", _connection))
            {
                getNctCmd.Parameters.Add(new SQLiteParameter("nctId", nctId));
                using (var reader = getNctCmd.ExecuteReader())
                {
                    int count = 0;
                    while (reader.Read())
                    {
                        using (var cmd = new SQLiteCommand(@"INSERT INTO NCTHistory (NctId,DateTimeLoadIntoInstrument,DateTimeLastChipAssociation,DateTimeModification,LoaderLocationId,OriginalLiftSlotId,InProcess,PartitionProgram,ReleaseProgram)
                            VALUES (@nctId,@dateTimeLoadIntoInstrument, @dateTimeLastChipAssociation, @dateTimeModification, @loaderLocationId, @originalLiftSlotId, @inProcess, @partitionProgram, @releaseProgram)", _connection))
                        {
                            // AddWithValue passes DBNull values from the reader through unchanged,
                            // so NULL columns stay NULL in the history row.
                            cmd.Parameters.AddWithValue("nctId", nctId);
                            cmd.Parameters.AddWithValue("dateTimeLoadIntoInstrument", reader["DateTimeLoadIntoInstrument"]);
                            cmd.Parameters.AddWithValue("dateTimeLastChipAssociation", reader["DateTimeLastChipAssociation"]);
                            // The history row is stamped with CurrentDateTime at the moment of the
                            // snapshot. It is not copied from the plate's stored
                            // DateTimeModification column.
                            cmd.Parameters.AddWithValue("dateTimeModification", DalConstants.CurrentDateTime);
                            cmd.Parameters.AddWithValue("loaderLocationId", reader["LoaderLocationId"]);
                            cmd.Parameters.AddWithValue("originalLiftSlotId", reader["OriginalLiftSlotId"]);
                            cmd.Parameters.AddWithValue("inProcess", reader["InProcess"]);
                            cmd.Parameters.AddWithValue("partitionProgram", reader["PartitionProgram"]);
                            cmd.Parameters.AddWithValue("releaseProgram", reader["ReleaseProgram"]);
                            // This INSERT has no RETURNING clause, so ExecuteScalar has no row to
                            // give back. The call is used only to run the statement.
                            cmd.ExecuteScalar();
                            count++;
                        }
                    }

                    //Check if nothing was touched
                    if (count == 0)
                    {
                        // Zero rows means that no plate has this id. The exception travels up to
                        // the caller's catch, which rolls back the plate change made just before
                        // the snapshot.
                        throw new ManagedException(ErrorCodes.SoftwareDALError, $"DalSurfaceFacade.{nameof(KeepNctHistory)} error. Inserted{count} instead of 1 for ChipPlateId={nctId}");
                    }
                    else if (count != 1)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareDALError, $"DalSurfaceFacade.{nameof(KeepNctHistory)} error. Inserted{count} instead of 1 for ChipPlateId={nctId}");
                    }
                }
            }
        }

        /// <summary>
        /// This records only the status of the order, with the time of the change. An unknown id
        /// raises the order-not-exist error code, not the generic database one.
        /// </summary>
        private void KeepManufacturingOrderHistory(long manufacturingOrderId)
        {
            // Reads the order row after the caller's insert or update has run, so the status
            // copied below is the new status.
            using (var getMoCmd = new SQLiteCommand($"SELECT * FROM ManufacturingOrders WHERE Id=@manufacturingOrderId", _connection))
            {
                getMoCmd.Parameters.AddWithValue("manufacturingOrderId", manufacturingOrderId);
                using (var reader = getMoCmd.ExecuteReader())
                {
                    int count = 0;
                    while (reader.Read())
                    {
                        using (var cmd = new SQLiteCommand(@"INSERT INTO ManufacturingOrdersHistory (ManufacturingOrderId, DateTimeModification, StatusId)
                                    VALUES (@manufacturingOrderId, @dateTimeModification, @statusId)", _connection))
                        {
                            cmd.Parameters.AddWithValue("manufacturingOrderId", manufacturingOrderId);
                            cmd.Parameters.AddWithValue("dateTimeModification", DalConstants.CurrentDateTime);
                            // Only StatusId goes into the history. A change to dates, parent or
                            // nomenclature made by UpdateManufacturingOrder leaves no trace in
                            // ManufacturingOrdersHistory unless the status changed too.
                            cmd.Parameters.AddWithValue("statusId", reader["StatusId"]);
                            cmd.ExecuteScalar();
                            count++;
                        }
                    }

                    //Check if nothing was touched
                    if (count == 0)
                    {
                        throw new ManagedException(ErrorCodes.ManufacturingOrderNotFound, $"DalSurfaceFacade.{nameof(KeepManufacturingOrderHistory)} error. Inserted {count} instead of 1 for ManufacturingOrderId={manufacturingOrderId}");
                    }
                    else if (count != 1)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareDALError, $"DalSurfaceFacade.{nameof(KeepManufacturingOrderHistory)} error. Inserted {count} instead of 1 for ManufacturingOrderId={manufacturingOrderId}");
                    }
                }
            }
        }

        /// <summary>
        /// The lock serializes this with all other writers on the shared connection, and Connect
        /// runs inside it.
        /// </summary>
        public void AssociateChipJobNct(IChipDal chip, IJobDal job, INctDal nct)
        {
            // Everything from the job lookup to the commit happens under one lock. Another thread
            // cannot change the chip or plate between the checks and the updates.
            lock (_lockObject)
            {
                // Connect must run before BeginTransaction below, because _connection is null
                // until the first successful Connect.
                Connect();

                // The trace lines repeat the barcode and job so that each program value can be
                // matched to its association in the log.
                Trace.TraceInformation($"DalSupervisionFacade.AssociateChipJobNct", "barCode=" + chip.BarCode, $"chip={chip}", "JobId=" + job.JobId, $"job={job}");
                // Each program is traced on its own line. The partition and release programs come
                // from the plate argument, and the amplification and scan programs come from the
                // chip argument.
                Trace.TraceInformation($"DalSupervisionFacade.AssociateChipJobNct", "barCode=" + chip.BarCode, "JobId=" + job.JobId, "PartitionProgram=" + nct.PartitionProgram);
                Trace.TraceInformation($"DalSupervisionFacade.AssociateChipJobNct", "barCode=" + chip.BarCode, "JobId=" + job.JobId, "AmplificationProgram=" + chip.AmplificationProgram);
                Trace.TraceInformation($"DalSupervisionFacade.AssociateChipJobNct", "barCode=" + chip.BarCode, "JobId=" + job.JobId, "ReleaseProgram=" + nct.ReleaseProgram);
                Trace.TraceInformation($"DalSupervisionFacade.AssociateChipJobNct", "barCode=" + chip.BarCode, "JobId=" + job.JobId, "ScanProgram=" + chip.ScanProgram);


                // The job insert, the state check and the chip and plate updates all share this
                // transaction. Any exception undoes the job row that was created.
                var transaction = _connection.BeginTransaction();

                try
                {
                    // Stays null only when no Jobs row has the name. After the insert branch
                    // below, it always holds the new Id.
                    long? jobId;

                    // Jobs are looked up by Name. The integer Jobs.Id found here is what gets
                    // written into Chips.JobId.
                    using (var command = new SQLiteCommand(@"
                            select Id from Jobs 
                            where Name=@JobName
                            ", _connection))
                    {
                        // job.JobId is matched against the Name column. Throughout this class, the
                        // JobId string of a job object is therefore the job's name, and Jobs.Id is
                        // the internal key.
                        command.Parameters.Add(new SQLiteParameter("JobName", job.JobId));
                        // ExecuteScalar returns null when no row matches, and the cast to long?
                        // keeps that null. A found Id must come back as a boxed Int64 for the
                        // unbox to succeed.
                        jobId = (long?)command.ExecuteScalar();
                    }

                    // A job is identified by its Name. The first association with a new name
                    // creates the Jobs row, inside the same transaction.
                    if (jobId == null) //not present on db, must a new insert
                    {
                        // RETURNING Id gives back the key that SQLite assigned to the new job row,
                        // so no second query is needed to learn it.
                        using (var command = new SQLiteCommand(@"INSERT INTO Jobs (Name)
                            VALUES
                            (@jobName)
                            RETURNING Id -- Return Id AutoIncremented value
                            ", _connection))
                        {
                            command.Parameters.Add(new SQLiteParameter("jobName", job.JobId));
                            // After this line jobId is never null, which is what the .Value call
                            // in UpdateChipAndNctFieldsDuringAssociation depends on.
                            jobId = (long?)command.ExecuteScalar();
                        }
                    }

                    //Check chip state to check is job can by associated
                    var chipBase = GetChipsByBarcode(chip.BarCode);
                    // A chip may be given a job only when it has none, or when its previous job
                    // has finished, whether completed or failed.
                    if (chipBase.State != ChipState.NoJobDefined &&
                        chipBase.State != ChipState.Completed &&
                        chipBase.State != ChipState.Failed)
                    {
                        // This refusal carries its own error code, so callers can tell it apart
                        // from database failures. Example: a chip in the Partitioning state is
                        // refused here. The rollback then also removes a job row that was inserted
                        // moments earlier for a new name.
                        throw new ManagedException(ErrorCodes.ForbiddenChipStatusForAssociation, "Job association is only allowed for NoJobDefined, Completed, or Failed chip status");
                    }

                    // The resolved Jobs.Id is passed on, not the job name. The helper reads the
                    // chip, the job and the plate again, then writes both rows and both history
                    // snapshots.
                    UpdateChipAndNctFieldsDuringAssociation(chip, nct, jobId);

                    // Commit is reached only after every check and both history snapshots have
                    // succeeded.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back the job insert, the chip update and the plate update together,
                    // then traces the message and rethrows the original exception.
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.AssociateChipJobNct error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns a job name into its Jobs.Id for CreateChipDal. It neither takes the lock nor calls
        /// Connect, so it relies on its caller for both.
        /// </summary>
        private long GetJobId(string jobId)
        {
            using (var command = new SQLiteCommand(@"
                            select Id from Jobs 
                            where Name=@jobName
                            ", _connection))
            {
                command.Parameters.Add(new SQLiteParameter("jobName", jobId));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The first matching row wins. The cast needs the Id to come back as a
                        // 64-bit integer.
                        return (long)reader["Id"];
                    }
                    // An unknown name raises JobNotFound with a short message and a detailed one.
                    // CreateChipDal calls this before its INSERT, so a bad job name means no chip
                    // is inserted.
                    throw new ManagedException(ErrorCodes.JobNotFound, "Run not found", string.Format("Job {0} not found in the database", jobId));
                }
            }
        }

        /// <summary>
        /// This inserts the chip and its first history row under the lock. It opens no connection
        /// and begins no transaction, so the caller must have opened the connection.
        /// </summary>
        public void CreateChipDal(IChipDal chip)
        {
            // The job lookup, the insert and the history snapshot all run under this one lock.
            lock (_lockObject)
            {
                // An empty job id stores NULL. A job name not present in Jobs throws before anything
                // is inserted.
                long? jobDalId = string.IsNullOrEmpty(chip.JobId) ? (long?)null : GetJobId(chip.JobId);
                // Every Chips column comes from the incoming object except two:
                // DateTimeModification, which is set to now, and JobId, which is the Jobs key
                // looked up above rather than the job name.
                using (var command = new SQLiteCommand(@"
                                INSERT INTO Chips (BarCode,UnloadedBarCode,ChipKindId,NctId,JobId,JobSteps,AmplificationProgram,ScanProgram,ChambersMaskToScan,ChipStateId,CurrentLocationId,OriginalLocationId,DateTimeAssociation,DateTimeModification,ETA,PartitionedFlag,AmplifiedFlag,ReleasedFlag,ChipChambersScanningStatus,Cancelled)
                                VALUES
                                (@barCode,@unloadedBarCode,@chipKindId,@nctId,@jobId,@jobSteps,@amplificationProgram,@scanProgram,@ChambersMaskToScan,@chipStateId,@currentLocationId,@originalLocationId,@dateTimeAssociation,@dateTimeModification,@ETA,@PartitionedFlag,@AmplifiedFlag,@ReleasedFlag, @ChipChambersScanningStatus,@cancelled)
                                RETURNING Id -- Return Id AutoIncremented value
                                ", _connection))
                {
                    command.Parameters.Add(new SQLiteParameter("barCode", chip.BarCode));
                    command.Parameters.Add(new SQLiteParameter("unloadedBarCode", chip.UnloadedBarcode));
                    // Kind, State, the locations and the flags are passed as their enum values.
                    // The readers later cast these columns straight back to the same enums.
                    command.Parameters.Add(new SQLiteParameter("chipKindId", chip.Kind));
                    command.Parameters.Add(new SQLiteParameter("nctId", chip.NctId));
                    command.Parameters.Add(new SQLiteParameter("jobId", jobDalId));
                    // The job steps are stored in the text form that JobStepsToString produces.
                    // The readers hand that text back to ChipDal as a string.
                    command.Parameters.Add(new SQLiteParameter("jobSteps", chip.JobStepsToString));
                    command.Parameters.Add(new SQLiteParameter("amplificationProgram", chip.AmplificationProgram));
                    command.Parameters.Add(new SQLiteParameter("scanProgram", chip.ScanProgram));
                    command.Parameters.Add(new SQLiteParameter("ChambersMaskToScan", chip.ChambersMaskToScan));
                    command.Parameters.Add(new SQLiteParameter("chipStateId", chip.State));
                    command.Parameters.Add(new SQLiteParameter("currentLocationId", chip.CurrentLocation));
                    command.Parameters.Add(new SQLiteParameter("originalLocationId", chip.OriginalLocation));
                    // The association time comes from the chip object, converted by ToDBDateTime.
                    // The modification time on the next line is the current time instead.
                    command.Parameters.Add(new SQLiteParameter("dateTimeAssociation", DalConstants.ToDBDateTime(chip.DateTimeAssociation)));
                    command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                    command.Parameters.Add(new SQLiteParameter("ETA", DalConstants.ToDBDateTime(chip.ETA)));
                    command.Parameters.Add(new SQLiteParameter("PartitionedFlag", chip.PartitionedFlag));
                    command.Parameters.Add(new SQLiteParameter("AmplifiedFlag", chip.AmplifiedFlag));
                    command.Parameters.Add(new SQLiteParameter("ReleasedFlag", chip.ReleasedFlag));
                    // The per-chamber scan status dictionary is flattened to text. The chip
                    // readers rebuild it with ConvertStringToDictionary.
                    command.Parameters.Add(new SQLiteParameter("ChipChambersScanningStatus", DalConstants.ConvertDictionaryToString(chip.ChipChambersScanningStatus)));
                    command.Parameters.Add(new SQLiteParameter("cancelled", chip.Cancelled));

                    long? chipDbId = (long?)command.ExecuteScalar();
                }
                // Each new chip starts with one history row. The call throws if the barcode matches no
                // row or more than one.
                KeepChipHistory(chip.BarCode);
            }
        }

        /// <summary>
        /// The load time and the modification time use one shared "now", and a plate history row is
        /// written inside the same transaction.
        /// </summary>
        public void UpdateNctLoadingDateTime(INctDal nct)
        {
            // The update and its history snapshot happen under one lock and in one transaction.
            lock (_lockObject)
            {
                // The connection has to exist before BeginTransaction can be called on it.
                Connect();
                var transaction = _connection.BeginTransaction();

                try
                {
                    var nowDateTime = DalConstants.CurrentDateTime;
                    using (var command = new SQLiteCommand(@"
                            update NCT 
                            set 
                                DateTimeLoadIntoInstrument=@dateTimeLoadIntoInstrument,
                                DateTimeModification=@dateTimeModification
                            where Id=@nctId
                            ", _connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("dateTimeLoadIntoInstrument", nowDateTime));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", nowDateTime));

                        // nct.Id is the only value read from the argument. Both new times come
                        // from the clock, not from the object.
                        command.Parameters.Add(new SQLiteParameter("nctId", nct.Id));

                        // ExecuteNonQuery returns the number of rows changed. The check below
                        // treats anything other than one as a failure.
                        int result = command.ExecuteNonQuery();
                        // The id must match exactly one plate. Otherwise the transaction rolls
                        // back before any history row is written.
                        if (result != 1)
                        {
                            throw new ManagedException($"{nameof(UpdateNctLoadingDateTime)}: {result} update for Chip plate.ChipPlateId={nct.Id}");
                        }

                        // The snapshot runs after the update, so the NCTHistory row already
                        // carries the new load time.
                        KeepNctHistory(nct.Id);
                    }

                    // Reached only when exactly one plate was updated and its snapshot was
                    // written.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateNctLoadingDateTime error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// This must run inside the caller's transaction. It updates the chip row and then its
        /// plate row, adding a history snapshot after each update.
        /// </summary>
        private void UpdateChipAndNctFieldsDuringAssociation(IChipDal chip, INctDal nct, long? jobId)
        {
            // GetChipsByBarcode takes the lock again on this thread, which is allowed. It throws
            // ChipNotFound when the barcode has no row, before anything is written.
            var chipInDb = GetChipsByBarcode(chip.BarCode);
            // The job id is always set by the caller, either found or newly inserted, so .Value is
            // safe here.
            var jobInDb = GetJob(jobId.Value);
            // This requires the incoming chip to carry a plate id. A null NctId throws before any
            // of the checks below run.
            var nctInDb = GetNct(chip.NctId.Value);
            // One timestamp is taken for every time column written below, on both the chip row and
            // the plate row.
            var nowDateTime = DalConstants.CurrentDateTime;

            // Associating a chip again with the job it already has is refused. A different job
            // replaces the old one.
            if (!string.IsNullOrEmpty(chipInDb.JobId) && chipInDb.JobId.Equals(jobInDb.JobId))
            {
                // Example: for a chip stored with job "J1", a second call for "J1" throws here,
                // while a call for "J2" passes and overwrites JobId. This exception carries no
                // error code.
                throw new ManagedException("Chips already associated to job  " + chipInDb.JobId + " !!!");
            }

            // GetNct returns null for an unknown id instead of throwing. This test is what turns a
            // plate id with no matching row into an error.
            if (nctInDb == null)
            {
                throw new ManagedException("Chip " + chip.BarCode + " is not associated to any Chip plate!");
            }

            // The plate passed in must be the plate already stored for the chip. Programs are
            // written to that plate only.
            if (nctInDb.Id != nct.Id)
            {
                // The test compares the plate looked up from the incoming chip's NctId with the
                // nct argument. A mismatch throws before the chip row is touched.
                throw new ManagedException($"Chip {chip.BarCode} try to update Chip plate {nct.Id} but is associated to Chip plate {nctInDb.Id} !");
            }

            // A single statement keyed by barcode rewrites every job-related column of the chip,
            // inside the caller's transaction.
            using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                                ChipStateId=@chipstateId,
                                JobId=@jobId,
                                JobSteps = @jobStep,
                                AmplificationProgram = @amplificationProgram,
                                ScanProgram = @scanProgram,
                                ChambersMaskToScan = @chambersMaskToScan,
                                DateTimeAssociation = @dateTimeAssociation,
                                DateTimeModification =@dateTimeModification,
                                ETA= @eta,
                                PartitionedFlag = @partitionedFlag,
                                AmplifiedFlag = @amplifiedFlag,
                                ReleasedFlag = @releasedFlag,
                                ChipChambersScanningStatus = @chipChamberScanningStatus,
                                Cancelled = @cancelled
                            where BarCode=@barCode
                            ", _connection))
            {
                // State, steps, programs, mask, ETA, flags, scan status and Cancelled are all
                // taken from the incoming chip object. Only the job key comes from the database
                // lookup.
                command.Parameters.Add(new SQLiteParameter("chipstateId", chip.State));
                command.Parameters.Add(new SQLiteParameter("jobId", jobId));
                command.Parameters.Add(new SQLiteParameter("jobStep", chip.JobStepsToString));
                command.Parameters.Add(new SQLiteParameter("amplificationProgram", chip.AmplificationProgram));
                command.Parameters.Add(new SQLiteParameter("scanProgram", chip.ScanProgram));
                command.Parameters.Add(new SQLiteParameter("chambersMaskToScan", chip.ChambersMaskToScan));
                // The association time and the modification time share one "now" value, so they
                // are identical in the row and in its history snapshot.
                command.Parameters.Add(new SQLiteParameter("dateTimeAssociation", nowDateTime));
                command.Parameters.Add(new SQLiteParameter("dateTimeModification", nowDateTime));
                command.Parameters.Add(new SQLiteParameter("eta", chip.ETA));
                command.Parameters.Add(new SQLiteParameter("partitionedFlag", chip.PartitionedFlag));
                command.Parameters.Add(new SQLiteParameter("amplifiedFlag", chip.AmplifiedFlag));
                command.Parameters.Add(new SQLiteParameter("releasedFlag", chip.ReleasedFlag));
                command.Parameters.Add(new SQLiteParameter("chipChamberScanningStatus", DalConstants.ConvertDictionaryToString(chip.ChipChambersScanningStatus)));
                command.Parameters.Add(new SQLiteParameter("cancelled", chip.Cancelled));
                command.Parameters.Add(new SQLiteParameter("barCode", chip.BarCode));

                var result = command.ExecuteNonQuery();

                // Zero rows means the chip was not found by barcode at update time, and more than
                // one means the barcode is duplicated. Both throw, and the caller rolls back.
                if (result != 1)
                {
                    throw new ManagedException($"{nameof(UpdateChipAndNctFieldsDuringAssociation)}: {result} update for Chip.BarCode={chip.BarCode} associated to JobId={jobId}");
                }

                // The chip snapshot is written before the plate update. If the plate step fails,
                // the caller's rollback discards this history row as well.
                KeepChipHistory(chip.BarCode);
            }

            // Only the plate's association time, modification time and two programs change. Its
            // location and InProcess value stay as they are.
            using (var command = new SQLiteCommand(@"
                            update NCT 
                            set 
                                DateTimeLastChipAssociation=@dateTimeLastChipAssociation,
                                DateTimeModification=@dateTimeModification,
                                PartitionProgram=@partitionProgram,
                                ReleaseProgram=@releaseProgram
                            where Id=@nctId
                            ", _connection))
            {
                command.Parameters.Add(new SQLiteParameter("dateTimeLastChipAssociation", nowDateTime));
                command.Parameters.Add(new SQLiteParameter("dateTimeModification", nowDateTime));
                // The partition and release programs are plate-level values taken from nct. The
                // amplification and scan programs went to the chip row above.
                command.Parameters.Add(new SQLiteParameter("partitionProgram", nct.PartitionProgram));
                command.Parameters.Add(new SQLiteParameter("releaseProgram", nct.ReleaseProgram));
                // The plate is updated through the chip's stored plate id, which the checks above
                // make equal to nct.Id.
                command.Parameters.Add(new SQLiteParameter("nctId", chipInDb.NctId));
                var result = command.ExecuteNonQuery();

                if (result != 1)
                {
                    throw new ManagedException($"{nameof(UpdateChipAndNctFieldsDuringAssociation)}: {result} update for Chip plate.ChipPlateId={chipInDb.NctId}");
                }

                // .Value cannot meet null here. A null chipInDb.NctId would make the update above
                // match no row, and it would already have thrown.
                KeepNctHistory(chipInDb.NctId.Value);
            }
        }

        /// <summary>
        /// The plate gets an empty date, empty programs and the Insert location. The returned
        /// object mirrors what was inserted, so the caller need not read it back.
        /// </summary>
        public INctDal CreateNct(List<string> barcode)
        {
            // Insert, snapshot and commit run under one lock, so the id returned is the one this
            // call created.
            lock (_lockObject)
            {
                Connect();
                var transaction = _connection.BeginTransaction();

                try
                {
                    // Bit n is set when barcode n was read, meaning its string is non-empty.
                    // Example: a first and third barcode that were read, with an empty second,
                    // give 1 + 4 = 5. The list must have at least three entries, or indexing
                    // throws.
                    int combinationInt = 0;
                    combinationInt += barcode[0] == "" ? 0 : 1;
                    combinationInt += barcode[1] == "" ? 0 : 2;
                    combinationInt += barcode[2] == "" ? 0 : 4;



                    long? nctDbId;
                    using (var command = new SQLiteCommand(@"INSERT INTO NCT (DateTimeLoadIntoInstrument,DateTimeLastChipAssociation,DateTimeModification,LoaderLocationId,PartitionProgram,ReleaseProgram,ChipBarcodesReadMask)
                            VALUES
                            (@DateTimeLoadIntoInstrument,@DateTimeLastChipAssociation,@dateTimeModification,@loaderLocationId,@partitionProgram,@releaseProgram,@chipBarcodesReadMask)
                            RETURNING Id -- Return Id AutoIncremented value
                            ", _connection))
                    {
                        // The two date columns start as empty strings rather than NULL. GetNct
                        // later passes that text through FromDbStr and FromDBDateTime.
                        command.Parameters.Add(new SQLiteParameter("DateTimeLoadIntoInstrument", string.Empty));
                        command.Parameters.Add(new SQLiteParameter("DateTimeLastChipAssociation", string.Empty));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        // A new plate always starts at InsertPosition.
                        // UpdateDatabaseDuringInitialization looks for plates at that position
                        // when it clears plates at startup.
                        command.Parameters.Add(new SQLiteParameter("loaderLocationId", LoaderLocation.InsertPosition));
                        command.Parameters.Add(new SQLiteParameter("partitionProgram", string.Empty));
                        command.Parameters.Add(new SQLiteParameter("releaseProgram", string.Empty));
                        // The mask computed above is stored on the plate and also passed into the
                        // returned NctDal.
                        command.Parameters.Add(new SQLiteParameter("chipBarcodesReadMask", combinationInt));
                        // RETURNING Id gives the new plate key, which the trace line, the history
                        // row and the returned NctDal all need.
                        nctDbId = (long?)command.ExecuteScalar();
                    }

                    // The new id is traced before the snapshot, so it appears in the log even if
                    // the snapshot then fails and is rolled back.
                    Trace.TraceInformation($"{nameof(DalSupervisionFacade)}.{nameof(CreateNct)}", $"Nct ID: {nctDbId.Value}");

                    // The snapshot is written inside the transaction. If it fails, the rollback
                    // removes the new plate too.
                    KeepNctHistory(nctDbId.Value);
                    // Commit happens before the NctDal is built, so the returned object describes
                    // a row that has already been committed.
                    transaction.Commit();
                    // The DateTime values stay null here, even though the row stores empty strings
                    // for them.
                    return new NctDal(nctDbId.Value, LoaderLocation.InsertPosition, null, InProcessNctRequestAction.NoProcess, null, null, string.Empty, string.Empty, combinationInt);
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"{nameof(DalSupervisionFacade)}.{nameof(CreateNct)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// This has no transaction of its own. It is used from UpdateMoveNct, which commits the
        /// plate move together with the chip moves.
        /// </summary>
        private void UpdateNctCurrentLocationWithoutTransaction(long nctId, LoaderLocation loaderLocation)
        {
            // Changes only the location and modification time of the plate, leaving its programs,
            // dates and InProcess untouched.
            using (var command = new SQLiteCommand(@"
                            update NCT 
                            set 
                            LoaderLocationId=@loaderLocation,
                            DateTimeModification=@dateTimeModification
                            where Id=@nctId
                            ", _connection))
            {
                // The location is stored as its enum value. The readers cast LoaderLocationId
                // straight back to LoaderLocation.
                command.Parameters.Add(new SQLiteParameter("loaderLocation", loaderLocation));
                command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                command.Parameters.Add(new SQLiteParameter("nctId", nctId));
                var result = command.ExecuteNonQuery();
                // Anything other than one updated row throws. UpdateMoveNct's catch turns that
                // into a rollback of the whole move.
                if (result != 1)
                {
                    throw new ManagedException($"ChipPlateId {nctId} not updated in DalSupervision.{nameof(UpdateNctCurrentLocationWithoutTransaction)} (new loaderLocation: {loaderLocation}). NbUpdated:{result}");
                }
                // The snapshot follows the update, so the plate history records the new location
                // before any chip of the plate is moved.
                KeepNctHistory(nctId);
            }
        }

        /// <summary>
        /// InProcess 0 means no action is in process. CleanAllInProcessNctStatus resets every
        /// non-zero value back to 0 at startup.
        /// </summary>
        public void SetNctInProcess(long nctId, InProcessNctRequestAction inProcess)
        {
            // The status change and its snapshot run under one lock and in one transaction.
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"{nameof(DalSupervisionFacade)}.{nameof(SetNctInProcess)}", $"ncdId={nctId}, inProcess={inProcess}");

                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update NCT 
                            set 
                            InProcess=@inProcess,
                            DateTimeModification=@dateTimeModification
                            where Id=@nctId
                            ", _connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        // The action is stored as its enum value. The readers cast InProcess back
                        // without a DBNull check, so this column must not be NULL.
                        command.Parameters.Add(new SQLiteParameter("inProcess", inProcess));
                        command.Parameters.Add(new SQLiteParameter("nctId", nctId));
                        var result = command.ExecuteNonQuery();
                        if (result != 1)
                        {
                            throw new ManagedException($"ChipPlateId {nctId} not updated in DalSupervision.{nameof(SetNctInProcess)} NbUpdated:{result}");
                        }
                        // The snapshot records the new InProcess value. It is written only after
                        // exactly one plate was updated.
                        KeepNctHistory(nctId);
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(SetNctInProcess)} NctId {nctId} error:{e.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Books the original lift slot of a plate, once. It checks the slot range, refuses a plate
        /// that already has a slot, then updates the plate and writes a snapshot in one
        /// transaction. Example: Slot3 on a plate with no slot succeeds, and a later call with
        /// Slot3 or Slot5 throws.
        /// </summary>
        public void SetNctLiftSlot(long nctId, LoaderLocation slot)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"{nameof(DalSupervisionFacade)}.{nameof(SetNctLiftSlot)}", $"ncdId={nctId}, location={slot}");

                // Only lift slots from LS_1 to LS_8 are accepted. The check and the booking test
                // run before the transaction begins, so a throw here leaves none open.
                if (((int)slot < (int)LoaderLocation.Slot1) || ((int)slot > (int)LoaderLocation.Slot8))
                {
                    // The range test compares the underlying integer values, so any value that
                    // lies numerically between Slot1 and Slot8 passes.
                    throw new ManagedException($"DalSupervisionFacade.{nameof(SetNctLiftSlot)} - Slot {slot} invalid, ChipPlateId {nctId}");
                }

                // A plate id that is unknown makes GetNct return null, and the HasValue access
                // then throws.
                INctDal nctPlate = GetNct(nctId);

                // A plate's original lift slot can be set only once. A second call throws even
                // with the same slot.
                if (nctPlate.OriginalLiftSlotId.HasValue)
                {
                    // The message names both the requested slot and the slot already stored on the
                    // plate.
                    throw new ManagedException($"DalSupervisionFacade.{nameof(SetNctLiftSlot)} - Slot {slot} alreay booked for slot {nctPlate.OriginalLiftSlotId}, ChipPlateId {nctId}");

                }

                // The transaction begins only after the read-only checks, so a refused call never
                // opens one.
                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update NCT 
                            set 
                            OriginalLiftSlotId=@originalLiftSlotId,
                            DateTimeModification=@dateTimeModification
                            where Id=@nctId
                            ", _connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        // The slot is stored as its enum value. GetNct reads it back through
                        // FromDbLoaderLocation.
                        command.Parameters.Add(new SQLiteParameter("originalLiftSlotId", slot));
                        command.Parameters.Add(new SQLiteParameter("nctId", nctId));
                        var result = command.ExecuteNonQuery();
                        if (result != 1)
                        {
                            throw new ManagedException($"ChipPlateId {nctId} not updated in DalSupervision.{nameof(SetNctLiftSlot)} NbUpdated:{result}");
                        }
                        // The snapshot makes the booked slot visible in NCTHistory together with
                        // the modification time.
                        KeepNctHistory(nctId);
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(SetNctLiftSlot)} NctId {nctId} error:{e.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// This returns null when no plate has the id, instead of throwing.
        /// </summary>
        public INctDal GetNct(long nctId)
        {
            // The lock keeps this read from running while another thread is between the steps of a
            // write on the shared connection.
            lock (_lockObject)
            {
                Connect();

                // The command is bound to the shared connection. The query text and the parameter
                // are set on the next lines.
                using (var command = new SQLiteCommand(this._connection))
                {
                    command.CommandText = "select * from NCT where Id = @nctId ";
                    command.Parameters.AddWithValue("nctId", nctId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Id, LoaderLocationId and InProcess are cast without DBNull checks,
                            // so those columns must be filled. The nullable columns go through the
                            // FromDb helpers.
                            return new NctDal(
                                (long)reader["Id"],
                                (LoaderLocation)reader["LoaderLocationId"],
                               FromDbLoaderLocation(reader["OriginalLiftSlotId"]),
                                (InProcessNctRequestAction)reader["InProcess"],
                                DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLastChipAssociation"])),
                                DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLoadIntoInstrument"])),
                                FromDbStr(reader["PartitionProgram"]),
                                FromDbStr(reader["ReleaseProgram"]),
                                FromDbInt(reader["ChipBarcodesReadMask"]));
                        }

                        // A missing plate is only traced at information level. Callers must test
                        // the result for null.
                        Trace.TraceInformation($"SupervisionDal.{nameof(GetNct)} nctId={nctId} not found.");
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// When several plates share a location, only the first row read is returned.
        /// </summary>
        public INctDal GetNct(LoaderLocation loaderLocation)
        {
            lock (_lockObject)
            {
                Connect();

                using (var command = new SQLiteCommand(this._connection))
                {
                    command.CommandText = "select * from NCT where LoaderLocationId = @loaderLocationId ";
                    // The enum is bound as a parameter value. There is no ORDER BY, so when
                    // several plates share the location, the one returned depends on the order in
                    // which SQLite yields the rows.
                    command.Parameters.AddWithValue("loaderLocationId", loaderLocation);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new NctDal(
                                (long)reader["Id"],
                                (LoaderLocation)reader["LoaderLocationId"],
                                FromDbLoaderLocation(reader["OriginalLiftSlotId"]),
                                (InProcessNctRequestAction)reader["InProcess"],
                                DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLastChipAssociation"])),
                                DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLoadIntoInstrument"])),
                                FromDbStr(reader["PartitionProgram"]),
                                FromDbStr(reader["ReleaseProgram"]),
                                FromDbInt(reader["ChipBarcodesReadMask"]));
                        }

                        Trace.TraceInformation($"SupervisionDal.{nameof(GetNct)} - No NCT found at loaderLocation={loaderLocation}.");
                        return null;
                    }
                }
            }
        }

        public List<IChipDal> GetChipsByNct(long nctId)
        {
            lock (_lockObject)
            {
                Connect();
                // The list is created before the query, so a plate with no chips gives an empty
                // list rather than null.
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        command.CommandText = $"select chips.*, " +
                            $"   (select Jobs.Name " +
                            $"   from JOBS " +
                            $"   where Chips.JobId = Jobs.Id) as JobName " +
                            $"from Chips where NctId = @nctId";
                        command.Parameters.AddWithValue("nctId", nctId);
                        // The job name is taken from a correlated subquery, so a chip with no job
                        // gets a NULL name.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row becomes a ChipDal. BarCode, ChipKindId and ChipStateId
                                // are cast directly and must not be NULL, and the other columns go
                                // through the FromDb helpers.
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is traced and rethrown, and no partial list is returned.
                    Trace.TraceError("DalSupervisionFacade.GetChipsByNct error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        public List<IChipDal> GetChipsByJob(string jobId)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                // Connect still runs before this early return. An empty name may open the
                // database, but it never queries it.
                if (string.IsNullOrEmpty(jobId)) return ret;

                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // The WHERE on j.Name turns the outer join into an inner one, so only
                        // chips whose job has this exact name are returned. An empty name returns
                        // an empty list before any query runs.
                        command.CommandText = @"select * from CHIPS c 
                                            left outer join JOBS j on j.Id = c.JobId 
                                            where j.Name = @jobName";
                        command.Parameters.AddWithValue("jobName", jobId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The join brings in the columns of both tables. The job name is
                                // read from the Jobs column Name, and the chip values from the
                                // Chips columns.
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["Name"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsByJob error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        public List<IChipDal> GetChipsByJobAndNct(string jobId, long nctId)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // SQLite lets the WHERE clause refer to the output alias JobName, so the
                        // job filter compares the result of the subquery. A chip without a job has
                        // a NULL JobName and never matches.
                        command.CommandText = $"select chips.*, " +
                            $"   (select Jobs.Name " +
                            $"   from JOBS " +
                            $"   where Chips.JobId = Jobs.Id) as JobName " +
                            $"from Chips where JobName = @jobName and NctId = @nctId";
                        command.Parameters.AddWithValue("jobName", jobId);
                        command.Parameters.AddWithValue("nctId", nctId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The mapping is the same as in GetChipsByNct, so a chip reads
                                // identically whichever query found it.
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsByJobAndNct error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// This reads ChipsHistory, not Chips, so it returns one row for every snapshot taken while
        /// the chip was out of the robot for this plate. The same barcode can appear more than
        /// once.
        /// </summary>
        public List<IChipDal> GetChipsOutOfTheInstrumeByNct(long nctId)
        {
            // Reads history rows, so chips that UpdateMoveNct has already deleted from Chips still
            // show up here.
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // The location is written into the SQL text as the integer value of
                        // RoboticLocation.OutOfTheMachine. Only the plate id is passed as a
                        // parameter.
                        command.CommandText =
                            $"select ChipsHistory.*, " +
                            $"   (select Jobs.Name " +
                            $"   from JOBS " +
                            $"   where ChipsHistory.JobId = Jobs.Id) as JobName " +
                            $"from ChipsHistory where NctId = @nctId and CurrentLocationId = {((int)RoboticLocation.OutOfTheMachine)} ";
                        command.Parameters.AddWithValue("nctId", nctId);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The history row has no separate unloaded-barcode handling here:
                                // UnloadedBarCode is read from the ChipsHistory copy that
                                // KeepChipHistory wrote.
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                               ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsByNct error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        public List<IChipDal> GetChipsOnBoard()
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // The plate filter keeps every plate whose LoaderLocationId lies between
                        // the two literal bounds, both included, which are written straight into
                        // the SQL text. A chip with a NULL NctId is never returned, because IN
                        // never matches NULL.
                        command.CommandText =
                            $"select chips.* ," +
                            $"   (select Jobs.Name " +
                            $"   from JOBS " +
                            $"   where (Chips.JobId = Jobs.Id)) as JobName " +
                            $"from Chips WHERE NctId IN (select NCT.Id from NCT where (NCT.LoaderLocationId >= {0})" +
                            $" AND(NCT.LoaderLocationId <= {8})) ";

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                               ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsOnBoard error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        public List<IChipDal> GetChipsOnInsertPosition()
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // The plate is found by a scalar subquery on a literal location id. If
                        // several plates match, SQLite uses the first row it finds. If none
                        // matches, the comparison is with NULL and no chip is returned.
                        command.CommandText =
                            $"select chips.* ," +
                            $"   (select Jobs.Name " +
                            $"   from JOBS " +
                            $"   where (Chips.JobId = Jobs.Id)) as JobName " +
                            $"from Chips WHERE NctId = (select NCT.Id from NCT where NCT.LoaderLocationId = {100})";

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsOnBoard error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// This deletes chip rows only and has no transaction of its own. Barcodes that are unknown
        /// delete nothing and do not raise an error.
        /// </summary>
        private void RemoveChipsFromDatabase(List<string> barcodesList)
        {
            Trace.TraceInformation($"DalSupervisionFacade.{nameof(RemoveChipsFromDatabase)}", "Barcodes=" + string.Join(" ", barcodesList));
            try
            {
                // Issues one DELETE per barcode, and an empty list issues no statement at all. The
                // ChipsHistory rows for the removed chips stay in place.
                foreach (string barCode in barcodesList)
                {
                    using (var command = new SQLiteCommand(_connection))
                    {
                        command.CommandText = $"DELETE FROM Chips WHERE BarCode = @barCode";
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        // The number of deleted rows is not looked at, so a barcode with no row
                        // passes quietly.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"DalSupervisionFacade.{nameof(RemoveChipsFromDatabase)} BarCodes {barcodesList} error:{e.Message}");
                throw;
            }
        }

        public List<INctDal> GetNctLoaded()
        {
            lock (_lockObject)
            {
                Connect();
                List<INctDal> ret = new List<INctDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // Every plate whose location is a known loader location other than
                        // Undefined counts as loaded. A location id missing from LoaderLocations
                        // is excluded.
                        command.CommandText = "select * from NCT WHERE LoaderLocationId IN (select Id from LoaderLocations WHERE Id != @id)";
                        // The excluded id is LoaderLocation.OutOfTheMachine. Plates moved there by
                        // UpdateMoveNct, for example during initialization, drop out of this list.
                        command.Parameters.AddWithValue("id", LoaderLocation.OutOfTheMachine);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ret.Add(new NctDal(
                                    (long)reader["Id"],
                                    (LoaderLocation)reader["LoaderLocationId"],
                                    FromDbLoaderLocation(reader["OriginalLiftSlotId"]),
                                    (InProcessNctRequestAction)reader["InProcess"],
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLastChipAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeLoadIntoInstrument"])),
                                    FromDbStr(reader["PartitionProgram"]),
                                    FromDbStr(reader["ReleaseProgram"]),
                                    FromDbInt(reader["ChipBarcodesReadMask"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetNctLoaded error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// This opens one query per loaded plate. Each call takes the lock on its own, so the
        /// result is not a single consistent snapshot.
        /// </summary>
        public List<INctDal> GetNctLoadedByJob(string jobId)
        {
            // The result keeps the order of GetNctLoaded and holds only plates with at least one
            // chip of the job.
            List<INctDal> ret = new List<INctDal>();
            foreach (INctDal nct in GetNctLoaded())
            {
                // Each test runs GetChipsByNct. Five loaded plates therefore cost six separate
                // locked queries: one for the plates and one per plate.
                if (NctBelongToJob(nct.Id, jobId))
                {
                    ret.Add(nct);
                }
            }
            return ret;
        }

        /// <summary>
        /// Has no SQL of its own and takes no lock itself. GetChipsByNct locks once for the read,
        /// and the loop stops at the first matching chip.
        /// </summary>
        public bool NctBelongToJob(long nctId, string jobId)
        {
            foreach (IChipDal chip in GetChipsByNct(nctId))
            {
                // A plate belongs to a job when at least one of its chips has that job name.
                // Comparing with == means a null jobId matches chips that have no job.
                if (chip.JobId == jobId) return true;
            }
            // Reached when the plate has no chips, or when none of its chips carries the job name.
            return false;
        }

        /// <summary>
        /// Moves one chip to a new robotic location and writes a snapshot, in one transaction.
        /// Initialization uses it for each chip it puts back, and each such call commits on its
        /// own.
        /// </summary>
        public void UpdateChipCurrentLocation(string barCode, RoboticLocation roboticLocation)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateChipCurrentLocation)}", "barCode=" + barCode, $"roboticLocation={roboticLocation}");
                // The transaction covers the update and the snapshot only. Nothing else about the
                // chip is checked first.
                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            CurrentLocationId=@roboticLocation,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The location is stored as its enum value. The readers cast
                        // CurrentLocationId back through FromDbRoboticLocation.
                        command.Parameters.Add(new SQLiteParameter("roboticLocation", roboticLocation));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        var result = command.ExecuteNonQuery();

                        // Zero rows means the barcode is unknown and raises the database error
                        // code. More than one row raises a generic error. In both cases the
                        // history row is not written and the transaction is rolled back.
                        if (result == 0)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipCurrentLocation)} (new roboticLocation: {roboticLocation}). NbUpdated:{result}");
                        }
                        else if (result != 1)
                        {
                            throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipCurrentLocation)} (new roboticLocation: {roboticLocation}). NbUpdated:{result}");
                        }
                    }
                    // The snapshot is taken only after the row-count check passes, so a failed
                    // update leaves no history row.
                    KeepChipHistory(barCode);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(UpdateChipCurrentLocation)} BarCode {barCode} error:{e.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets where a chip was first placed. Example: a chip whose OriginalLocationId is
        /// OutOfTheMachine can be given NCT_2. A second call then reads NCT_2 and throws, so the
        /// original location changes at most once.
        /// </summary>
        public void UpdateChipOriginalLocation(string barCode, RoboticLocation roboticLocation)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateChipOriginalLocation)}", "barCode=" + barCode, $"location={roboticLocation}");
                var transaction = _connection.BeginTransaction();

                try
                {
                    RoboticLocation actualLocation;
                    // The value read is the stored OriginalLocationId, not CurrentLocationId. A
                    // NULL column would come back as DBNull and make the cast throw.
                    using (var command = new SQLiteCommand(@"
                            select OriginalLocationId from Chips 
                            where BarCode=@barCode
                            ", _connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        // ExecuteScalar returns null for an unknown barcode, and the cast then
                        // throws before any update runs.
                        actualLocation = (RoboticLocation)command.ExecuteScalar();
                    }

                    // The original location may be set only while it is still OutOfRobot, which is
                    // the value of a chip that has not been placed yet. After that the original
                    // location is fixed.
                    if (actualLocation != RoboticLocation.OutOfTheMachine)
                    {
                        // This is thrown inside the try, so it passes through the rollback and is
                        // traced before it reaches the caller.
                        throw new ManagedException("Impossible to modify OriginalLocation for the Chip " + barCode + ". Chip already moved");
                    }

                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            OriginalLocationId=@originalLocationId,
                            DateTimeAssociation=@dateTimeAssociation,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The location is stored as its enum value, and the association time is
                        // reset to now on the following lines.
                        command.Parameters.Add(new SQLiteParameter("originalLocationId", roboticLocation));
                        var nowDateTime = DalConstants.CurrentDateTime;
                        // Setting the original location also resets the association time, using
                        // the same "now" as the modification time.
                        command.Parameters.Add(new SQLiteParameter("dateTimeAssociation", nowDateTime));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", nowDateTime));
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));

                        // The barcode was found by the read above, so zero rows here would mean
                        // the row was not matched at update time.
                        var result = command.ExecuteNonQuery();

                        if (result == 0)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipCurrentLocation)} (new roboticLocation: {roboticLocation}). NbUpdated:{result}");
                        }
                        else if (result != 1)
                        {
                            throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipOriginalLocation)} (new robotic location: {roboticLocation}). NbUpdated:{result}");
                        }
                    }
                    // The snapshot is taken inside the transaction, so the history shows the new
                    // original location and association time together.
                    KeepChipHistory(barCode);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateChipOriginalLocation error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the chip's state before UpdateChipStatus overwrites it with Failed, and sets the
        /// KO flag of the step the chip was in. An unknown barcode reads no row and writes nothing.
        /// </summary>
        private void SetFlagToKoInCaseOfFailedChipWithoutTransaction(string barCode)
        {

            // Only ChipStateId is selected. The switch below needs nothing else.
            using (var command = new SQLiteCommand(@"select ChipStateId from chips where BarCode=@barCode", _connection))
            {
                command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                // The reader over Chips stays open while the flag update below writes to Chips on
                // the same connection.
                using (var reader = command.ExecuteReader())
                {
                    // The cast from int? to ChipState in the switch throws
                    // InvalidOperationException if ChipStateId is NULL.
                    while (reader.Read())
                    {
                        // Only a chip that fails while in the dispense or amplification position
                        // gets a KO flag for the matching step. A chip in the optical module, or
                        // in any other state, keeps its flags as they are.
                        switch ((ChipState)FromDbInt(reader["ChipStateId"]))
                        {
                            case ChipState.Partitioning:
                                // UpdateChipFlagWithoutTransaction also writes a snapshot. A chip
                                // that fails while Partitioning therefore gets two history rows
                                // from one UpdateChipStatus call: one with the KO flag and the old
                                // state, then one with the Failed state.
                                UpdateChipFlagWithoutTransaction(barCode, JobStep.Partition, ChipFlags.KO);
                                break;
                            case ChipState.Amplifying:
                                UpdateChipFlagWithoutTransaction(barCode, JobStep.Amplification, ChipFlags.KO);
                                break;
                            // Scanning, and every state not listed, leaves the flags untouched and
                            // writes no extra history row.
                            case ChipState.Scanning:
                                //NO FLAG FOR OTHER
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the chip's state and its Cancelled value together, then writes a snapshot, all in
        /// one transaction. Only the Failed state triggers the KO flag step first.
        /// </summary>
        public void UpdateChipStatus(string barCode, ChipState status, bool cancelledByUser)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateChipStatus)}", "barCode=" + barCode, $"status={status}");
                // The transaction also covers the flag update, so a failed flag write undoes the
                // state change too.
                var transaction = _connection.BeginTransaction();

                try
                {
                    // The KO flag is written before the state update, inside the same transaction.
                    // A failure in either write rolls back both of them.
                    if (status == ChipState.Failed) 
                    {
                        // This must run before the UPDATE, because once the state is Failed the
                        // helper can no longer tell which step the chip failed in.
                        SetFlagToKoInCaseOfFailedChipWithoutTransaction(barCode);
                    }

                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            ChipStateId=@chipStateId,
                            Cancelled=@cancelled,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The state is stored as its enum value. The readers cast ChipStateId back
                        // without a DBNull check.
                        command.Parameters.Add(new SQLiteParameter("chipStateId", status));
                        // Cancelled is overwritten on every state change, so a later call with
                        // false clears an earlier cancellation.
                        command.Parameters.Add(new SQLiteParameter("cancelled", cancelledByUser));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));

                        var result = command.ExecuteNonQuery();

                        if (result == 0)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipStatus)} (new ChipState: {status}). NbUpdated:{result}");
                        }
                        else if (result != 1)
                        {
                            throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipStatus)} (new ChipState: {status}). NbUpdated:{result}");
                        }
                    }

                    // The snapshot records the new state and Cancelled value. For a Failed chip,
                    // it follows the flag snapshot already written.
                    KeepChipHistory(barCode);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateChipStatus error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes one step flag for a chip and then writes a snapshot, inside the caller's
        /// transaction. The step decides which of the three flag columns is written.
        /// </summary>
        private void UpdateChipFlagWithoutTransaction(string barcode, JobStep step, ChipFlags flag)
        {
            string fieldName = "";
            // Example: JobStep.Release selects ReleasedFlag. The SQL then becomes "update Chips
            // set ReleasedFlag=@releasedFlag where BarCode = @barCode".
            switch (step)
            {
                case JobStep.Partition:
                    fieldName = "PartitionedFlag";
                    break;
                case JobStep.Amplification:
                    fieldName = "AmplifiedFlag";
                    break;
                case JobStep.Release:
                    fieldName = "ReleasedFlag";
                    break;
                // Scan leaves fieldName empty, so the check below throws for it.
                case JobStep.Scan:
                    //No interesting text for scan process flag
                    break;
                case JobStep.SaveResultFile:
                    //Not here
                    break;
            }

            // Scan, SaveResultFile and any other step leave fieldName empty, so those steps always
            // throw here and nothing is written.
            if (string.IsNullOrEmpty(fieldName))
            {
                // This exception carries no error code. Through UpdateChipFlag it causes a
                // rollback, and nothing is written.
                throw new ManagedException("Field not updated");
            }

            // The parameter name is built from the column name with its first letter lowercased.
            // For example, "AmplifiedFlag" becomes "@amplifiedFlag". The dateTimeModification
            // parameter is added, but the SQL text does not reference it.
            using (var command = new SQLiteCommand(
               "update Chips set " + fieldName + "=@" + char.ToLower(fieldName[0]) + fieldName.Substring(1, fieldName.Length - 1) + " where BarCode = @barCode",
               _connection))
            {
                // Parameter names are matched case-sensitively, so it takes the lowercased form
                // the SQL uses.
                command.Parameters.Add(new SQLiteParameter(char.ToLower(fieldName[0]) + fieldName.Substring(1), flag));
                command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                command.Parameters.Add(new SQLiteParameter("barCode", barcode));
                // Anything other than one updated row throws before the snapshot is taken.
                var result = command.ExecuteNonQuery();

                if (result == 0)
                {
                    throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barcode} not updated in DalSupervision.{nameof(UpdateChipFlagWithoutTransaction)} (new ChipFlag: {flag}). NbUpdated:{result}");
                }
                else if (result != 1)
                {
                    throw new ManagedException($"BarCode {barcode} not updated in DalSupervision.{nameof(UpdateChipFlagWithoutTransaction)} (new ChipFlag: {flag}). NbUpdated:{result}");
                }
            }

            // The snapshot shows the new flag value, inside whichever transaction the caller
            // opened.
            KeepChipHistory(barcode);
        }

        /// <summary>
        /// A public wrapper that adds only the lock, Connect, the trace and the transaction around
        /// the helper. A Scan or SaveResultFile step throws and rolls back.
        /// </summary>
        public void UpdateChipFlag(string barcode, JobStep step, ChipFlags flag)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateChipFlag)}", "barCode=" + barcode, $"jobStep={step}", $"flag={flag}");
                var transaction = _connection.BeginTransaction();

                try
                {
                    // All of the work, including the history snapshot, happens inside this call,
                    // between BeginTransaction and Commit.
                    UpdateChipFlagWithoutTransaction(barcode, step, flag);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(UpdateChipFlag)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The dictionary is stored as text through ConvertDictionaryToString. The read path
        /// reverses it with ConvertStringToDictionary.
        /// </summary>
        public void UpdateChipChamberScanningStatus(string barCode, Dictionary<string, ChipFlags> dict)
        {
            lock (_lockObject)
            {
                Connect();
                // The dictionary is converted once for the trace and once more for the parameter,
                // so both show the same text.
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateChipChamberScanningStatus)}", "barCode=" + barCode, "chamberscanningstatus=" +
                    DalConstants.ConvertDictionaryToString(dict));
                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            ChipChambersScanningStatus=@chipChambersScanningStatus,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The whole stored text is replaced. Chambers missing from dict disappear
                        // from the stored status.
                        command.Parameters.Add(new SQLiteParameter("chipChambersScanningStatus", DalConstants.ConvertDictionaryToString(dict)));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        var result = command.ExecuteNonQuery();

                        if (result == 0)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipChamberScanningStatus)}. NbUpdated:{result}");
                        }
                        else if (result != 1)
                        {
                            throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipChamberScanningStatus)}. NbUpdated:{result}");
                        }
                    }
                    // The snapshot is taken after the row-count check, inside the transaction.
                    KeepChipHistory(barCode);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateChipChamberScanningStatus error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The ETA change writes no history row. With throwIfError false, a missing chip or a
        /// database error is only traced, and the rollback still runs.
        /// </summary>
        public void UpdateChipETA(string barCode, DateTime? eta, bool throwIfError = true)
        {
            lock (_lockObject)
            {
                Connect();
                // No trace line is written on entry. Only failures are traced, in the catch.
                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            ETA=@eta,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The ETA goes through ToDBDateTime, the same conversion CreateChipDal
                        // uses for this column.
                        command.Parameters.Add(new SQLiteParameter("eta", DalConstants.ToDBDateTime(eta)));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        // result is checked only when throwIfError is true. With false, zero or
                        // several updated rows are committed without complaint.
                        int result = command.ExecuteNonQuery();

                        if (throwIfError)
                        {
                            if (result == 0)
                            {
                                throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipETA)} (new ChipETA: {eta}). NbUpdated:{result}");
                            }
                            else if (result != 1)
                            {
                                throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(UpdateChipETA)} (new ChipETA: {eta}). NbUpdated:{result}");
                            }
                        }
                    }
                    // No KeepChipHistory call precedes the commit, so ChipsHistory keeps the ETA
                    // from the last snapshot taken for another reason.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateChipETA error:" + e.Message);
                    // When the error is not rethrown, the caller gets no signal that the update
                    // failed. The rollback has already undone it.
                    if (throwIfError)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The unloaded barcode is stored next to the chip's own barcode and recorded in its
        /// history.
        /// </summary>
        public void SetChipUnloadedBarcodes(string barCode, string unloadedBarCode)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(SetChipUnloadedBarcodes)}", "barCode=" + barCode, "unloadedBarCode=" + unloadedBarCode);

                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            UnloadedBarCode=@unloadedBarCode,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                    {
                        // The unloaded barcode is stored as given. A null value is passed through
                        // as is.
                        command.Parameters.Add(new SQLiteParameter("unloadedBarCode", unloadedBarCode));
                        command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                        
                        command.Parameters.Add(new SQLiteParameter("barCode", barCode));
                        var result = command.ExecuteNonQuery();

                        if (result == 0)
                        {
                            throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barCode} not updated in DalSupervision.{nameof(SetChipUnloadedBarcodes)} (new UnloadedBarCode: {unloadedBarCode}). NbUpdated:{result}");
                        }
                        else if (result != 1)
                        {
                            throw new ManagedException($"BarCode {barCode} not updated in DalSupervision.{nameof(SetChipUnloadedBarcodes)} (new UnloadedBarCode: {unloadedBarCode}). NbUpdated:{result}");
                        }
                    }
                    // The snapshot copies UnloadedBarCode into ChipsHistory together with the rest
                    // of the chip row.
                    KeepChipHistory(barCode);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.SetChipUnloadedBarcodes error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves a plate to a new loader location and each listed chip to its new robotic location,
        /// in one transaction. It then writes a snapshot of every chip on the plate and deletes the
        /// chips that end up OutOfTheMachine.
        /// </summary>
        public void UpdateMoveNct(long nctIdToMove, LoaderLocation nctNewLocation, List<(string barCode, RoboticLocation currentLocation)> chipsNewValues)
        {
            lock (_lockObject)
            {
                Connect();
                // Only the plate and its target are traced here. Each failing chip is traced
                // separately by the inner catch.
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateMoveNct)}", $"nctNewValues={nctIdToMove} - {nctNewLocation}");

                // Plate move, chip moves, extra snapshots and deletions all commit together or not
                // at all.
                var transaction = _connection.BeginTransaction();
                try
                {
                    // The plate's location is updated first, inside the same transaction as the
                    // chip updates, so a failure on any chip also undoes the plate move.
                    UpdateNctCurrentLocationWithoutTransaction(nctIdToMove, nctNewLocation);

                    // Each tuple is split into barcode and new location. An empty list still moves
                    // the plate and writes a snapshot of all its chips.
                    foreach ((string barcode, RoboticLocation newLocation) in chipsNewValues)
                    {
                        // An unknown barcode throws ChipNotFound here, inside the transaction, so
                        // the plate move is undone.
                        IChipDal chip = GetChipsByBarcode(barcode);
                        // Every chip being moved must belong to the plate being moved. Otherwise
                        // the whole move, including the plate's new location, is rolled back by
                        // the outer catch.
                        if (chip.NctId != nctIdToMove)
                        {
                            // A chip with no plate, that is a null NctId, also fails this test,
                            // because a lifted comparison between null and a long is unequal.
                            throw new ManagedException($"Chip {chip.NctId} not associated to Chip plate {nctIdToMove}");
                        }

                        // The inner catch only adds a trace line that names the barcode, then
                        // rethrows to the outer catch.
                        try
                        {
                            using (var command = new SQLiteCommand(@"
                            update Chips 
                            set 
                            CurrentLocationId=@currentLocationId,
                            DateTimeModification=@dateTimeModification
                            where BarCode=@barCode
                            ", _connection))
                            {
                                command.Parameters.Add(new SQLiteParameter("currentLocationId", newLocation));
                                command.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                                command.Parameters.Add(new SQLiteParameter("barCode", barcode));
                                int result = command.ExecuteNonQuery();

                                if (result == 0)
                                {
                                    throw new ManagedException(ErrorCodes.SoftwareDALError, $"BarCode {barcode} not updated in DalSupervision.{nameof(UpdateMoveNct)} NbUpdated:{result}");
                                }
                                else if (result != 1)
                                {
                                    throw new ManagedException($"BarCode {barcode} not updated in DalSupervision.{nameof(UpdateMoveNct)} NbUpdated:{result}");
                                }
                                // Each moved chip gets its snapshot right after its own update,
                                // with the plate's new location pulled in by the subquery.
                                KeepChipHistory(barcode);
                            }
                        }
                        catch (Exception e)
                        {
                            // The barcode is traced here because the outer catch logs only the
                            // message.
                            Trace.TraceError($"DalSupervisionFacade.{nameof(UpdateMoveNct)} BarCode {barcode} error:{e.Message}");
                            throw;
                        }
                    }

                    //either all chips of this nct, or this nct that becomes empty
                    List<IChipDal> chipList = GetChipsByNct(nctIdToMove);
                    // Chips on this plate that were not in the move list still get a history row.
                    // This way every chip on the moved plate has a snapshot taken at the move.
                    foreach (var chip in chipList.Select(c => c.BarCode).Except(chipsNewValues.Select(c => c.barCode)))
                    {
                        // Except returns distinct barcodes. Example: a plate with chips A, B and C
                        // and a move list of A and B gives C one snapshot here. A and B already
                        // got theirs in the loop.
                        KeepChipHistory(chip);
                    }

                    //remove the chips that not longer in the instrument
                    RemoveChipsFromDatabase(chipList.Where(c => c.CurrentLocation == RoboticLocation.OutOfTheMachine).Select(a => a.BarCode).ToList());

                    // chipList was read after the updates, so it holds the new locations. Example:
                    // moving A, B and C to OutOfTheMachine deletes all three Chips rows before
                    // this commit, while their ChipsHistory rows remain.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError("DalSupervisionFacade.UpdateMoveNct error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the chip with its job name, throws ChipNotFound, or returns null when
        /// throwIfError is false. Several write paths call it under their own lock and transaction
        /// to check a chip first.
        /// </summary>
        public IChipDal GetChipsByBarcode(string barCode, bool throwIfError = true)
        {
            lock (_lockObject)
            {
                Connect();

                using (var command = new SQLiteCommand(this._connection))
                {
                    // The job name comes from a correlated subquery, so a chip without a job gets
                    // a NULL JobName.
                    command.CommandText = "select chips.*," +
                        $"   (select Jobs.Name " +
                        $"   from JOBS " +
                        $"   where Chips.JobId = Jobs.Id) as JobName " +
                        $"from Chips where BarCode = @barCode";
                    command.Parameters.AddWithValue("barCode", barCode);
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read, so a duplicate barcode is not
                        // detected here.
                        if (reader.Read())
                        {
                            return new ChipDal(
                                (string)reader["BarCode"],
                                FromDbStr(reader["UnloadedBarCode"]),
                                (ChipType)reader["ChipKindId"],
                                FromDbInt(reader["NctId"]),
                                FromDbStr(reader["JobSteps"]),
                                FromDbStr(reader["JobName"]),
                                FromDbStr(reader["AmplificationProgram"]),
                                FromDbStr(reader["ScanProgram"]),
                                (ChipState)reader["ChipStateId"],
                                FromDbRoboticLocation(reader["CurrentLocationId"]),
                                FromDbRoboticLocation(reader["OriginalLocationId"]),
                                FromDbInt(reader["ChambersMaskToScan"]),
                                FromDbStr(reader["DateTimeAssociation"]) == null ? null : DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                FromDbStr(reader["ETA"]) == null ? null : DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                FromDbChipFlags(reader["PartitionedFlag"]),
                                FromDbChipFlags(reader["AmplifiedFlag"]),
                                FromDbChipFlags(reader["ReleasedFlag"]),
                                DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                FromDbBool(reader["Cancelled"]));
                        }
                        // When throwIfError is true, the caller gets ChipNotFound with a short
                        // message and a detailed one. Otherwise the caller gets null.
                        if (throwIfError)
                        {
                            throw new ManagedException(ErrorCodes.ChipNotFound, string.Format("Chip {0} not found", barCode), string.Format("Chip {0} not found in the database", barCode));
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Jobs are looked up by numeric Id here, and by Name in the public overload. Both throw
        /// EC_NO_ENTRY when the job is not found, unless the overload is told not to throw.
        /// </summary>
        private IJobDal GetJob(long jobId)
        {
            // Called from UpdateChipAndNctFieldsDuringAssociation while that caller holds the
            // lock, so this method takes none. Connect returns at once because the connection is
            // already open.
            Connect();

            using (var command = new SQLiteCommand(@"
                            select Name from Jobs 
                            where Id=@jobId
                            ", _connection))
            {
                command.Parameters.Add(new SQLiteParameter("jobId", jobId));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The name read from the row is the only data in the returned JobDal.
                        return new JobDal(FromDbStr(reader["Name"]));
                    }
                    // The numeric id is formatted into the detailed message, unlike the name in
                    // the string overload.
                    throw new ManagedException(ErrorCodes.JobNotFound, "Run not found", string.Format("Job {0} not found in the database", jobId));
                }
            }
        }

        /// <summary>
        /// Checks that a job name exists. It returns a JobDal for the name, throws JobNotFound, or
        /// returns null when throwIfError is false.
        /// </summary>
        public IJobDal GetJob(string jobName, bool throwIfError = true)
        {
            lock (_lockObject)
            {
                Connect();

                using (var command = new SQLiteCommand(@"
                                select * from Jobs 
                                where Name=@jobName
                                ", _connection))
                {
                    // The name is bound as a parameter, and the match is on the Name column only.
                    command.Parameters.Add(new SQLiteParameter("jobName", jobName));
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The name returned is the argument as it was passed in, not a value read
                            // back from the row.
                            return new JobDal(jobName);
                        }
                        // With throwIfError false, a missing job is not traced at all. The caller
                        // must test the result for null.
                        if (throwIfError)
                        {
                            throw new ManagedException(ErrorCodes.JobNotFound, "Run not found", string.Format("Job {0} not found in the database", jobName));
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each thermocycler to its three positions and reads the chips found there. Any other
        /// ThermoID value throws.
        /// </summary>
        public List<IChipDal> GetChipsByThermocycler(ThermoID thermocyclerId)
        {
            if (thermocyclerId == ThermoID.TC1)
            {
                return GetChipsByLocations(new RoboticLocation[] { RoboticLocation.TC1_1, RoboticLocation.TC1_2, RoboticLocation.TC1_3 });
            }
            else if (thermocyclerId == ThermoID.TC2)
            {
                return GetChipsByLocations(new RoboticLocation[] { RoboticLocation.TC2_1, RoboticLocation.TC2_2, RoboticLocation.TC2_3 });
            }
            else
            {
                // This is thrown before any lock or query, so no database work happens for an
                // unknown thermocycler.
                throw new ManagedException($"Thermocycler {thermocyclerId} defined not correctly");
            }
        }

        /// <summary>
        /// Reads the chips currently at the three working tray positions, through the same query as
        /// the thermocycler case.
        /// </summary>
        public List<IChipDal> GetChipsByWorkingArea()
        {
            return GetChipsByLocations(new RoboticLocation[] { RoboticLocation.WorkingTray_1, RoboticLocation.WorkingTray_2, RoboticLocation.WorkingTray_3 });
        }

        /// <summary>
        /// The caller must pass at least three locations, and only the first three are used. Both
        /// callers pass exactly three.
        /// </summary>
        private List<IChipDal> GetChipsByLocations(RoboticLocation[] locations)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipDal> ret = new List<IChipDal>();
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // The join to RoboticLocations is filtered on rl.Id, so a chip whose
                        // CurrentLocationId has no row there is dropped. The Jobs join is outer,
                        // so a chip without a job still appears, with a NULL name.
                        command.CommandText = "SELECT * FROM Chips c LEFT OUTER JOIN Jobs e ON e.Id = c.JobId LEFT OUTER JOIN RoboticLocations rl ON rl.Id = c.CurrentLocationId WHERE rl.Id=@location1 OR rl.Id=@location2 OR rl.Id=@location3";
                        // The locations are bound as their integer values. An array shorter than
                        // three throws IndexOutOfRangeException before the query runs.
                        command.Parameters.AddWithValue("location1", (int)locations[0]);
                        command.Parameters.AddWithValue("location2", (int)locations[1]);
                        command.Parameters.AddWithValue("location3", (int)locations[2]);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // NctId is unboxed as int and widened to long without a DBNull
                                // check. A chip found at one of these positions must therefore
                                // have a plate.
                                ret.Add(new ChipDal(
                                    (string)reader["BarCode"],
                                    FromDbStr(reader["UnloadedBarCode"]),
                                    (ChipType)reader["ChipKindId"],
                                    (long)((int)reader["NctId"]),
                                    FromDbStr(reader["jobSteps"]),
                                    FromDbStr(reader["Name"]), //JobName
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                               ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsByLocations error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// A null booking id means the action books no robotic module, so the result is an empty
        /// list. An Inheritance value of 0 is false, and any other value is true.
        /// </summary>
        private List<(RoboticModuleName roboticModuleName, bool inheritance)> GetRoboticBooked(int? idBooking)
        {
            // Called while the nomenclature reader is still open, on the same connection and under
            // the caller's lock.
            if (idBooking == null)
            {
                return new List<(RoboticModuleName roboticModuleName, bool inheritance)>();
            }

            List<(RoboticModuleName roboticModuleName, bool inheritance)> ret = new List<(RoboticModuleName roboticModuleName, bool inheritance)>();
            using (var command = new SQLiteCommand(this._connection))
            {
                // Every row with this Id adds one entry, so one booking id can list several
                // modules.
                command.CommandText = "select * from RoboticModulesBooking where Id = @id";
                command.Parameters.AddWithValue("id", idBooking);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The module id is cast straight to RoboticModuleName, and Inheritance
                        // must be a non-NULL integer.
                        ret.Add((
                            (RoboticModuleName)reader["RoboticModuleId"],
                            ((int)reader["Inheritance"] == 0 ? false : true)));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A null id means the action needs no features, so the result is an empty list.
        /// </summary>
        private List<Features> GetFeaturesNeeded(int? idFeatures)
        {
            // This is the same null short-cut as GetRoboticBooked, used for NomenclatureDal's list
            // of needed features.
            if (idFeatures == null)
            {
                return new List<Features>();
            }

            List<Features> ret = new List<Features>();
            using (var command = new SQLiteCommand(this._connection))
            {
                // As in GetRoboticBooked, all rows that share the id are collected, one Features
                // value each, in the order SQLite returns them.
                command.CommandText = "select * from FeaturesNeeded where Id = @id";
                command.Parameters.AddWithValue("id", idFeatures);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(
                            (Features)reader["FeatureId"]);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the nomenclature for one request action and fills in its robotic booking and
        /// features through the two helpers.
        /// </summary>
        public INomenclatureDal GetNomenclatureByActionName(RequestActionName requestActionName)
        {
            lock (_lockObject)
            {
                Connect();

                // Stays null when no nomenclature has this action. Callers must test for that.
                INomenclatureDal ret = null;

                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        command.CommandText = @"select * from Nomenclatures where RequestActionId = @requestActionId";
                        // The enum is bound as a parameter value and compared with
                        // RequestActionId.
                        command.Parameters.AddWithValue("requestActionId", requestActionName);

                        using (var reader = command.ExecuteReader())
                        {
                            // When several nomenclatures share the action, the last row read wins.
                            // With none, the result is null.
                            while (reader.Read())
                            {
                                // Id, Code, both action ids, Step, Priority and ProductPlan are
                                // cast without DBNull checks, so these columns must be filled.
                                int id = (int)reader["Id"];
                                string code = (string)reader["Code"];
                                RequestActionName requestActionId = (RequestActionName)reader["RequestActionId"];
                                WorkActionName workActionId = (WorkActionName)reader["WorkActionId"];
                                int step = (int)reader["Step"];
                                int priority = (int)reader["Priority"];
                                string productPlan = (string)reader["ProductPlan"];
                                // Convert.ToInt32 accepts whatever integer width the provider
                                // returns for this column. The other branch casts to int directly.
                                int? idBooking = reader["RoboticBookingId"] is DBNull ? null : Convert.ToInt32(reader["RoboticBookingId"]);
                                // Both helpers query while this reader is open. Their lists are
                                // built for every row, including rows whose result is later
                                // overwritten.
                                List<(RoboticModuleName roboticModuleName, bool inheritance)> bookingRobotic = GetRoboticBooked(idBooking);
                                int? idFeatures = reader["FeaturesNeededId"] is DBNull ? null : Convert.ToInt32(reader["FeaturesNeededId"]);
                                // A NULL ParentId becomes 0, so 0 stands for "no parent".
                                int parentId = reader["ParentId"] is DBNull ? 0 : (int)reader["ParentId"];

                                // Each row replaces ret, which is why the last row read is the one
                                // returned.
                                ret = new NomenclatureDal(id, code, requestActionId, workActionId, step, priority, productPlan, bookingRobotic, GetFeaturesNeeded(idFeatures), parentId);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetNomenclatureByActionName error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the direct children of a nomenclature. A parentDalId of 0 never matches a NULL
        /// ParentId in SQL, even though the readers map NULL to 0.
        /// </summary>
        public List<INomenclatureDal> GetNomenclaturesByParentId(int parentDalId)
        {
            lock (_lockObject)
            {
                Connect();

                List<INomenclatureDal> ret = new List<INomenclatureDal>();

                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        // There is no ORDER BY, so the children come back in the order SQLite
                        // yields them.
                        command.CommandText = @"select * from Nomenclatures where ParentId = @parentId";
                        command.Parameters.AddWithValue("parentId", parentDalId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each child gets its own booking and features lookups, run while
                                // this reader is still open.
                                ret.Add(new NomenclatureDal(
                                    (int)reader["Id"],
                                    (string)reader["Code"],
                                     (RequestActionName)reader["RequestActionId"],
                                     (WorkActionName)reader["WorkActionId"],
                                    (int)reader["Step"],
                                    (int)reader["Priority"],
                                    (string)reader["ProductPlan"],
                                    GetRoboticBooked(reader["RoboticBookingId"] is DBNull ? null : (int)reader["RoboticBookingId"]),
                                    GetFeaturesNeeded(reader["FeaturesNeededId"] is DBNull ? null : Convert.ToInt32(reader["FeaturesNeededId"])),
                                    reader["ParentId"] is DBNull ? 0 : (int)reader["ParentId"]
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetNomenclaturesByParentId error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// Inserts an order with its creation date, nomenclature and status, writes its first
        /// history row, and returns the new Id.
        /// </summary>
        public long CreateManufacturingOrder(IManufacturingOrderDal manufacturingOrderDal)
        {
            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation($"DalSupervisionFacade.{nameof(CreateManufacturingOrder)}", $"Nomenclature ID: {manufacturingOrderDal.NomenclatureId}");

                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(_connection))
                    {
                        // RETURNING Id gives back the key SQLite assigned, which both the history
                        // snapshot and the caller need.
                        command.CommandText =
                            @"INSERT INTO ManufacturingOrders (CreationDate, NomenclatureId, StatusId)
                                                VALUES (@creationDate, @nomenclatureId, @statusId)
                                                RETURNING Id";

                        // The creation date comes from the object, converted by ToDBDateTime. No
                        // start or end date is set here.
                        command.Parameters.AddWithValue("creationDate", DalConstants.ToDBDateTime(manufacturingOrderDal.CreationDate));
                        command.Parameters.AddWithValue("nomenclatureId", manufacturingOrderDal.NomenclatureId);
                        command.Parameters.AddWithValue("statusId", manufacturingOrderDal.Status);

                        // The order row and its first history row commit together. A history
                        // failure rolls back the insert.
                        var id = command.ExecuteScalar();
                        // The RETURNING row gives the new Id as a boxed 64-bit integer. Both the
                        // history call and the return value unbox it.
                        KeepManufacturingOrderHistory((long)id);
                        // Commit runs inside the using block, before the return, so the order is
                        // stored by the time the caller receives its Id.
                        transaction.Commit();
                        return (long)id;
                    }
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(CreateManufacturingOrder)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites the start date, end date, status and parent of one order, then writes a
        /// snapshot of its status, in one transaction.
        /// </summary>
        public void UpdateManufacturingOrder(IManufacturingOrderDal manufacturingOrderDal)
        {
            lock (_lockObject)
            {
                Connect();
                var transaction = _connection.BeginTransaction();

                try
                {
                    using (var command = new SQLiteCommand(_connection))
                    {
                        // All four columns are written on every call, so a null date in the object
                        // replaces a stored one.
                        command.CommandText =
                            @"UPDATE ManufacturingOrders SET
                                                StartDate = @startDate,
                                                EndDate = @endDate,
                                                StatusId = @statusId,
                                                ParentId = @parentId
                                                WHERE Id = @id";

                        command.Parameters.AddWithValue("startDate", DalConstants.ToDBDateTime(manufacturingOrderDal.StartDate));
                        command.Parameters.AddWithValue("endDate", DalConstants.ToDBDateTime(manufacturingOrderDal.EndDate));
                        command.Parameters.AddWithValue("statusId", manufacturingOrderDal.Status);
                        command.Parameters.AddWithValue("parentId", manufacturingOrderDal.ParentId);
                        command.Parameters.AddWithValue("id", manufacturingOrderDal.Id);

                        // The number of rows updated is not checked. For an unknown id, the
                        // history call that follows throws the order-not-exist error, which rolls
                        // back.
                        command.ExecuteNonQuery();
                    }
                    // The snapshot runs after the update, so it records the new status.
                    KeepManufacturingOrderHistory(manufacturingOrderDal.Id);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(UpdateManufacturingOrder)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The data rows are inserted without a transaction or a history row. They are deleted
        /// along with the orders in ClearDatabase.
        /// </summary>
        public void AddManufacturingOrderData(long manufacturingOrderId, IOrderData orderData)
        {
            // One INSERT under the lock, without a transaction. Connect below opens the connection
            // if needed.
            lock (_lockObject)
            {
                Connect();
                try
                {
                    using (var command = new SQLiteCommand(_connection))
                    {
                        // Each call issues one plain INSERT, with no update-or-insert logic, keyed
                        // by order id and data name.
                        command.CommandText =
                            @"INSERT INTO ManufacturingOrderDatas (ManufacturingOrderId, OrderDataNameId, OrderDataValue)
                                                VALUES (@id, @name, @value)";

                        command.Parameters.AddWithValue("id", manufacturingOrderId);
                        command.Parameters.AddWithValue("name", orderData.Name);
                        command.Parameters.AddWithValue("value", orderData.Value);

                        // The number of inserted rows is not checked.
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError($"DalSupervisionFacade.{nameof(AddManufacturingOrderData)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Counts the orders whose status is below DONE, meaning orders that are still open.
        /// </summary>
        public long ManufacturingOrdersNotFinished
        {
            get
            {
                lock (_lockObject)
                {
                    Connect();
                    try
                    {
                        using (var command = new SQLiteCommand(_connection))
                        {
                            // ManufacturingOrderStatus.DONE = 3
                            command.CommandText =
                            @"SELECT COUNT(*) FROM ManufacturingOrders
                                                 WHERE StatusId < " + (int)ManufacturingOrderStatus.DONE;

                            // COUNT(*) always returns one row, so count is never null when .Value
                            // reads it. The cast needs the count as a 64-bit integer.
                            var count = (long?)command.ExecuteScalar();
                            Trace.TraceInformation($"DalSupervisionFacade.{nameof(ManufacturingOrdersNotFinished)}", $"Count={count}");
                            return count.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError($"DalSupervisionFacade.{nameof(ManufacturingOrdersNotFinished)} error:" + e.Message);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Marks every order whose status is below DONE as FAILED in one UPDATE, with no
        /// transaction and no history rows. UpdateDatabaseDuringInitialization calls it first.
        /// </summary>
        public void CleanOldManufacturingOrders()
        {
            lock (_lockObject)
            {
                Connect();
                try
                {
                    Trace.TraceInformation($"DalSupervisionFacade.{nameof(CleanOldManufacturingOrders)}");

                    using (var command = new SQLiteCommand(_connection))
                    {
                        // ManufacturingOrderStatus.FAILED = 4
                        // ManufacturingOrderStatus.DONE = 3
                        command.CommandText =
                            $@"UPDATE ManufacturingOrders
                                             SET StatusId = { (int)ManufacturingOrderStatus.FAILED }
                                             WHERE StatusId < { (int)ManufacturingOrderStatus.DONE }";

                        // Example: orders with statuses 0, 2, 3 and 4 end up with 4, 4, 3 and 4.
                        // Only the ones below DONE change.
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError($"DalSupervisionFacade.{nameof(CleanOldManufacturingOrders)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// This has no transaction of its own. Each plate whose InProcess is not zero is reset to 0
        /// and given one history row. The reader stays open while the updates run on the same
        /// connection.
        /// </summary>
        private void CleanAllInProcessNctStatusWithoutTransaction()
        {
            Trace.TraceInformation($"DalSupervisionFacade.{nameof(CleanAllInProcessNctStatusWithoutTransaction)}");
            {
                // Only the ids are selected. Each id gets its own UPDATE and snapshot while this
                // reader is still open.
                using (var command = new SQLiteCommand(@"select id from NCT where InProcess<>0", _connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        using (var command2 = new SQLiteCommand(@"
                                        update NCT 
                                        set InProcess=0,
                                        DateTimeModification=@dateTimeModification 
                                        where Id=@nctId
                                        ", _connection))
                        {
                            command2.Parameters.Add(new SQLiteParameter("nctId", (long)reader["id"]));
                            command2.Parameters.Add(new SQLiteParameter("dateTimeModification", DalConstants.CurrentDateTime));
                            // Each update targets one id just read from the table. Any other count
                            // of changed rows throws and stops the loop.
                            var result = command2.ExecuteNonQuery();
                            if (result != 1)
                            {
                                throw new ManagedException($"ChipPlateId {(long)reader["id"]} not updated in DalSupervision.{nameof(CleanAllInProcessNctStatusWithoutTransaction)} NbUpdated:{result}");
                            }
                            // One snapshot per plate reset, showing InProcess at 0.
                            KeepNctHistory((long)reader["id"]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public form of the reset. It takes the lock, opens the connection and wraps the whole
        /// loop in one transaction, so either every plate is reset or none is.
        /// </summary>
        public void CleanAllInProcessNctStatus()
        {
            lock (_lockObject)
            {
                Connect();
                var transaction = _connection.BeginTransaction();

                try
                {
                    // The helper takes no lock and begins no transaction of its own, so both come
                    // from this method.
                    CleanAllInProcessNctStatusWithoutTransaction();
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    Trace.TraceError($"DalSupervisionFacade.{nameof(CleanAllInProcessNctStatus)} error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Brings the database in line with the machine at startup. It fails unfinished orders,
        /// clears InProcess, and takes the plates at the insert and return positions out along with
        /// their chips. It then puts back a chip held in the pinch or left in the optical module,
        /// and, when FBF007 is set, returns thermocycler chips to a tray or the loader.
        /// </summary>
        public void UpdateDatabaseDuringInitialization(RoboticLocation? ChipInPinchGoBackWorkingTray, bool FBF007)
        {
            // This method takes no lock itself. Each step below locks and commits on its own.
            Trace.TraceInformation($"DalSupervisionFacade.{nameof(UpdateDatabaseDuringInitialization)}");
            try
            {
                //clean manufacturing order status is not finished
                //Not already failed because not in folder manufacturing order yet
                CleanOldManufacturingOrders();
                //keep Nct chips slot
                //remove Nct that not on the slots
                CleanAllInProcessNctStatusWithoutTransaction();

                // At startup, plates still in the Insert or Eject position are moved to Undefined,
                // and their chips are marked OutOfRobot. All of those chips must be in the loader;
                // otherwise initialization stops.
                foreach (INctDal nct in GetNctLoaded().Where(n => n.LoaderLocationId == LoaderLocation.InsertPosition || n.LoaderLocationId == LoaderLocation.ReturnToUserPosition).ToList())
                {
                    // Logged as a warning so that each plate cleared at startup can be found in
                    // the trace.
                    Trace.TraceWarning($"DalSupervisionFacade.{nameof(UpdateDatabaseDuringInitialization)}: Removing nct from database during init", $"nct={nct.Id}", $"location={nct.LoaderLocationId}");
                    // Collects every chip of the plate with OutOfTheMachine as its new location.
                    // UpdateMoveNct then deletes those Chips rows after writing their snapshots.
                    var chipChipList = new List<(string barCode, RoboticLocation location)>();
                    // The plate list was materialized by ToList before the loop, so moving plates
                    // does not disturb the enumeration.
                    foreach (var chip in GetChipsByNct(nct.Id))
                    {
                        // .Value throws if a chip has no current location. Any location other than
                        // Loader stops the whole initialization.
                        if (chip.CurrentLocation.Value != RoboticLocation.Loader)
                        {
                            //Not in the loader
                            throw new ManagedException($"Chip plate to be removed but a chip is not in the loader! Chip plate={nct.Id} with {chip.BarCode}");
                        }
                        chipChipList.Add((chip.BarCode, RoboticLocation.OutOfTheMachine));
                    }
                    // UpdateMoveNct takes the lock and begins its own transaction. This method is
                    // not wrapped in a transaction, so each plate is committed separately.
                    UpdateMoveNct(nct.Id, LoaderLocation.OutOfTheMachine, chipChipList);
                }

                //Chip is on robotic pinch in front of working tray, must be put in working tray
                if (ChipInPinchGoBackWorkingTray != null)
                {
                    // The held chip must belong to the plate on the working area. Without such a
                    // plate there is nothing to return it to, and the error code marks a pinch
                    // problem.
                    INctDal nctPlate = this.GetNct(LoaderLocation.WorkingArea);
                    if (nctPlate == null)
                    {
                        throw new ManagedException(ErrorCodes.ChipInPinchDuringSettings, $"DalSupervision.{nameof(UpdateDatabaseDuringInitialization)} - chip in pinch - but no Chip plate on working tray");
                    }

                    RoboticLocation locationInWT;
                    // The chip held in the pinch is found through its working-track original
                    // location, but its current location is set to the matching working-tray
                    // position.
                    switch (ChipInPinchGoBackWorkingTray)
                    {
                        // Example: a chip held for WorkingTray_2 is looked up among the plate's
                        // chips with OriginalLocation NCT_2.
                        case RoboticLocation.WorkingTray_1: locationInWT = RoboticLocation.NCT_1; break;
                        case RoboticLocation.WorkingTray_2: locationInWT = RoboticLocation.NCT_2; break;
                        case RoboticLocation.WorkingTray_3: locationInWT = RoboticLocation.NCT_3; break;
                        default:
                            throw new ManagedException(ErrorCodes.ChipInPinchDuringSettings, $"DalSupervision.{nameof(UpdateDatabaseDuringInitialization)} - back position incorrect: {ChipInPinchGoBackWorkingTray.ToString()}");
                    }

                    //Find chip to put back
                    IChipDal chipToBackWT = GetChipsByNct(nctPlate.Id)?.Where(c => c.OriginalLocation == locationInWT)?.FirstOrDefault();
                    // No chip of that plate has the matching original location, so initialization
                    // stops with the pinch error code.
                    if (chipToBackWT == null)
                    {
                        throw new ManagedException(ErrorCodes.ChipInPinchDuringSettings, $"DalSupervision.{nameof(UpdateDatabaseDuringInitialization)} - Chip not found for back position {ChipInPinchGoBackWorkingTray} and Chip plate {nctPlate.Id} on working tray");
                    }

                    // The chip's current location becomes the tray position it was held for, for
                    // example WorkingTray_2, committed in its own transaction.
                    UpdateChipCurrentLocation(chipToBackWT.BarCode, ChipInPinchGoBackWorkingTray.Value);
                }
                else
                {
                    //MoveChipPlate from optical position to original robotic position
                    ManageChipInOpticalModule();
                }

                //back FIN012 chips to robotic position
                if (FBF007)
                {
                    // FBF007 is a caller-supplied switch. This block runs only when it is true.
                    Trace.TraceInformation("Flag FBF007 is active, proceed with the FIN012 management...");
                    // Chips from both thermocyclers are gathered first. Each is then moved in its
                    // own transaction.
                    List<IChipDal> chipInThermo = GetChipsByThermocycler(ThermoID.TC1);
                    chipInThermo.AddRange(GetChipsByThermocycler(ThermoID.TC2));
                    // Each chip is handled on its own. A throw partway through leaves the earlier
                    // chips already moved and committed.
                    foreach (IChipDal chip in chipInThermo)
                    {
                        // This assumes every chip found in a thermocycler has a plate id and that
                        // the plate exists. A missing value throws.
                        INctDal nctPlate = GetNct(chip.NctId.Value);
                        // The plate's present location decides where the chip goes. A plate on the
                        // working area sends it to a tray position, and any other location sends
                        // it to the loader.
                        if (nctPlate.LoaderLocationId == LoaderLocation.WorkingArea)
                        {
                            //chip plate came from working tray
                            RoboticLocation locationInWT;
                            // This is the reverse mapping of the pinch case: a working-track
                            // original location sends the chip back to the matching working-tray
                            // position. Any other original location throws and stops
                            // initialization.
                            switch (chip.OriginalLocation.Value)
                            {
                                case RoboticLocation.NCT_1: locationInWT = RoboticLocation.WorkingTray_1; break;
                                case RoboticLocation.NCT_2: locationInWT = RoboticLocation.WorkingTray_2; break;
                                case RoboticLocation.NCT_3: locationInWT = RoboticLocation.WorkingTray_3; break;
                                default: throw new ManagedException("Original location not correct !");
                            }

                            // Each call locks, updates, writes a snapshot and commits separately
                            // from the other chips.
                            UpdateChipCurrentLocation(chip.BarCode, locationInWT);
                        }
                        else
                        {
                            //chip plate came from an original lift slot
                            UpdateChipCurrentLocation(chip.BarCode, RoboticLocation.Loader);
                        }
                    }
                    // Traced only when every thermocycler chip was handled without an exception.
                    Trace.TraceInformation("FIN012 completed");
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("DalSupervisionFacade.UpdateDatabaseDuringInitialization error:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Puts back one chip found in the optical-module positions of the plate on the working
        /// area. Without such a plate, nothing happens.
        /// </summary>
        private void ManageChipInOpticalModule()
        {
            // GetNct returns null when no plate is at the working area, and the test below then
            // skips everything.
            INctDal nctPlate = this.GetNct(LoaderLocation.WorkingArea);

            if (nctPlate != null)
            {
                // Only the first chip found in an optical-module position, from 1 to 12, is moved
                // back. An original location outside tracks 7 to 9 leaves that chip unchanged.
                IChipDal chipOfNct = GetChipsByNct(nctPlate.Id)?.FirstOrDefault(c => c.CurrentLocation >= RoboticLocation.RubyTile_A1_1 && c.CurrentLocation <= RoboticLocation.RubyTile_H2_3);
                if (chipOfNct != null)
                {
                    // A null or unlisted original location matches no case, so the chip keeps its
                    // optical-module location.
                    switch (chipOfNct.OriginalLocation)
                    {
                        case RoboticLocation.NCT_1://move the Chip plate back to the working tray but must be the 3 chips
                            UpdateChipCurrentLocation(chipOfNct.BarCode, RoboticLocation.WorkingTray_1);
                            break;

                        case RoboticLocation.NCT_2://move the Chip plate back to the working tray but must be the 3 chips
                            UpdateChipCurrentLocation(chipOfNct.BarCode, RoboticLocation.WorkingTray_2);
                            break;

                        case RoboticLocation.NCT_3://move the Chip plate back to the working tray but must be the 3 chips
                            UpdateChipCurrentLocation(chipOfNct.BarCode, RoboticLocation.WorkingTray_3);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This is not run in a transaction. Each row is deleted on its own, and a row that fails
        /// to delete is traced and skipped, so the purge carries on with the remaining rows.
        /// </summary>
        public void PurgeDatabase(DateTime purgeDate)
        {
            // Each table's candidates are selected first and then deleted one id at a time, all
            // under this lock.
            lock (_lockObject)
            {
                Connect();

                try
                {
                    //Delete all purge date NCT
                    List<long> idChipList = new List<long>();
                    // The same command is used for the select, while each delete gets its own
                    // command.
                    using (var command = new SQLiteCommand(_connection))
                    {
                        //Select all nct to remove
                        command.CommandText = "SELECT Id FROM NCT WHERE DateTimeModification < @dateTimeModification ";
                        // Plates are chosen by their last modification time, converted with
                        // ToDBDateTime so that it compares with the stored text.
                        command.Parameters.AddWithValue("dateTimeModification", DalConstants.ToDBDateTime(purgeDate));
                        using (var reader = command.ExecuteReader())
                        {
                            idChipList.Clear();
                            while (reader.Read())
                            {
                                idChipList.Add((long)reader["Id"]);
                            }
                        }

                        //remove each nct
                        foreach (long id in idChipList)
                        {
                            // Plates are deleted only after the reader is closed, because the ids
                            // were first copied into idChipList.
                            using (var innerCmd = new SQLiteCommand(@"
                                        DELETE FROM NCT
                                        WHERE Id=@id
                                        ", _connection))
                            {
                                innerCmd.Parameters.Add(new SQLiteParameter("id", id));
                                try
                                {
                                    // This statement deletes only from NCT. Chips and NCTHistory
                                    // rows that refer to the plate are not deleted by it.
                                    innerCmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    // The failing id is traced as a second argument, and the loop
                                    // continues with the next plate.
                                    Trace.TraceError("DalSupervisionFacade.PurgeDatabase.DeleteNCT error:" + e.Message, $"{id}");
                                }
                            }
                        }
                    }

                    //Delete all purge date manufacturing order
                    using (var command = new SQLiteCommand(_connection))
                    {
                        //Select all MO to remove
                        command.CommandText = "SELECT Id FROM ManufacturingOrders WHERE CreationDate < @creationDate ";
                        // Orders are chosen by creation date, not by status. An order still in
                        // progress can be purged if it is old enough.
                        command.Parameters.AddWithValue("creationDate", DalConstants.ToDBDateTime(purgeDate));
                        using (var reader = command.ExecuteReader())
                        {
                            // The same id list is reused for each table and cleared before every
                            // fill.
                            idChipList.Clear();
                            while (reader.Read())
                            {
                                idChipList.Add((long)reader["Id"]);
                            }
                        }

                        //remove each MO
                        foreach (long id in idChipList)
                        {
                            // Orders are deleted one by one, so one failure does not stop the
                            // others.
                            using (var innerCmd = new SQLiteCommand(@"
                                        DELETE FROM ManufacturingOrders
                                        WHERE Id=@id
                                        ", _connection))
                            {
                                innerCmd.Parameters.Add(new SQLiteParameter("id", id));
                                try
                                {
                                    innerCmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    Trace.TraceError("DalSupervisionFacade.PurgeDatabase.DeleteManufacturingOrders error:" + e.Message, $"{id}");
                                }
                            }
                        }
                    }

                    //Delete all purge date Feature history
                    using (var command = new SQLiteCommand(_connection))
                    {
                        // Select all feature history entries to remove
                        command.CommandText = "SELECT Id FROM FeaturesHistory WHERE DateTimeModification < @dateTimeModification ";
                        // Feature history entries are chosen by their own modification time.
                        command.Parameters.AddWithValue("dateTimeModification", DalConstants.ToDBDateTime(purgeDate));
                        using (var reader = command.ExecuteReader())
                        {
                            idChipList.Clear();
                            while (reader.Read())
                            {
                                idChipList.Add((long)reader["Id"]);
                            }
                        }

                        // remove each feature history entry
                        foreach (long id in idChipList)
                        {
                            using (var innerCmd = new SQLiteCommand(@"
                                        DELETE FROM FeaturesHistory
                                        WHERE Id=@id
                                        ", _connection))
                            {
                                innerCmd.Parameters.Add(new SQLiteParameter("id", id));
                                try
                                {
                                    innerCmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    Trace.TraceError("DalSupervisionFacade.PurgeDatabase.FeaturesHistory error:" + e.Message, $"{id}");
                                }
                            }
                        }
                    }

                    //Remove all Jobs that are not in the chips history
                    using (var command = new SQLiteCommand(_connection))
                    {
                        // Chips rows are not consulted. Only ChipsHistory references keep a job
                        // from being deleted.
                        command.CommandText =
                        @"DELETE FROM Jobs WHERE NOT EXISTS (SELECT NULL FROM ChipsHistory c WHERE c.JobId = Jobs.Id)";

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.PurgeDatabase error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Each call appends one FeaturesHistory row. Nothing is updated in place.
        /// </summary>
        public void InsertFeaturesStatusChanged(Features feature, FeatureStatus status, string errorCode, string errorMessage)
        {
            lock (_lockObject)
            {
                Connect();
                try
                {
                    using (var command = new SQLiteCommand(_connection))
                    {
                        command.CommandText =
                            @"INSERT INTO FeaturesHistory (DateTimeModification, FeaturesId, FeaturesStatusId, ErrorCode, ErrorMessage)
                                                VALUES (@dateTimeModification, @featuresId, @featuresStatusId, @errorCode, @errorMessage)";

                        command.Parameters.AddWithValue("dateTimeModification", DalConstants.CurrentDateTime);
                        // The feature and the status are stored as their integer values. errorCode
                        // and errorMessage are stored as given.
                        command.Parameters.AddWithValue("featuresId", (int)feature);
                        command.Parameters.AddWithValue("featuresStatusId", (int)status);
                        command.Parameters.AddWithValue("errorCode", errorCode);
                        command.Parameters.AddWithValue("errorMessage", errorMessage);

                        // Each call issues one INSERT, with no transaction and no row-count check.
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.InsertFeaturesStatusChanged error:" + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns ChipsHistory snapshots in insertion order, optionally limited to some barcodes,
        /// each with its job name.
        /// </summary>
        public List<IChipsHistoryDal> GetChipsHistory(List<string> chipsBarCode)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipsHistoryDal> ret = new List<IChipsHistoryDal>();

                string whereClause;
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        //Creating Where Clause
                        whereClause = "";
                        // A null list and an empty list both skip the filter.
                        if (chipsBarCode != null && chipsBarCode.Count > 0)
                        {
                            whereClause = "";
                            int index = 0;
                            foreach (var chip in chipsBarCode)
                            {
                                if (whereClause != "")
                                    whereClause += " OR ";
                                // Each barcode gets its own numbered parameter, barCode0, barCode1
                                // and so on, so that any number of them can be joined with OR.
                                // With a null or empty list, no WHERE clause is built and the
                                // whole history table is returned.
                                whereClause += "BarCode=@barCode" + index;
                                command.Parameters.AddWithValue("barCode" + index, chip);
                                index++;
                            }
                            // Example: barcodes A and B give "WHERE (BarCode=@barCode0 OR
                            // BarCode=@barCode1) ", with two bound parameters.
                            whereClause = "WHERE (" + whereClause + ") ";
                        }

                        // ChipsHistory keeps only the JobId, so the job name is joined from
                        // Jobs, as in the state-change and location-change queries.
                        command.CommandText = "SELECT ChipsHistory.*, Jobs.Name as JobName " +
                            "FROM ChipsHistory LEFT JOIN Jobs ON JobId = Jobs.Id " +

                            $"{whereClause}" +

                           "ORDER by Id";

                        // Rows come back ordered by history Id, which is insertion order.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The history object has no unloaded barcode, but it does carry
                                // the DateTimeModification of the snapshot.
                                ret.Add(new ChipsHistoryDal(
                                    (string)reader["BarCode"],
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeModification"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsHistory error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns only the snapshots in which a chip's state differs from its previous snapshot,
        /// optionally filtered by barcodes and by states.
        /// </summary>
        public List<IChipsHistoryDal> GetChipsHistoryByStateChange(List<string> chipsBarCode, List<ChipState> chipsState)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipsHistoryDal> ret = new List<IChipsHistoryDal>();

                string whereClause, whereClause2;
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        //Creating Where Clause
                        whereClause = "";
                        // A null list and an empty list both mean all barcodes.
                        if (chipsBarCode != null && chipsBarCode.Count > 0)
                        {
                            whereClause = "";
                            int index = 0;
                            foreach (var chip in chipsBarCode)
                            {
                                if (whereClause != "")
                                    whereClause += " OR ";
                                whereClause += "BarCode=@barCode" + index;
                                command.Parameters.AddWithValue("barCode" + index, chip);
                                index++;
                            }
                            // The barcode filter starts with AND here because it is appended after
                            // the CurrentCode<>PrevCode condition. It is applied after the window
                            // runs, so filtering by barcode does not change which rows count as
                            // changes.
                            whereClause = "AND (" + whereClause + ") ";
                        }

                        //Creating StatusId Filter Clause
                        whereClause2 = "";
                        // A null list and an empty list both mean all states.
                        if (chipsState != null && chipsState.Count > 0)
                        {
                            whereClause2 = "";
                            foreach (var chip in chipsState)
                            {
                                if (whereClause2 != "")
                                    whereClause2 += " OR ";
                                // The state values are written into the SQL text as integers taken
                                // from the enum. Only the barcodes are passed as parameters.
                                whereClause2 += $"ChipStateId={(int)chip}";
                            }
                            // Example: Failed and Completed give "AND (ChipStateId=x OR
                            // ChipStateId=y) ", with the enum integers in place of x and y.
                            whereClause2 = "AND (" + whereClause2 + ") ";
                        }

                        // The LAG window orders every history row by barcode and then by Id, so
                        // PrevCode is the barcode and state of the row just before it for the same
                        // chip. A row is kept only where that pair differs from the one before it,
                        // which reduces the history to the rows where the state changed. The
                        // default '_' never equals a real code, so the first row of the table is
                        // always kept.
                        command.CommandText = "WITH A AS (SELECT *, LAG(BarCode || '_' || ChipStateId, 1, '_') OVER(ORDER BY Barcode, Id) AS PrevCode , " +
                            "BarCode|| '_' || ChipStateId AS CurrentCode FROM ChipsHistory " +
                            ") SELECT *, Jobs.Name as JobName " +
                            "FROM A LEFT JOIN Jobs ON JobId = Jobs.id " +

                            "WHERE CurrentCode<>PrevCode " +
                            $"{whereClause}" +

                           $"{whereClause2}" +

                           "ORDER BY Id";

                        // Example: chip X has snapshots 5, 9 and 12 in states 2, 2 and 3. The
                        // codes are X_2, X_2 and X_3, so row 9 equals the row before it and is
                        // dropped, leaving rows 5 and 12. The first snapshot of each chip always
                        // differs from the previous chip's code, so it is kept.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ret.Add(new ChipsHistoryDal(
                                    (string)reader["BarCode"],
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeModification"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsHistory error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns only the snapshots in which a chip's current location differs from its previous
        /// snapshot, optionally filtered by barcodes and by locations.
        /// </summary>
        public List<IChipsHistoryDal> GetChipsHistoryByLocationChange(List<string> chipsBarCode, List<RoboticLocation> currentLocationList)
        {
            lock (_lockObject)
            {
                Connect();
                List<IChipsHistoryDal> ret = new List<IChipsHistoryDal>();

                string whereClause, whereClause2;
                try
                {
                    using (var command = new SQLiteCommand(this._connection))
                    {
                        //Creating Where Clause
                        whereClause = "";
                        if (chipsBarCode != null && chipsBarCode.Count > 0)
                        {
                            whereClause = "";
                            int index = 0;
                            foreach (var chip in chipsBarCode)
                            {
                                if (whereClause != "")
                                    whereClause += " OR ";
                                whereClause += "BarCode=@barCode" + index;
                                command.Parameters.AddWithValue("barCode" + index, chip);
                                index++;
                            }
                            whereClause = "AND (" + whereClause + ") ";
                        }

                        //Creating CurrentLocationId Filter Clause
                        whereClause2 = "";
                        // A null list and an empty list both mean all locations.
                        if (currentLocationList != null && currentLocationList.Count > 0)
                        {
                            whereClause2 = "";
                            foreach (var chip in currentLocationList)
                            {
                                if (whereClause2 != "")
                                    whereClause2 += " OR ";
                                // The location ids are written into the SQL text as integers, like
                                // the state filter.
                                whereClause2 += $"CurrentLocationId={(int)chip}";
                            }
                            whereClause2 = "AND (" + whereClause2 + ") ";
                        }

                        // This works like the state-change query, but the code pairs the barcode
                        // with CurrentLocationId, so only rows where the chip moved are returned.
                        // A row whose location is NULL gives a NULL code, and
                        // CurrentCode<>PrevCode is then not true, so that row is never returned.
                        command.CommandText = "WITH A AS (SELECT *, LAG(BarCode || '_' || CurrentLocationId, 1, '_') OVER(ORDER BY Barcode, Id) AS PrevCode , " +
                            "BarCode|| '_' || CurrentLocationId AS CurrentCode FROM ChipsHistory " +
                            ") SELECT *, Jobs.Name as JobName " +
                            "FROM A LEFT JOIN Jobs ON JobId = Jobs.id " +

                            "WHERE CurrentCode<>PrevCode " +
                               $"{whereClause}" +

                               $"{whereClause2}" +

                               "ORDER BY Id";


                        // Example: chip X with snapshots at Loader, Loader and then WorkingTray_1
                        // returns the first and third rows. A location filter for WorkingTray_1
                        // keeps only the third.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ret.Add(new ChipsHistoryDal(
                                    (string)reader["BarCode"],
                                    (ChipType)reader["ChipKindId"],
                                    FromDbInt(reader["NctId"]),
                                    FromDbStr(reader["JobSteps"]),
                                    FromDbStr(reader["JobName"]),
                                    FromDbStr(reader["AmplificationProgram"]),
                                    FromDbStr(reader["ScanProgram"]),
                                    (ChipState)reader["ChipStateId"],
                                    FromDbRoboticLocation(reader["CurrentLocationId"]),
                                    FromDbRoboticLocation(reader["OriginalLocationId"]),
                                    FromDbInt(reader["ChambersMaskToScan"]),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeAssociation"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["DateTimeModification"])),
                                    DalConstants.FromDBDateTime(FromDbStr(reader["ETA"])),
                                    FromDbChipFlags(reader["PartitionedFlag"]),
                                    FromDbChipFlags(reader["AmplifiedFlag"]),
                                    FromDbChipFlags(reader["ReleasedFlag"]),
                                    DalConstants.ConvertStringToDictionary(FromDbStr(reader["ChipChambersScanningStatus"])),
                                    FromDbBool(reader["Cancelled"])
                                    ));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("DalSupervisionFacade.GetChipsHistory error:" + e.Message);
                    throw;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the schema version that this code works with. Connect compares it with the
        /// Version table on first open.
        /// </summary>
        private string GetExpectedVersion()
        {
            // This must match the VersionNumber stored in the Version table exactly, or Connect
            // throws.
            return "v1.0";
        }

        /// <summary>
        /// Reads the stored version string. Connect calls it only once per instance, on the first
        /// successful open.
        /// </summary>
        private string GetDatabaseVersion()
        {
            Connect();
            using (var command = new SQLiteCommand(@"
                            select VersionNumber from Version
                            ", _connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Only the first row of the Version table is read.
                        return (string)reader["VersionNumber"];
                    }
                    // An empty Version table ends up in Connect's catch, where it is traced and
                    // rethrown.
                    throw new ManagedException("DalSupervisionFacade.Version table error. No version found");
                }
            }
        }

        /// <summary>
        /// The tables are deleted children first, history before main rows, so that references to
        /// Jobs and NCT are gone before those tables are cleared. On failure the change is rolled
        /// back and traced, and the exception is not rethrown.
        /// </summary>
        public void ClearDatabase()
        {
            // A local helper used only for the fixed table names below. It runs a DELETE with no
            // WHERE clause.
            void DeleteTable(string tableName)
            {
                // The table name is concatenated into the SQL text. Every call passes a constant
                // name.
                using (var command = new SQLiteCommand("delete from " + tableName, _connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            lock (_lockObject)
            {
                Connect();
                Trace.TraceInformation("DalSupervisionFacade.ClearDatabase");
                // All nine deletes share this transaction.
                var transaction = _connection.BeginTransaction();
                try
                {
                    DeleteTable("ManufacturingOrdersHistory");
                    DeleteTable("ManufacturingOrderDatas");
                    DeleteTable("ManufacturingOrders");

                    DeleteTable("ChipsHistory");
                    DeleteTable("Chips");
                    DeleteTable("Jobs");

                    DeleteTable("NCTHistory");
                    DeleteTable("NCT");
                    DeleteTable("FeaturesHistory");

                    // One commit covers all nine deletes, so a partly cleared database is never
                    // kept.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // The error is only traced. A caller cannot tell from this method whether the
                    // tables were cleared.
                    transaction.Rollback();
                    Trace.TraceError($"ClearDatabase - " + e.Message);
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// This only disposes the shared connection. Any call after Dispose reuses the disposed
        /// object, because _connection is not reset to null.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call leaves nothing to dispose when no connection was ever
            // opened.
            _connection?.Dispose();
        }

        #endregion IDisposable Support
    }
}
