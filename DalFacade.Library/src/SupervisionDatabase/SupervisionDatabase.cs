/*
 * Creates and seeds the SQLite schema that the rest of the data layer reads and writes. The
 * constructor opens one connection, and every later step runs its commands on that connection.
 * BuildDatabase first creates the Version row, the lookup tables filled from enums, the entity,
 * link and history tables, and three views. It then inserts a fixed set of plan rows
 * (Nomenclatures), each with its own group of module bookings and needed features, and checks that
 * no child row shares its parent's Step. If that check fails, the plan rows are deleted and a
 * ManagedException reaches the caller; Dispose closes the connection.
 */
using CommonData;
using CommonException;
using DalFacade.Library.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;

namespace DalFacade.Library.SupervisionDatabase
{
    /// <summary>
    /// The SQLite database used through a SQLiteConnection
    /// </summary>
    public class SupervisionDatabase : IDisposable
    {
        /// <summary>
        /// The version of this code - the database need to be in the same version
        /// </summary>
        public const string DB_VERSION = "v1.0";

        /// <summary>
        /// The connection with the SQLite Database
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// Open and set the connection to the data base
        /// </summary>
        /// <param name="connectionStringBuilder"></param>
        public SupervisionDatabase(SQLiteConnectionStringBuilder connectionStringBuilder)
        {
            // The connection opens as soon as the object is built and stays open until Dispose.
            // Every command in this class runs on it.
            _connection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
            // Nothing in the class opens the connection again, so every method must run after the
            // constructor and before Dispose; each command is built against this one connection
            // object.
            _connection.Open();
        }

        /// <summary>
        /// Build the SQLite database
        /// </summary>
        public void BuildDatabase()
        {
            // The tables and lookups must exist before the plans are loaded, and the plans must be
            // loaded before they can be checked. So this order cannot change.
            CreateBaseTablesAndViews();
            // The plan rows are written with explicit Ids counted from 1 by plain INSERTs, so this
            // step expects the Nomenclatures, RoboticModulesBooking and FeaturesNeeded tables to
            // be empty when it runs.
            CreateNomenclatures();
            // BuildDatabase has no catch, so the ManagedException thrown by the check goes
            // straight to whoever called BuildDatabase, after the tables, views and lookup rows
            // have already been written.
            CheckNomenclatures();
        }

        /// <summary>
        /// Create base tables and views of the database
        /// </summary>
        private void CreateBaseTablesAndViews()
        {
            // This is the first statement of the build, so the schema creation starts by making
            // sure there is somewhere to record the code version.
            CreateTableVersion();
            // The Version table must exist before this line. UpdateVersion updates the existing
            // row, and inserts one only when the update touched no rows.
            UpdateVersion(DB_VERSION);
            // The two action lookups are filled before Nomenclatures exists because every plan row
            // stores a RequestActionName and a WorkActionName number that should match a row here.
            CreateTableRequestActions();
            CreateTableWorkActions();
            // RoboticModules must hold its rows before CreateNomenclatures writes bookings, since
            // each booking row stores a RoboticModuleName number as RoboticModuleId.
            CreateTableRoboticModules();
            // RoboticLocations gives the names that both chip views show for CurrentLocationId and
            // OriginalLocationId.
            CreateTableRoboticLocations();
            // LoaderLocations is the lookup for the NCT and NCTHistory loader and lift slot
            // columns.
            CreateTableLoaderLocations();

            // Chip states and kinds are filled from their enums here, before the Chips table that
            // refers to them is created.
            CreateTableChipStates();
            CreateTableChipKinds();

            // The order status lookup serves both ManufacturingOrders and
            // ManufacturingOrdersHistory through StatusId.
            CreateTableManufacturingOrderStatus();
            // OrderDataNames names the key of each value row in ManufacturingOrderDatas.
            CreateTableOrderDataNames();

            // Features rows are needed before any FeaturesNeeded group is inserted by
            // CreateNomenclatures, because each group row stores a Features number.
            CreateTableFeatures();
            // FeaturesStatus is only read through FeaturesHistory.FeaturesStatusId.
            CreateTableFeaturesStatus();


            // NCT, Jobs and Chips are the main entity tables; they get no rows at build time, only
            // their structure.
            CreateTableNCT();
            CreateTableJobs();
            CreateTableChips();

            // Links tables of nomenclature after base tables
            CreateTableRoboticModulesBooking();
            // FeaturesNeeded is created empty; its rows come only from the InsertFeaturesNeeded
            // calls inside CreateNomenclatures.
            CreateTableFeaturesNeeded();
            // Nomenclatures is also created empty here and filled later by CreateNomenclatures
            // with rows whose Ids are set by the counter.
            CreateTableNomenclatures();

            // Links tables of Chips after base tables and Links tables of Chips
            CreateTableChipFlags();

            // Links tables of ManufacturingOrders after base tables
            CreateTableManufacturingOrders();
            // The order data table is created right after the orders table it points to with ON
            // DELETE CASCADE.
            CreateTableManufacturingOrderDatas();

            // History tables after main tables
            CreateTableNCTHistory();
            // ChipsHistory also creates its JobId index in the same method, so it is built at the
            // same time as the table.
            CreateTableChipsHistory();
            CreateTableManufacturingOrdersHistory();
            // FeaturesHistory is the last table created; all three views below only select from
            // tables that exist by this point.
            CreateTableFeaturesHistory();

            // Views
            CreateViewChipsView();
            // The plan view joins Nomenclatures with the booking and feature link tables, which
            // were created above.
            CreateViewNomenclaturesView();
            // The history view is the last object created before BuildDatabase moves on to
            // inserting the plan rows.
            CreateChipsHistoryView();
        }

