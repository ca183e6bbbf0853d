/*
 * Keeps simulation values per class and property name in a JSON file in the simulation folder, so
 * they survive restarts. The single static instance loads the file once when it is constructed.
 * GetValue then looks up a (className, propertyName) pair, and SetValue adds or replaces one and
 * rewrites the whole file. Both methods lock the list, so lookups, changes and file writes from
 * several threads run one at a time.
 */
using CommonData.Managers.EnvironmentHelpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Simulation.Base.Persistence
{
    public class SimulationPersistent 
    {
        const string FILENAME = "SimulationPersistentValues.json";

        private string _jsonFile;

        List<SimulationPersistentValue> _list = new();

        private SimulationPersistent()
        {
            // The folder is created if it is missing before the file path is built, and then any
            // existing content is loaded.
            _jsonFile = Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolderCreateIfNotExist().FullName, FILENAME);
            ReadPersitenceFile();
        }

        public T GetValue<T>(string className, string propertyName, T defaultValue)
        {
            lock (_list)
            {
                // Names are compared with case-sensitive ordinal string equality. A missing pair
                // returns the default, and more than one match is logged and also returns the
                // default.
                var selected = _list.Where((x)=>x.ClassName.Equals(className) && x.PropertyName.Equals(propertyName));
                if (selected.Count() == 0)
                {
                    return defaultValue;
                }
                else if (selected.Count() > 1)
                {
                    Trace.TraceError($"SimulationPersitence error GetValue- {selected.Count()} values found in perstitence file for \"{className}\".\"{propertyName}\"");
                    return defaultValue;
                }

                var valueStored = selected.First();

                // Values read from the file come back as JsonElement because Value is typed
                // object, so they are deserialized to T. Values set during this run keep their
                // runtime type and are cast instead, which throws InvalidCastException if T
                // differs.
                if(valueStored.Value is JsonElement)
                {
                    return JsonSerializer.Deserialize<T>(valueStored.GetValue());
                }

                return (T)valueStored.Value;
            }
        }

        public void SetValue<T>(string className, string propertyName, T value)
        {
            lock (_list)
            {
                var selected = _list.Where((x) => x.ClassName.Equals(className) && x.PropertyName.Equals(propertyName));
                if (selected.Count() == 0)
                {
                    SimulationPersistentValue simulationPersistentValue = new()
                    {
                        ClassName = className,
                        PropertyName = propertyName,
                        Value = value
                    };
                    _list.Add(simulationPersistentValue);
                    WritePersitenceFile();
                    return ;
                }
                else if (selected.Count() > 1)
                {
                    // Duplicate entries are left as they are and nothing is written.
                    Trace.TraceError($"SimulationPersitence error SetValue- {selected.Count()} values found in perstitence file for \"{className}\".\"{propertyName}\"", value);
                    return ;
                }

                var valueStored = selected.First();
                valueStored.Value = value;
                WritePersitenceFile();
            }
        }

        private void WritePersitenceFile()
        {
            // The whole list is serialized and overwrites the file on each change.
            var json = JsonSerializer.Serialize(_list);

            File.WriteAllText(_jsonFile, json);
        }

        private void ReadPersitenceFile()
        {
            if(File.Exists(_jsonFile))
            {
                string text = File.ReadAllText(_jsonFile);
                try
                {
                    // An unreadable or malformed file is replaced in memory by an empty list, so
                    // every GetValue returns its default until a SetValue rewrites the file.
                    _list = JsonSerializer.Deserialize<List<SimulationPersistentValue>>(text);
                }
                catch(Exception)
                {
                    _list = new();
                }

            }
        }


        public static SimulationPersistent PersistentValues = new SimulationPersistent();
    }

    class SimulationPersistentValue
    {
        public string ClassName { get; set; }

        public string PropertyName { get; set; }

        public object Value { get; set; }

        public JsonElement GetValue()
        {
            return (JsonElement)Value;
        }
    }
}