        /// <summary>
        /// Create tables and store the version of it
        /// </summary>
        void CreateTableVersion()
        {
            // Version has no key and only two text columns; UpdateVersion keeps it at one row by
            // updating first and inserting only when nothing was updated.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Version (
                            VersionNumber TEXT NOT NULL,
                            UpdateDate TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fills the RequestActions lookup, which Nomenclatures.RequestActionId refers to. Every
        /// plan row stores one of these numbers, including child rows, which store the number of
        /// RequestActionName.None.
        /// </summary>
        private void CreateTableRequestActions()
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS RequestActions (
                            Id INT  NOT NULL PRIMARY KEY,
                            Code TEXT NOT NULL
                            )", _connection))
            {
                // The CREATE runs first so the INSERTs below have a table to write to; with IF NOT
                // EXISTS this statement does nothing when the table is already there.
                cmd.ExecuteNonQuery();
            }

            // Each enum member becomes one row whose Id is its numeric value and whose Code is its
            // name. An enum with two members sharing a value makes the primary key insert fail.
            // Because the inserts are plain INSERTs, running this on a database that already has
            // rows also fails.
            foreach (CommonDataEnumTypes.RequestActionName requestAction in Enum.GetValues(typeof(CommonDataEnumTypes.RequestActionName)))
            {
                // No transaction is opened around these inserts, so in SQLite each one commits on
                // its own, and a failure part way leaves the earlier enum rows in place.
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO RequestActions (Id,Code)
                            Values
                            (@id,@code)
                            ", _connection))
                {
                    // The enum member is cast to int so its numeric value becomes the primary key
                    // that other tables store.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)requestAction));
                    // The member name is stored as text so that queries and views can show a
                    // readable code instead of the number.
                    cmd.Parameters.Add(new SQLiteParameter("code", Enum.GetName(typeof(CommonDataEnumTypes.RequestActionName), requestAction)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills the WorkActions lookup from the WorkActionName enum, one row per member, the same
        /// way RequestActions is filled. Nomenclatures.WorkActionId points here, and
        /// NomenclaturesView shows the Code column as WorkActionName.
        /// </summary>
        private void CreateTableWorkActions()
        {
            // Same two-column shape as RequestActions: an integer Id taken from the enum and the
            // member name as Code.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS WorkActions (
                            Id INT  NOT NULL PRIMARY KEY,
                            Code TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // Every member of WorkActionName becomes a row, so any value later written to
            // Nomenclatures.WorkActionId by CreateNomenclatures is a number that exists here.
            foreach (CommonDataEnumTypes.WorkActionName workAction in Enum.GetValues(typeof(CommonDataEnumTypes.WorkActionName)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO WorkActions (Id,Code)
                            Values
                            (@id,@code)
                            ", _connection))
                {
                    // The numeric enum value becomes the Id that plan rows store.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)workAction));
                    // The name is kept as text so the view and the step check can show it.
                    cmd.Parameters.Add(new SQLiteParameter("code", Enum.GetName(typeof(CommonDataEnumTypes.WorkActionName), workAction)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills the RoboticModules lookup from RoboticModuleName, one row per member.
        /// RoboticModulesBooking.RoboticModuleId refers to it, and NomenclaturesView reads
        /// RoboticModuleName from here for every booked module.
        /// </summary>
        private void CreateTableRoboticModules()
        {
            // The name column here is RoboticModuleName, which NomenclaturesView selects directly.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS RoboticModules (
                            Id INT  NOT NULL PRIMARY KEY,
                            RoboticModuleName TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // Each enum member becomes one row, so every module used in a booking tuple in
            // CreateNomenclatures has a matching row.
            foreach (CommonDataEnumTypes.RoboticModuleName robotModule in Enum.GetValues(typeof(CommonDataEnumTypes.RoboticModuleName)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO RoboticModules (Id,RoboticModuleName)
                            Values
                            (@id,@roboticName)
                            ", _connection))
                {
                    // The module number stored here is the same number InsertBookings writes as
                    // RoboticModuleId.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)robotModule));
                    cmd.Parameters.Add(new SQLiteParameter("roboticName", Enum.GetName(typeof(CommonDataEnumTypes.RoboticModuleName), robotModule)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills RoboticLocations from the RoboticLocation enum. Chips and ChipsHistory store these
        /// Ids in both CurrentLocationId and OriginalLocationId, and both chip views join this
        /// table twice, as R1 and R2, to turn each Id into its name.
        /// </summary>
        private void CreateTableRoboticLocations()
        {
            // The Chips CHECK only lets OriginalLocationId hold -101, -102 or -103, so a chip with
            // such a value only appears in ChipsView when the enum gives a row with that Id here.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS RoboticLocations (
                            Id INT  NOT NULL PRIMARY KEY,
                            RoboticLocation TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per enum member, keyed by its numeric value.
            foreach (CommonDataEnumTypes.RoboticLocation location in Enum.GetValues(typeof(CommonDataEnumTypes.RoboticLocation)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO RoboticLocations (Id,RoboticLocation)
                            Values
                            (@id,@roboticLocation)
                            ", _connection))
                {
                    // Negative enum values are stored as they are; the Id column accepts any
                    // integer.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)location));
                    cmd.Parameters.Add(new SQLiteParameter("roboticLocation", Enum.GetName(typeof(CommonDataEnumTypes.RoboticLocation), location)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills LoaderLocations from the LoaderLocation enum. NCT and NCTHistory point to it
        /// twice, through LoaderLocationId and OriginalLiftSlotId, so one table names both slots.
        /// </summary>
        private void CreateTableLoaderLocations()
        {
            // Same Id and text shape as the other lookups, with the member name in LoaderLocation.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS LoaderLocations (
                            Id INT  NOT NULL PRIMARY KEY,
                            LoaderLocation TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per enum member, inserted with its own command.
            foreach (CommonDataEnumTypes.LoaderLocation location in Enum.GetValues(typeof(CommonDataEnumTypes.LoaderLocation)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO LoaderLocations (Id,LoaderLocation)
                            Values
                            (@id,@loaderLocation)
                            ", _connection))
                {
                    // The numeric enum value is the key that the NCT tables store.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)location));
                    cmd.Parameters.Add(new SQLiteParameter("loaderLocation", Enum.GetName(typeof(CommonDataEnumTypes.LoaderLocation), location)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills ChipStates from the ChipState enum. Chips.ChipStateId and ChipsHistory.ChipStateId
        /// refer to it, and both chip views read ChipStateName from here through an inner join.
        /// </summary>
        private void CreateTableChipStates()
        {
            // ChipStateName is the column the chip views select, so renaming it here also changes
            // the view output.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ChipStates (
                            Id INT  NOT NULL PRIMARY KEY,
                            ChipStateName TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per ChipState member.
            foreach (CommonDataEnumTypes.ChipState state in Enum.GetValues(typeof(CommonDataEnumTypes.ChipState)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO ChipStates (Id,ChipStateName)
                            Values
                            (@id,@chipStateName)
                            ", _connection))
                {
                    // The enum number becomes the Id that chip rows store in ChipStateId.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)state));
                    cmd.Parameters.Add(new SQLiteParameter("chipStateName", Enum.GetName(typeof(CommonDataEnumTypes.ChipState), state)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills ChipKinds from the ChipType enum, so a ChipKindId stored on a chip is a ChipType
        /// number. The chip views join on it and show ChipKindName.
        /// </summary>
        private void CreateTableChipKinds()
        {
            // Id is the enum value and ChipKindName the member name.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ChipKinds (
                            Id INT  NOT NULL PRIMARY KEY,
                            ChipKindName TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // The loop variable is named state but holds ChipType members; one row is written for
            // each.
            foreach (CommonDataEnumTypes.ChipType state in Enum.GetValues(typeof(CommonDataEnumTypes.ChipType)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO ChipKinds (Id,ChipKindName)
                            Values
                            (@id,@chipKindName)
                            ", _connection))
                {
                    // Numeric ChipType value as Id.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)state));
                    cmd.Parameters.Add(new SQLiteParameter("chipKindName", Enum.GetName(typeof(CommonDataEnumTypes.ChipType), state)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills ManufacturingOrderStatus from the enum of the same name;
        /// ManufacturingOrders.StatusId and ManufacturingOrdersHistory.StatusId both refer to these
        /// Ids.
        /// </summary>
        private void CreateTableManufacturingOrderStatus()
        {
            // Status holds the member name for each Id.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ManufacturingOrderStatus (
                            Id INT  NOT NULL PRIMARY KEY,
                            Status TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per ManufacturingOrderStatus member.
            foreach (CommonDataEnumTypes.ManufacturingOrderStatus status in Enum.GetValues(typeof(CommonDataEnumTypes.ManufacturingOrderStatus)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO ManufacturingOrderStatus (Id, Status)
                            VALUES (@id, @status)
                            ", _connection))
                {
                    // The numeric status value becomes the key that order rows store.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)status));
                    cmd.Parameters.Add(new SQLiteParameter("status", Enum.GetName(typeof(CommonDataEnumTypes.ManufacturingOrderStatus), status)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills OrderDataNames from the OrderDataName enum; each ManufacturingOrderDatas row names
        /// its value by one of these Ids.
        /// </summary>
        private void CreateTableOrderDataNames()
        {
            // OrderDataName holds the member name for each Id.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS OrderDataNames (
                            Id INT  NOT NULL PRIMARY KEY,
                            OrderDataName TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per OrderDataName member, each with its own insert.
            foreach (CommonDataEnumTypes.OrderDataName orderDataName in Enum.GetValues(typeof(CommonDataEnumTypes.OrderDataName)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO OrderDataNames (Id, OrderDataName)
                            VALUES (@id, @orderDataName)
                            ", _connection))
                {
                    // The enum number is what ManufacturingOrderDatas.OrderDataNameId stores.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)orderDataName));
                    cmd.Parameters.Add(new SQLiteParameter("orderDataName", Enum.GetName(typeof(CommonDataEnumTypes.OrderDataName), orderDataName)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills Features from the Features enum. FeaturesNeeded.FeatureId and
        /// FeaturesHistory.FeaturesId both refer to it, and NomenclaturesView shows the Feature
        /// name for each needed feature.
        /// </summary>
        private void CreateTableFeatures()
        {
            // Feature is the text column NomenclaturesView selects.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Features (
                            Id INT  NOT NULL PRIMARY KEY,
                            Feature TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per Features member, so every feature listed in CreateNomenclatures has a
            // row here.
            foreach (CommonDataEnumTypes.Features feature in Enum.GetValues(typeof(CommonDataEnumTypes.Features)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO Features (Id, Feature)
                            VALUES (@id, @feature)
                            ", _connection))
                {
                    // The enum value is the Id that feature groups store as FeatureId.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)feature));
                    cmd.Parameters.Add(new SQLiteParameter("feature", Enum.GetName(typeof(CommonDataEnumTypes.Features), feature)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills FeaturesStatus from the FeatureStatus enum; only FeaturesHistory.FeaturesStatusId
        /// refers to it.
        /// </summary>
        private void CreateTableFeaturesStatus()
        {
            // FeatureStatus holds the member name for each Id.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS FeaturesStatus (
                            Id INT  NOT NULL PRIMARY KEY,
                            FeatureStatus TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per FeatureStatus member.
            foreach (CommonDataEnumTypes.FeatureStatus featureStatus in Enum.GetValues(typeof(CommonDataEnumTypes.FeatureStatus)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO FeaturesStatus (Id, FeatureStatus)
                            VALUES (@id, @featureStatus)
                            ", _connection))
                {
                    // Numeric value as Id, member name as text.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)featureStatus));
                    cmd.Parameters.Add(new SQLiteParameter("featureStatus", Enum.GetName(typeof(CommonDataEnumTypes.FeatureStatus), featureStatus)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates the NCT table, whose Id is assigned by SQLite through AUTOINCREMENT. Chips,
        /// ChipsHistory and NCTHistory point to it through NctId. Dates are kept as TEXT, InProcess
        /// starts at 0 unless a value is given, and both chip views take PartitionProgram and
        /// ReleaseProgram from here.
        /// </summary>
        private void CreateTableNCT()
        {
            // Because the chip views reach NCT with a left join, a chip with no NctId still
            // appears, with its NCT programs shown as NULL.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS NCT (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            DateTimeLoadIntoInstrument TEXT,                            
                            DateTimeLastChipAssociation TEXT,
                            DateTimeModification TEXT NOT NULL,
                            LoaderLocationId INT NOT NULL,
                            OriginalLiftSlotId INT NULL,
                            InProcess int default 0,
                            PartitionProgram TEXT,
                            ReleaseProgram TEXT,
                            ChipBarcodesReadMask INT NULL,
                            FOREIGN KEY (LoaderLocationId) REFERENCES LoaderLocations (Id),
                            FOREIGN KEY (OriginalLiftSlotId) REFERENCES LoaderLocations (Id)
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates Jobs, holding one AUTOINCREMENT Id per job name. Chips and ChipsHistory store
        /// the Id in JobId, and the views show Jobs.Name as JobName through a left join, so chips
        /// without a job still appear.
        /// </summary>
        private void CreateTableJobs()
        {
            // The UNIQUE on Name makes a second insert of an existing job name fail instead of
            // adding another row.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Jobs (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            Name TEXT NOT NULL UNIQUE  -- 'There is only one experience name'
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates Chips, one row per chip, keyed by an AUTOINCREMENT Id with a UNIQUE BarCode. Its
        /// Ids point to the lookup tables, NCT and Jobs, and the three flag columns point to
        /// ChipFlags. The second CHECK line sits inside an SQL comment, so JobSteps accepts any
        /// text.
        /// </summary>
        private void CreateTableChips()
        {
            // The OriginalLocationId CHECK only accepts -101, -102 or -103. A NULL still passes,
            // because SQLite treats a NULL CHECK result as satisfied.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Chips (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            BarCode TEXT NOT NULL UNIQUE, 
                            UnloadedBarCode TEXT NULL,
                            ChipKindId INT NOT NULL,
                            NctId INT NULL,
                            JobId INT NULL,
                            JobSteps TEXT NULL, -- 'P=Partition, A=Amplification, R=Release, S=Scan
                            AmplificationProgram TEXT,
                            ScanProgram TEXT, 
                            ChambersMaskToScan INT,
                            ChipStateId INT NOT NULL,-- 'The status value is then ChipState enum'
                            CurrentLocationId INT,   -- 'The location of the Chip, Null if outside of the machine'
                            OriginalLocationId INT NULL,  -- 'The first location of the Chip, Null if outside of the machine and not yet inserted'
                            DateTimeAssociation TEXT,  -- 'Date time of chip association'
                            DateTimeModification TEXT NOT NULL,  -- 'Date time of one field of the chip is modified'
                            ETA TEXT, -- ' Date time of ETA'
                            PartitionedFlag INT,
                            AmplifiedFlag INT,
                            ReleasedFlag INT,
                            ChipChambersScanningStatus TEXT,
                            Cancelled BOOL NOT NULL,
                            FOREIGN KEY (ChipKindId) REFERENCES ChipKinds (Id),
                            FOREIGN KEY (NctId) REFERENCES NCT (Id),
                            FOREIGN KEY (JobId) REFERENCES Jobs (Id),
                            FOREIGN KEY (ChipStateId) REFERENCES ChipStates (Id),
                            FOREIGN KEY (CurrentLocationId) REFERENCES RoboticLocations (Id),
                            FOREIGN KEY (OriginalLocationId) REFERENCES RoboticLocations (Id),
                            FOREIGN KEY (PartitionedFlag) REFERENCES ChipFlags (Id),
                            FOREIGN KEY (AmplifiedFlag) REFERENCES ChipFlags (Id),
                            FOREIGN KEY (ReleasedFlag) REFERENCES ChipFlags (Id),
                            CHECK (OriginalLocationId IN (-101,-102,-103)) -- 'Equal NCT_1, NCT_2, NCT_3 of RoboticLocation
                            -- CHECK (JobSteps in ('PARS','PAR','A','S','PR','PRS'))
                            )", _connection))
            {
                // This table is created before ChipFlags. That works because SQLite checks a
                // foreign key's parent table only when rows are written, not when the child table
                // is created.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ManufacturingOrders with an AUTOINCREMENT Id; each order points to one plan row
        /// through NomenclatureId and to a status through StatusId. ParentId has no foreign key, so
        /// nothing in the schema ties it to another order.
        /// </summary>
        private void CreateTableManufacturingOrders()
        {
            // CreationDate is required while StartDate and EndDate may stay NULL until set.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ManufacturingOrders (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            CreationDate TEXT NOT NULL,
                            StartDate TEXT,
                            EndDate TEXT,
                            NomenclatureId INT NOT NULL,
                            StatusId INT NOT NULL,
                            ParentId INT,
                            FOREIGN KEY (NomenclatureId) REFERENCES Nomenclatures (Id)
                            FOREIGN KEY (StatusId) REFERENCES ManufacturingOrderStatus (Id)
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ManufacturingOrderDatas, a name and value list attached to an order. There is no
        /// primary key, so the same OrderDataNameId can appear more than once for one order, and
        /// when foreign keys are enforced, deleting the order deletes its data rows through ON
        /// DELETE CASCADE.
        /// </summary>
        private void CreateTableManufacturingOrderDatas()
        {
            // OrderDataValue is stored as TEXT whatever the kind of data.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ManufacturingOrderDatas (
                            ManufacturingOrderId INT NOT NULL,
                            OrderDataNameId INT NOT NULL,
                            OrderDataValue TEXT NOT NULL,
                            FOREIGN KEY (ManufacturingOrderId) REFERENCES ManufacturingOrders (Id) ON DELETE CASCADE,
                            FOREIGN KEY (OrderDataNameId) REFERENCES OrderDataNames (Id)
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates NCTHistory, which has the same columns as NCT plus its own AUTOINCREMENT Id and
        /// the NctId it describes, so one NCT can have many history rows. With foreign keys
        /// enforced, deleting an NCT removes its history through the cascade.
        /// </summary>
        private void CreateTableNCTHistory()
        {
            // The Id here numbers the history rows and is separate from NctId, which repeats
            // across snapshots.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS NCTHistory (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            NctId INTEGER NOT NULL,
                            DateTimeLoadIntoInstrument TEXT,       
                            DateTimeLastChipAssociation TEXT,
                            DateTimeModification TEXT NOT NULL,
                            LoaderLocationId INT NOT NULL, 
                            OriginalLiftSlotId INT NULL,
                            InProcess int default 0,
                            PartitionProgram TEXT,
                            ReleaseProgram TEXT,
                            ChipBarcodesReadMask INT NULL,
                            FOREIGN KEY (LoaderLocationId) REFERENCES LoaderLocations (Id),
                            FOREIGN KEY (OriginalLiftSlotId) REFERENCES LoaderLocations (Id),
                            FOREIGN KEY (NctId) REFERENCES NCT (Id) ON DELETE CASCADE
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ChipsHistory, a copy of the Chips columns without the UNIQUE on BarCode, so each
        /// chip can have many snapshots. It adds NctLoaderLocation and has no CHECK on
        /// OriginalLocationId. ChipsHistoryView reads this table.
        /// </summary>
        private void CreateTableChipsHistory()
        {
            // BarCode is NOT NULL but not unique, because the same chip appears once per recorded
            // change.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ChipsHistory (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            BarCode TEXT NOT NULL,
                            UnloadedBarCode TEXT NULL,
                            ChipKindId INT NOT NULL,
                            NctId INT NULL,
                            NctLoaderLocation INT NULL, -- 'The loader location if the chip is on the NCT
                            JobId INT NULL,
                            JobSteps TEXT NULL, -- 'P=Partition, A=Amplification, R=Release, S=Scan 
                            AmplificationProgram TEXT,
                            ScanProgram TEXT,
                            ChambersMaskToScan INT,
                            ChipStateId INT NOT NULL,-- 'The status value is then ChipState enum'
                            CurrentLocationId INT,   -- 'The location of the Chip, Null if outside of the machine'
                            OriginalLocationId INT,  -- 'The first location of the Chip, Null if outside of the machine and not yet inserted'
                            DateTimeAssociation TEXT,  -- 'Date time of chip association'
                            DateTimeModification TEXT NOT NULL,  -- 'Date time of one field of the chip is modified'
                            ETA TEXT, -- ' Date time of ETA'
                            PartitionedFlag INT,
                            AmplifiedFlag INT,
                            ReleasedFlag INT,
                            ChipChambersScanningStatus TEXT,
                            Cancelled BOOL NOT NULL,
                            FOREIGN KEY (ChipKindId) REFERENCES ChipKinds (Id),
                            FOREIGN KEY (NctId) REFERENCES NCT (Id) ON DELETE CASCADE,
                            FOREIGN KEY (JobId) REFERENCES Jobs (Id),
                            FOREIGN KEY (ChipStateId) REFERENCES ChipStates (Id),
                            FOREIGN KEY (CurrentLocationId) REFERENCES RoboticLocations (Id),
                            FOREIGN KEY (OriginalLocationId) REFERENCES RoboticLocations (Id),
                            FOREIGN KEY (PartitionedFlag) REFERENCES ChipFlags (Id),
                            FOREIGN KEY (AmplifiedFlag) REFERENCES ChipFlags (Id),
                            FOREIGN KEY (ReleasedFlag) REFERENCES ChipFlags (Id)
                            )", _connection))
            {
                // The table must exist before the index statement below, which names it.
                cmd.ExecuteNonQuery();
            }

            // Unlike the tables, this statement has no IF NOT EXISTS. If the database already
            // holds this index, the call throws.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE INDEX idx_ChipsHistory_JobId ON ChipsHistory (JobId)", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ManufacturingOrdersHistory, which records an order Id, a time and a status Id.
        /// It has no key of its own, and with foreign keys enforced its rows go when the order is
        /// deleted.
        /// </summary>
        private void CreateTableManufacturingOrdersHistory()
        {
            // StatusId points to the same status lookup as ManufacturingOrders.StatusId.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ManufacturingOrdersHistory (
                            ManufacturingOrderId INTEGER NOT NULL,
                            DateTimeModification TEXT NOT NULL,
                            StatusId INT NOT NULL,
                            FOREIGN KEY (ManufacturingOrderId) REFERENCES ManufacturingOrders (Id) ON DELETE CASCADE,
                            FOREIGN KEY (StatusId) REFERENCES ManufacturingOrderStatus (Id)
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates FeaturesHistory, one row per recorded feature status with an optional error code
        /// and message. FeaturesId refers to Features and FeaturesStatusId refers to
        /// FeaturesStatus.
        /// </summary>
        private void CreateTableFeaturesHistory()
        {
            // ErrorCode and ErrorMessage have no NOT NULL, so a row can record a status with no
            // error text.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS FeaturesHistory (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            DateTimeModification TEXT NOT NULL,
                            FeaturesId INT NOT NULL,
                            FeaturesStatusId INT NOT NULL,
                            ErrorCode TEXT,
                            ErrorMessage TEXT,
                            FOREIGN KEY (FeaturesId) REFERENCES Features (Id)
                            FOREIGN KEY (FeaturesStatusId) REFERENCES FeaturesStatus (Id)
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Creates Nomenclatures, the plan table filled by CreateNomenclatures. A header row has no
        /// ParentId and Step 1. A child row stores its header's Id and a later Step.
        /// RoboticBookingId and FeaturesNeededId name a group in the two link tables, and
        /// CheckThatSameStepsAreLinkedToTheSameParent reads this table.
        /// </summary>
        private void CreateTableNomenclatures()
        {
            // Id is set from the counter in CreateNomenclatures, not by autoincrement. ParentId
            // NULL marks a header row.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Nomenclatures (
                            Id INT PRIMARY KEY,
                            Code TEXT,                               -- 'A description of the nomenclature or the descrition of the WorkAction'
                            RequestActionId INT default NULL,        -- 'The value in RequestActionName enum' and UNIC because only one Nomenclature for a RequestActionName
                            WorkActionId INT default NULL,           -- 'The value in WorkActionName enum'
                            Step INT NOT NULL,
                            Priority INT NOT NULL,                   -- '1 is prioritier than 9'
                            ProductPlan TEXT,                        -- 'Contain the SQL of the ProductPlan'
                            RoboticBookingId INT default NULL,
                            FeaturesNeededId INT default NULL,
                            ParentId INT default NULL,               -- 'NULL means the header of the nomenclature'

                            -- FOREIGN KEY (RoboticBookingId) REFERENCES RoboticModulesBooking (Id),
                            -- FOREIGN KEY (FeaturesNeededId) REFERENCES FeaturesNeeded (Id),
                            CONSTRAINT ""FK_RequestActionId""FOREIGN KEY (RequestActionId) REFERENCES RequestActions (Id),
                            CONSTRAINT ""FK_WorkActionId""FOREIGN KEY (WorkActionId) REFERENCES WorkActions (Id)
                            )", _connection))
            {
                // Its foreign keys reach RequestActions and WorkActions, which
                // CreateBaseTablesAndViews creates and fills earlier.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fills ChipFlags from the ChipFlags enum. The three flag columns of Chips and
        /// ChipsHistory store these Ids, and the chip views join this table three times to show a
        /// name for each flag.
        /// </summary>
        private void CreateTableChipFlags()
        {
            // ChipFlag holds the member name for each Id.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS ChipFlags (
                            Id INT  NOT NULL PRIMARY KEY,
                            ChipFlag TEXT NOT NULL
                            )", _connection))
            {
                cmd.ExecuteNonQuery();
            }

            // One row per ChipFlags member.
            foreach (CommonDataEnumTypes.ChipFlags flagState in Enum.GetValues(typeof(CommonDataEnumTypes.ChipFlags)))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO ChipFlags (Id,ChipFlag)
                            Values
                            (@id,@chipFlag)
                            ", _connection))
                {
                    // The enum number is what PartitionedFlag, AmplifiedFlag and ReleasedFlag
                    // store.
                    cmd.Parameters.Add(new SQLiteParameter("id", (int)flagState));
                    cmd.Parameters.Add(new SQLiteParameter("chipFlag", Enum.GetName(typeof(CommonDataEnumTypes.ChipFlags), flagState)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates RoboticModulesBooking. Each booking group is a set of rows sharing one Id, one
        /// row per module, and each row carries an Inheritance value of 0 or 1. InsertBookings
        /// writes these groups and NomenclaturesView joins them back to the plan rows by Id.
        /// </summary>
        private void CreateTableRoboticModulesBooking()
        {
            // Id is not unique on its own. One booking group can span several modules, which is
            // why Nomenclatures has no foreign key to this table.
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS RoboticModulesBooking (
                            Id INT  NOT NULL,
                            RoboticModuleId INT NOT NULL,                           -- 'The value in the RoboticModuleName enum'
                            Inheritance INT default 1 CHECK (Inheritance in (0,1)), -- '1=Keep the reservation of the module
                            PRIMARY KEY (id, RoboticModuleId),
                            FOREIGN KEY (RoboticModuleId) REFERENCES RoboticModules (Id)
                            )", _connection))
            {
                // The table starts empty; InsertBookings adds its first group under Id 1.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates FeaturesNeeded, which works like the booking table: each group Id lists one or
        /// more features, keyed by the pair (Id, FeatureId). InsertFeaturesNeeded fills it and
        /// NomenclaturesView expands each group into one output row per feature.
        /// </summary>
        private void CreateTableFeaturesNeeded()
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS FeaturesNeeded (
                            Id INT  NOT NULL,
                            FeatureId INT NOT NULL,                           -- 'The value in the Features enum'
                            PRIMARY KEY (id, FeatureId),
                            FOREIGN KEY (FeatureId) REFERENCES Features (Id)
                            )", _connection))
            {
                // Nomenclatures.FeaturesNeededId is not declared as a foreign key to this table,
                // because the group Id alone is not unique here.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ChipsView, which turns the Ids of each Chips row into names. R1 and R2 are two
        /// copies of RoboticLocations for the current and original location. CF_P, CF_A and CF_R
        /// are three copies of ChipFlags for the partition, amplification and release flags.
        /// </summary>
        private void CreateViewChipsView()
        {
            // The view has no IF NOT EXISTS, so building against an existing file throws here. The
            // inner joins to RoboticLocations and ChipFlags also drop any chip whose location or
            // flag columns are NULL.
            using (SQLiteCommand cmd = new SQLiteCommand(@"create view ChipsView as
                            select BarCode,ChipKinds.ChipKindName,NctId,ChipStateName,Jobs.Name as JobName,JobSteps,R1.RoboticLocation as CurrentLocation,R2.RoboticLocation as OriginalLocation,
                            DateTimeAssociation,Chips.DateTimeModification as DateTimeModification,CF_P.ChipFlag as PartionedFlag,CF_A.ChipFlag as AmplifiedFlag,CF_R.ChipFlag as ReleaseFlag,
                            ChipChambersScanningStatus,ETA,
                            NCT.""PartitionProgram"",AmplificationProgram, NCT.""ReleaseProgram"",ScanProgram,ChambersMaskToScan
                            from Chips,ChipKinds, ChipStates, RoboticLocations R1, RoboticLocations R2, ChipFlags CF_P, ChipFlags CF_A,ChipFlags CF_R
                            left join Jobs
                            on JobId = Jobs.id
                            left join NCT
                            on NctId = NCT.Id
                            where ChipKindId = ChipKinds.Id
                            and ChipStateId = ChipStates.Id
                            and CurrentLocationId = R1.Id
                            and OriginalLocationId = R2.Id
                            and PartitionedFlag=CF_P.ID
                            and AmplifiedFlag=CF_A.ID
                            and ReleasedFlag=CF_R.ID
                            order by BarCode
                            ", _connection))
            {
                // The programs come from two places: partition and release from the chip's NCT,
                // amplification and scan from the chip row itself.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates NomenclaturesView, which gives one readable row per plan step, module booking
        /// and needed feature. The lookups and link tables are joined with left outer joins, so a
        /// plan row with no booking or no features still appears, with NULL in those columns.
        /// </summary>
        private void CreateViewNomenclaturesView()
        {
            // Rows are grouped by header: IFNULL gives a header its own Id and a child its
            // ParentId. Within a group they sort by Step and then Priority. A plan with several
            // bookings or features shows once per combination.
            using (SQLiteCommand cmd = new SQLiteCommand(@"
                            create view NomenclaturesView as
                            select Nomenclatures.Id,ParentId,RequestActions.Code as RequestActionName,Nomenclatures.Code,Step,Priority,WorkActions.Code as WorkActionName,ProductPlan,RoboticModules.RoboticModuleName,RoboticModulesBooking.Inheritance,Features.Feature
                            from Nomenclatures
                            left outer join RequestActions on Nomenclatures.RequestActionId = RequestActions.Id
                            left outer join WorkActions on Nomenclatures.WorkActionId=WorkActions.Id
                            left outer join RoboticModulesBooking on RoboticModulesBooking.Id=RoboticBookingId
                            left outer join RoboticModules on RoboticModulesBooking.RoboticModuleId=RoboticModules.Id
                            left outer join FeaturesNeeded on FeaturesNeeded.Id=Nomenclatures.FeaturesNeededId
                            left outer join Features on Features.Id=FeaturesNeeded.FeatureId
                            order by IFNULL(ParentId,Nomenclatures.Id), Step,Priority,Nomenclatures.RoboticBookingId
                            ", _connection))
            {
                // The last sort key, RoboticBookingId, only orders rows that tie on group, Step
                // and Priority.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates ChipsHistoryView over ChipsHistory. Unlike ChipsView it also selects the history
        /// row Id, and it does not select NctLoaderLocation.
        /// </summary>
        private void CreateChipsHistoryView()
        {
            // This view is built on the same pattern as ChipsView, over ChipsHistory. Within each
            // barcode the newest history row comes first.
            using (SQLiteCommand cmd = new SQLiteCommand(@"create view ChipsHistoryView as
                            select ChipsHistory.Id,BarCode,ChipKinds.ChipKindName,NctId,ChipStateName,Jobs.Name as JobName,JobSteps,R1.RoboticLocation as CurrentLocation,R2.RoboticLocation as OriginalLocation,
                            DateTimeAssociation,ChipsHistory.DateTimeModification as DateTimeModification,CF_P.ChipFlag as PartionedFlag,CF_A.ChipFlag as AmplifiedFlag,CF_R.ChipFlag as ReleaseFlag,
                            ChipChambersScanningStatus,ETA,
                            NCT.""PartitionProgram"",AmplificationProgram, NCT.""ReleaseProgram"",ScanProgram,ChambersMaskToScan
                            from ChipsHistory,ChipKinds, ChipStates, RoboticLocations R1, RoboticLocations R2, ChipFlags CF_P, ChipFlags CF_A,ChipFlags CF_R
                            left join Jobs
                            on JobId = Jobs.Id
                            left join NCT
                            on NctId = NCT.Id
                            where ChipKindId = ChipKinds.Id
                            and ChipStateId = ChipStates.Id
                            and CurrentLocationId = R1.Id
                            and OriginalLocationId = R2.Id
                            and PartitionedFlag=CF_P.ID
                            and AmplifiedFlag=CF_A.ID
                            and ReleasedFlag=CF_R.ID
                            order by BarCode,ChipsHistory.id desc
                            ", _connection))
            {
                // Like ChipsView, it reaches Jobs and NCT through left joins, so history rows with
                // no job or no NCT stay in the result.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Create the predefined nomenclatures
        /// </summary>
        private void CreateNomenclatures()
        {
            // These three counters are locals captured by the local functions below. Each starts
            // at 0 and is raised before use, so the first Id of each kind is 1, and every run of
            // CreateNomenclatures restarts them at 1.
            int cptRoboticModulesBooking = 0;
            // Counts plan rows; after the last call in this method it stands at 26.
            int cptNomenclature = 0;
            // Counts feature groups; only non-empty lists raise it, and it ends at 24 here.
            int cptFeatureNeeded = 0;

            // Load Nct to Lift 
            string code = "LoadNctToLift";
            // The request action and work action are held here in variables named step and
            // priority. They are cast back to their enums below, while the real Step and Priority
            // are 1 and 100.
            int step = (int)CommonDataEnumTypes.RequestActionName.StartLoadNctToLift;
            int priority = (int)CommonDataEnumTypes.WorkActionName.MoveNCTFromInsertToLoader;
            // The first row's real Step is 1, the same as every other header row.
            int stepLoadNCTToLIft = 1;
            // Priority 100 for this row; the other values written in this method are 1, 3, 10, 20
            // and 9999.
            int priorityLoadNCTToLift = 100;
            // An empty string, not NULL, is written to ProductPlan for every plan row in this
            // method.
            string productPlan = string.Empty;
            // This is the first call with a non-empty list, so it takes booking Id 1. C# evaluates
            // arguments from left to right, so the booking Id is always taken before the feature
            // Id of the same call.
            int? roboticBookingId = InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) });
            // Three features share feature group Id 1, which gives three rows in FeaturesNeeded
            // and three rows for this plan in NomenclaturesView.
            int? featuresIdLoadNCTToLift = InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading, CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.LidLockTC1 });
            // This becomes plan row Id 1, with RoboticBookingId 1, FeaturesNeededId 1 and no
            // parent, so it is a header row.
            InsertNomenclature(code, (CommonDataEnumTypes.RequestActionName)step, (CommonDataEnumTypes.WorkActionName)priority, stepLoadNCTToLIft, priorityLoadNCTToLift, productPlan, roboticBookingId, featuresIdLoadNCTToLift, null);

            // ProcessJob is a All action without ParentId
            InsertNomenclature("ProcessJob", CommonDataEnumTypes.RequestActionName.StartProcessJob, CommonDataEnumTypes.WorkActionName.ProcessJob, 1, 10, string.Empty, InsertBookings(null), InsertFeaturesNeeded(null), null);

            // The Id returned here becomes the ParentId of the four child rows that follow. Those
            // children use Steps 2 and 3, so they pass the same-step check.
            int prepareThermocyclerId = InsertNomenclature("PrepareThermocycler", CommonDataEnumTypes.RequestActionName.StartPrepareThermocycler, CommonDataEnumTypes.WorkActionName.BeginPrepareThermocycler, 1, 10, string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByParent),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot,CommonDataEnumTypes.BookingMode.ByParent),
                }),
            InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> {   CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.LidTC1}),
            null);
            // The PrepareThermocycler header above took plan Id 3, booking 2 and feature group 2.
            // This first child becomes Id 4 with ParentId 3, no booking and feature group 3.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.PreparePartition, 2, 10, string.Empty, InsertBookings(null), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.HeatingPlatesTC1 }), prepareThermocyclerId);
            // Second child of header 3: plan Id 5, no booking, feature group 4 holding only
            // LidTC1.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.OpenThermocyclerAction, 2, 10, string.Empty, InsertBookings(null), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1 }), prepareThermocyclerId);
            // Third child: plan Id 6. It books the Loading module in its own booking group 3 and
            // uses feature group 5.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.MoveNCTFromLoaderToWT, 2, 10, string.Empty,
                    InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                    {
                        new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading,CommonDataEnumTypes.BookingMode.ByItSelf),
                    }),
            InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.HeatingPlatesTC1 }), prepareThermocyclerId);
            // Last child of header 3, at Step 3: plan Id 7, no booking, feature group 6 listing
            // three features.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.EndPrepareThermocycler, 3, 10, string.Empty, InsertBookings(null),
            InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.Robot }), prepareThermocyclerId);


            // Standalone header: plan Id 8 with booking group 4 (two modules) and feature group 7
            // (three features).
            InsertNomenclature(
                "LoadChipToThermocycler",
                CommonDataEnumTypes.RequestActionName.StartLoadChipToThermocycler,
                CommonDataEnumTypes.WorkActionName.LoadChipToThermocycler,
                1,
                10,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot,CommonDataEnumTypes.BookingMode.ByItSelf),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByItSelf)
                }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.Robot }),
                null);

            // This holds the header Id for the thermocycling-run child row inserted next with Step 2.
            int thermocyleChipsId = InsertNomenclature(
                "ThermocyleChips",
                CommonDataEnumTypes.RequestActionName.StartThermocycling,
                CommonDataEnumTypes.WorkActionName.CloseAndLockThermocycler,
                1,
                10,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot, CommonDataEnumTypes.BookingMode.ByItSelf) }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.Robot }),
                null);
            // ThermocyleChips took plan Id 9, booking 5 and feature group 8. This child becomes Id
            // 10 with ParentId 9, no booking and feature group 9 holding Thermo1.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.RunThermocyclingProgram, 2, 10, string.Empty, InsertBookings(null), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Thermo1 }), thermocyleChipsId);

            // Despite its name, this holds the Id of the UnloadThermocycler header plan row. The
            // four child rows below use it as their ParentId.
            int bookingIdUnloadThermocycler = InsertNomenclature("UnloadThermocycler",
                CommonDataEnumTypes.RequestActionName.StartUnloadThermocycler,
                CommonDataEnumTypes.WorkActionName.BeginUnloadThermocycler,
                1,
                20,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot, CommonDataEnumTypes.BookingMode.ByParent),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1, CommonDataEnumTypes.BookingMode.ByParent),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByParent),
                    }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> {
                    CommonDataEnumTypes.Features.Loading,
                    CommonDataEnumTypes.Features.LoadingModuleInput,
                    CommonDataEnumTypes.Features.LidTC1,
                    CommonDataEnumTypes.Features.Robot,
                    CommonDataEnumTypes.Features.LidLockTC1
                    }),
                null);

            // The UnloadThermocycler header took plan Id 11, booking group 6 (three module rows)
            // and feature group 10 (five rows). This child is Id 12 with feature group 11.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.UnlockAndOpenThermocycler, 2, 20, string.Empty, InsertBookings(null), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.LidLockTC1 }), bookingIdUnloadThermocycler);
            // Plan Id 13, a Step 2 child of header 11, with feature group 12.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.UnloadChipsToWorkingArea, 2, 20, string.Empty, InsertBookings(null), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.Robot }), bookingIdUnloadThermocycler);
            // Plan Id 14, the only child of header 11 with its own booking, group 7 for the
            // Loading module, and feature group 13.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.MoveNCTFromLoaderToWT, 2, 20, string.Empty, InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }), InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.HeatingPlatesTC1 }), bookingIdUnloadThermocycler);
            // Plan Id 15 closes header 11 at Step 3, with no booking and feature group 14.
            InsertNomenclature(string.Empty, CommonDataEnumTypes.RequestActionName.None, CommonDataEnumTypes.WorkActionName.MoveNCTFromWTToLoader, 3, 20, string.Empty, InsertBookings(null),
                        InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.Robot }), bookingIdUnloadThermocycler);

            // Priority 3 sorts this ahead of the headers with Priority 10 or 20 at Step 1.
            InsertNomenclature(
                "UnloadChip",
                CommonDataEnumTypes.RequestActionName.StartUnloadChip,
                CommonDataEnumTypes.WorkActionName.UnloadChipToWorkingArea,
                1,
                3,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot,CommonDataEnumTypes.BookingMode.ByItSelf),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByItSelf)
                }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.Robot }),
                null);

            // UnloadChip above became plan Id 16 with booking 8 and feature group 15.
            // CloseThermocycler becomes Id 17 with booking 9 and feature group 16, and its
            // Priority is 1.
            InsertNomenclature(
                "CloseThermocycler",
                CommonDataEnumTypes.RequestActionName.StartCloseThermocycler,
                CommonDataEnumTypes.WorkActionName.CloseThermocyclerAction,
                1,
                1,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot, CommonDataEnumTypes.BookingMode.ByParent) }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1 }),
                null);

            // ScanChip is plan Id 18 with booking group 10 and feature group 17, which lists four
            // features.
            InsertNomenclature(
                "ScanChip",
                CommonDataEnumTypes.RequestActionName.StartScanChip,
                CommonDataEnumTypes.WorkActionName.ScanChip,
                1,
                100,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.TransferRobot,CommonDataEnumTypes.BookingMode.ByItSelf),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByItSelf)
                }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LidTC1, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.Thermo1, CommonDataEnumTypes.Features.Robot }),
                null);

            // Plan Id 19, booking group 11 with two modules, feature group 18.
            InsertNomenclature(
                "MoveNCTFromLoaderToWT",
                CommonDataEnumTypes.RequestActionName.StartMoveNctFromLoaderToWT,
                CommonDataEnumTypes.WorkActionName.MoveNCTFromLoaderToWT,
                1,
                1,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading,CommonDataEnumTypes.BookingMode.ByItSelf),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByItSelf)
                }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading, CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.LidLockTC1 }),
                null);

            // Plan Id 20, booking group 12, feature group 19; it lists the same modules and
            // features as row 19.
            InsertNomenclature(
                "MoveNCTFromWTToLoader",
                CommonDataEnumTypes.RequestActionName.StartMoveNctFromWTToLoader,
                CommonDataEnumTypes.WorkActionName.MoveNCTFromWTToLoader,
                1,
                1,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>()
                {
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading,CommonDataEnumTypes.BookingMode.ByItSelf),
                    new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Thermocycler1,CommonDataEnumTypes.BookingMode.ByItSelf)
                }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading, CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.HeatingPlatesTC1, CommonDataEnumTypes.Features.LidLockTC1 }),
                null);

            // Plan Id 21, booking group 13, feature group 20.
            InsertNomenclature(
                "EjectNCT",
                CommonDataEnumTypes.RequestActionName.StartEjectNCT,
                CommonDataEnumTypes.WorkActionName.MoveNCTFromLoaderOrInsertToOutside,
                1,
                100,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading, CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.LidLockTC1 }),
                null
                );

            // Priority 9999 puts this row last among the Step 1 rows. The view sorts by Priority
            // in ascending order, and lower numbers come first.
            InsertNomenclature("SetInstrumentReady", CommonDataEnumTypes.RequestActionName.StartSetInstrumentReady, CommonDataEnumTypes.WorkActionName.SetInstrumentReady, 1, 9999, string.Empty, InsertBookings(null), InsertFeaturesNeeded(null), null);

            // SetInstrumentReady above became plan Id 22 with no booking or features, so neither
            // counter moved. This row is Id 23 with booking 14 and feature group 21.
            InsertNomenclature(
                "EjectNctBehind",
                CommonDataEnumTypes.RequestActionName.StartEjectNctBehind,
                CommonDataEnumTypes.WorkActionName.MoveNCTFromLiftToEjectNctBehind,
                1,
                1,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.Loading }),
                null
                );

            // Plan Id 24, booking group 15, feature group 22.
            InsertNomenclature(
               "LoadNctClampedToLift",
               CommonDataEnumTypes.RequestActionName.StartLoadNctClampedToLift,
               CommonDataEnumTypes.WorkActionName.MoveNCTClampedFromInsertToLift,
               1,
               1,
               string.Empty,
               InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }),
               InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.LoadingModuleInput, CommonDataEnumTypes.Features.Loading }),
               null
               );

            // Plan Id 25, booking group 16, feature group 23 holding only Loading.
            InsertNomenclature(
               "UnclampNct",
               CommonDataEnumTypes.RequestActionName.StartUnclampNct,
               CommonDataEnumTypes.WorkActionName.UnclampNCTToMoveForkBackHome,
               1,
               1,
               string.Empty,
               InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }),
               InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading }),
               null
               );

            // The last row, plan Id 26, takes booking group 17 and feature group 24, which is
            // where the three counters end.
            InsertNomenclature(
                "UnclampAndEjectNct",
                CommonDataEnumTypes.RequestActionName.StartUnclampAndEjectNct,
                CommonDataEnumTypes.WorkActionName.UnclampAndEjectNCT,
                1,
                1,
                string.Empty,
                InsertBookings(new List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>() { new Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>(CommonDataEnumTypes.RoboticModuleName.Loading, CommonDataEnumTypes.BookingMode.ByItSelf) }),
                InsertFeaturesNeeded(new List<CommonDataEnumTypes.Features> { CommonDataEnumTypes.Features.Loading }),
                null
                );

            // Insert bookings of Robotics modules in the RoboticModulesBooking table and return the current Id
            int? InsertBookings(List<Tuple<CommonDataEnumTypes.RoboticModuleName, CommonDataEnumTypes.BookingMode>>? bookings)
            {
                // A null or empty list books nothing. The plan row then stores NULL in
                // RoboticBookingId, and the view's left join shows no module for it.
                if (bookings == null || bookings.Count == 0)
                {
                    // Returning before the counter is raised means calls with no bookings leave no
                    // gap in the booking Ids.
                    return null;
                }

                // Each call that has bookings takes the next booking Id. Every row of the call
                // shares that Id, and the pair (Id, RoboticModuleId) is the key. So the same
                // module listed twice in one call fails on the primary key.
                cptRoboticModulesBooking++;
                // The loop writes one row per tuple, all under the same group Id.
                foreach (var item in bookings)
                {
                    // A new command is built for every row, so each insert runs and commits on its
                    // own.
                    using (SQLiteCommand cmdUpdateChip = new SQLiteCommand(@"INSERT INTO RoboticModulesBooking (Id,RoboticModuleId,Inheritance)
                            Values (@id,@roboticModuleId,@inheritance)", _connection))
                    {
                        // Every row of this call gets the counter value, which is what groups
                        // them.
                        cmdUpdateChip.Parameters.Add(new SQLiteParameter("id", cptRoboticModulesBooking));
                        // Item1 is the module, stored as its RoboticModuleName number.
                        cmdUpdateChip.Parameters.Add(new SQLiteParameter("roboticModuleId", (int)item.Item1));
                        // The BookingMode value is stored as Inheritance, and the CHECK only
                        // allows 0 or 1. So every BookingMode used here must convert to 0 or 1, or
                        // the insert fails.
                        cmdUpdateChip.Parameters.Add(new SQLiteParameter("inheritance", (int)item.Item2));
                        // A failing insert throws out of CreateNomenclatures, and with it out of
                        // BuildDatabase, before CheckNomenclatures runs.
                        cmdUpdateChip.ExecuteNonQuery();
                    }
                }

                // The group Id goes back to the caller, which passes it straight into
                // InsertNomenclature as RoboticBookingId; for example the third non-empty call
                // returns 3.
                return cptRoboticModulesBooking;
            }

            // Insert features needed in the FeaturesNeeded table and return the curent Id
            int? InsertFeaturesNeeded(List<CommonDataEnumTypes.Features>? features)
            {
                // A null or empty list stores NULL in FeaturesNeededId and uses up no Id.
                if (features == null || features.Count == 0)
                {
                    // Returning here keeps the feature group Ids without gaps, because the counter
                    // only moves for lists that have items.
                    return null;
                }

                // This works like the booking Ids: one shared Id per call. A feature repeated in
                // the same list breaks the (Id, FeatureId) key.
                cptFeatureNeeded++;
                // One FeaturesNeeded row is written per feature, all sharing the group Id.
                foreach (var item in features)
                {
                    // A new command per row, with no transaction around the loop.
                    using (SQLiteCommand cmdUpdateChip = new SQLiteCommand(@"INSERT INTO FeaturesNeeded (Id,FeatureId)
                            Values (@id,@featureId)", _connection))
                    {
                        // The shared group Id is written on every row of this call.
                        cmdUpdateChip.Parameters.Add(new SQLiteParameter("id", cptFeatureNeeded));
                        // The feature is stored as its Features enum number.
                        cmdUpdateChip.Parameters.Add(new SQLiteParameter("featureId", (int)item));
                        cmdUpdateChip.ExecuteNonQuery();
                    }
                }

                // The caller stores this value as the plan row's FeaturesNeededId.
                return cptFeatureNeeded;
            }

            // Insert a nomenclature in the DB and return the Nomenclature Id
            int InsertNomenclature(string code, CommonDataEnumTypes.RequestActionName requestActionName, CommonDataEnumTypes.WorkActionName workActionName, int step, int priority, string productPlan, int? roboticBookingId, int? featureNeededId, int? parentId)
            {
                // Plan Ids are handed out in call order, starting at 1. Child rows pass the
                // returned Id as their ParentId, so a parent must be inserted before its children.
                cptNomenclature++;
                // One insert per plan row, with all ten columns given, so no column default of the
                // table is used.
                using (SQLiteCommand cmdUpdateChip = new SQLiteCommand(
                    @"INSERT INTO Nomenclatures (Id,Code,RequestActionId,WorkActionId,Step,Priority,ProductPlan,RoboticBookingId,FeaturesNeededId,ParentId)
                            Values
                            (@id,@code,@requestActionId,@workActionId,@step,@priority,@productPlan,@roboticBookingId,@featureNeededId,@parentId)
                            ", _connection))
                {
                    // The Id comes from the counter and not from SQLite, so running this twice on
                    // the same table hits the primary key at Id 1.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("id", cptNomenclature));
                    // Child rows pass string.Empty here, so their Code is empty text and not NULL.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("code", code));
                    // The RequestAction and WorkAction values are stored as their enum numbers.
                    // They must exist in the lookup tables filled from the same enums earlier,
                    // because of the foreign keys.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("requestActionId", (int)requestActionName));
                    // Child rows pass RequestActionName.None for the request action, so they store
                    // that member's number too.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("workActionId", (int)workActionName));
                    // The header rows use Step 1 and the children use 2 or 3;
                    // CheckThatSameStepsAreLinkedToTheSameParent compares these values.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("step", step));
                    // Priority is stored as given; NomenclaturesView sorts on it after the group
                    // and Step.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("priority", priority));
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("productPlan", productPlan));
                    // A null from InsertBookings is passed through as a null parameter.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("roboticBookingId", roboticBookingId));
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("featureNeededId", featureNeededId));
                    // parentId is null for header rows and the header's returned Id for child
                    // rows.
                    cmdUpdateChip.Parameters.Add(new SQLiteParameter("parentId", parentId));
                    cmdUpdateChip.ExecuteNonQuery();
                }

                // The returned value is the Id just written, which the caller keeps when later
                // rows need it as their ParentId.
                return cptNomenclature;
            }
        }

        /// <summary>
        /// Do Some checks about the nomenclatures
        /// </summary>
        /// <exception cref="ManagedException"></exception>
        private void CheckNomenclatures()
        {
            // If the check fails, the Nomenclatures rows are emptied and construction throws. The
            // bookings and features rows already inserted are left in place.
            if (!CheckThatSameStepsAreLinkedToTheSameParent())
            {
                // An empty line is printed after the mismatch lines written by the check, before
                // the table is emptied.
                System.Console.WriteLine("");
                // Only the Nomenclatures rows are removed; the table itself and its structure
                // stay.
                DeleteTable("Nomenclatures");

                // ManagedException comes from CommonException; it is thrown after the delete, so
                // the database is left with an empty plan table.
                throw new ManagedException("Error due to Steps are identicals but have different parent in at least one nomenclatures");
            }
        }

        /// <summary>
        /// Check that the same step are linked to the same parent
        /// </summary>
        /// <returns></returns>
        private bool CheckThatSameStepsAreLinkedToTheSameParent()
        {
            // Starts false and turns true on the first matching row; the query result decides it.
            bool errorFounded = false;

            // A row comes back for every child plan row whose Step equals its parent's Step. The
            // header rows are inserted with Step 1 and their children with Step 2 or 3, so a child
            // given Step 1 is reported here.
            using (SQLiteCommand cmd = new SQLiteCommand(@"
                                    select  Child.Step, Child.WorkActionId as WaChild,Parent.WorkActionId as WaParent from nomenclatures Child, nomenclatures Parent
                                    where Child.ParentId = Parent.Id
                                    and Child.step = Parent.step
                                    ", _connection))
            {
                // The query joins Nomenclatures to itself, Child to Parent, through ParentId.
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // The loop reads every row and does not stop at the first, so all mismatched
                    // children are printed before the method returns.
                    while (reader.Read())
                    {
                        // Any one row is enough to make the check fail.
                        errorFounded = true;
                        // Each line shows the child's and the parent's WorkActionName and the Step
                        // they share.
                        System.Console.WriteLine($"Workaction child: {(CommonDataEnumTypes.WorkActionName)reader["WaChild"]} WorkAction Parent: {(CommonDataEnumTypes.WorkActionName)reader["WaParent"]} Step: {reader["step"]}");
                    }
                }
            }

            // The flag is inverted, so true means no child row shares its parent's Step.
            return !errorFounded;
        }

        /// <summary>
        /// Delete one table
        /// </summary>
        /// <param name="tableName"></param>
        private void DeleteTable(string tableName)
        {
            // The table name is wrapped in double quotes with any embedded quote doubled, so it is
            // always read as one identifier. For example, a"b becomes "a""b".
            using (SQLiteCommand cmd = new SQLiteCommand(@"delete from """ + tableName.Replace("\"", "\"\"") + @"""", _connection))
            {
                // This is a DELETE with no WHERE, so every row of the named table is removed.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the given version and the current time into the single Version row. It first
        /// tries an update and falls back to an insert.
        /// </summary>
        private void UpdateVersion(string version)
        {
            // The update has no WHERE, so it rewrites every row of Version, which keeps any
            // existing rows holding the same values.
            using (SQLiteCommand cmd = new SQLiteCommand(@"
                            update Version
                            set
                            VersionNumber=@versionNumber,
                            UpdateDate=@updateDate
                            ", _connection))
            {
                // The version text is the one passed in, which BuildDatabase gives as DB_VERSION.
                cmd.Parameters.Add(new SQLiteParameter("versionNumber", version));
                // The time is read from DalConstants.CurrentDateTime for the update; the insert
                // below reads it again.
                cmd.Parameters.Add(new SQLiteParameter("updateDate", DalConstants.CurrentDateTime));

                // When no row was updated, the table was empty, so one row is inserted. After
                // that, later builds only overwrite that single row.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    // This insert only runs on an empty table, which is the case on the first
                    // build.
                    using (SQLiteCommand cmdIns = new SQLiteCommand(@"INSERT INTO Version (VersionNumber,UpdateDate)
                            VALUES
                            (@versionNumber,@updateDate)
                            ", _connection))
                    {
                        // The same version text is written as in the update.
                        cmdIns.Parameters.Add(new SQLiteParameter("versionNumber", version));
                        // The time is read again here rather than reused from the update command.
                        cmdIns.Parameters.Add(new SQLiteParameter("updateDate", DalConstants.CurrentDateTime));
                        // ExecuteScalar runs the insert; the INSERT returns no result row, so its
                        // return value is not used.
                        cmdIns.ExecuteScalar();
                        // The return leaves the method right after the first row is written.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Close connection
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call lets Dispose run safely even if the connection was never
            // set.
            _connection?.Dispose();
        }
    }
}
