using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Parameters.Interface;
using Parameters.Manager;
using System.Text.Json;
using System.Security.Cryptography;

namespace Parameters
{
    /// <summary>
    /// Access to _parameters is guarded by _lockParameters in Load, GetParameter, SetParameter,
    /// Update and the query methods.
    /// </summary>
    [UsedImplicitly(ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature)]
    public class ParametersManager : IParametersManager
    {
        #region Data member
        
        /// <summary>
        /// A collection of  parameters
        /// </summary>
        private Dictionary<string, IParameter> _parameters = new Dictionary<string, IParameter>();

        internal readonly object _lockParameters = new object();
        
        /// <summary>
        /// A parameter json file
        /// </summary>
        private FileInfo _file = null;

        private bool _loadedParametersCorrupted = false;

        #endregion Data member

        #region Property

        /// <summary>
        /// Total number of the parameters
        /// </summary>
        public int ParametersCount
        {
            get { return _parameters.Count; }
        }
        #endregion Property

        #region Method

        /// <summary>
        /// Load parameters into the manager
        /// </summary>
        /// <param name="fileName"> A json file containing all parameters</param>
        /// 
        public void Load(FileInfo fileName)
        {
            lock (_lockParameters)
            {
                // Clearing happens before any check, so a missing, empty or unparsable file still
                // wipes the previously loaded parameters.
                _parameters.Clear();

                // A missing file leaves the set empty, clears _file and leaves the corruption flag
                // from the previous load in place.
                if (!File.Exists(fileName.FullName)) { _file = null; return; }
                _file = new FileInfo(fileName.FullName);

                byte[] bytes = File.ReadAllBytes(fileName.FullName);
                if (bytes.Length== 0) { _loadedParametersCorrupted = true; return; }
                (List<IParameter>? ParameterList, string Key) result = ParseJsonData(bytes);
                // Null here means the JSON could not be parsed; the manager stays empty and the
                // set is flagged as corrupted.
                if (result.ParameterList == null) { _loadedParametersCorrupted = true; return; }

                foreach (var Parameter in result.ParameterList)
                {
                    // Add throws on a duplicate name, leaving the set partly filled and the
                    // corruption flag unchanged.
                    _parameters.Add(Parameter.Name, Parameter);
                }
                // The stored key is compared with a SHA-256 of the re-serialized list, so any
                // change to a value or to list order makes this true; an empty or missing key in
                // the file also counts as corrupted.
                _loadedParametersCorrupted = (result.Key != ComputeHashKey(_parameters.Values.ToList()));
            }            
        }

        /// <summary>
        /// Check if the loaded parameter set is corrupted or not
        /// 
        /// note: hash key will be calculated from the loaded parameter set and compare to the present key in the file.
        ///     the result will be stored in a private field
        ///     by calling this function, it will return the result
        /// </summary>
        public bool AreLoadedParametersCorrupted()
        {
            return _loadedParametersCorrupted;
        }

        /// <summary>
        /// Get a parameter by name
        /// </summary>
        /// <param name="parameterName"> name of the parameter</param>
        /// <returns> A specific parameter from the loaded parameter list</returns>
        public IParameter GetParameter(string parameterName)
        {
            lock (_lockParameters)
            {
                if (_parameters.ContainsKey(parameterName)) return _parameters[parameterName];

                // A missing name is reported as ArgumentOutOfRangeException rather than
                // KeyNotFoundException.
                throw new ArgumentOutOfRangeException($"{parameterName} not found!");
            }
        }

        /// <summary>
        /// Add or replace a parameter
        /// </summary>
        /// <param name="parameter"> A specific parameter from the loaded parameter list</param>
        /// <returns> return 0; if parameter's name exists it will override the original one in the loaded parameter list</returns>
        public int SetParameter(IParameter parameter)
        {
            lock (_lockParameters)
            {
                // A parameter with an existing name replaces the stored one; the return value is
                // always 0.
                if (_parameters.ContainsKey(parameter.Name))
                {
                    _parameters[parameter.Name] = parameter;
                    return 0; // no error
                }

                _parameters.Add(parameter.Name, parameter);
            }
            
            return 0; // no error
        }

        /// <summary>
        /// Update parameter set to a file.
        /// </summary>
        public void Update()
        {
            lock (_lockParameters)
            {
                // Update only overwrites a file that Load found; it never creates one.
                if(_file == null || !File.Exists(_file.FullName)) 
                    throw new FileNotFoundException($"{_file} not found!");

                // The key written here is hashed over the same list order that Load later rebuilds
                // from the file, which is what makes a freshly saved file check as uncorrupted.
                byte[] bytes = GetSerializedParameters(_parameters.Values.ToList());

                File.WriteAllBytes(_file.FullName, bytes);
                // Reloading from disk re-reads the written file so the corruption flag is
                // recomputed against the new key; the lock is re-entrant, so the nested lock in
                // Load does not block.
                Load(_file);
            }
        }
        
        /// <summary>
        /// Parse Json data
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns> a List of IParameter</returns>
        public (List<IParameter>? parameterList, string errorCode) ParseJsonData(byte[] bytes)
        {
            List<IParameter> ParameterList = new List<IParameter>();
            try
            {
                JsonParametersStruct jsonParametersStruct = System.Text.Json.JsonSerializer.Deserialize<JsonParametersStruct>(bytes);
                
                foreach (var Parameter in jsonParametersStruct.Parameters)
                {
                    ParameterList.Add(Parameter);
                }
                return (ParameterList, jsonParametersStruct.Key);
            }
            catch
            {
                // Any parse or shape failure, including a missing "Parameters" array, is reported
                // as a null list with an empty key.
                return (null, String.Empty);
            } 
        }

        /// <summary>
        /// ComputeHashKey
        /// </summary>
        /// <param name="parameterList"></param>
        /// <returns> hash key in string format</returns>
        public string ComputeHashKey(List<IParameter> parameterList)
        {
            SHA256 sha256 = SHA256.Create();
            byte[] bytesParameterList = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(parameterList);
            // Produces 64 uppercase hex characters (32 bytes, dashes removed); the hash covers the
            // serialized parameter list only, not the key itself.
            return BitConverter.ToString(sha256.ComputeHash(bytesParameterList)).Replace("-", "");
        }

        /// <summary>
        /// Return serialized parameters
        /// </summary>
        /// <param name="parameterList"></param>
        /// <returns> bytes</returns>
        public byte[] GetSerializedParameters(List<IParameter> parameterList)
        {
            JsonParametersStruct jsonParametersStruct = new JsonParametersStruct();
            jsonParametersStruct.Key = ComputeHashKey(parameterList);
            
            jsonParametersStruct.Parameters = new List<Parameter>();
            foreach (var par in parameterList)
            {
                // The cast throws InvalidCastException if a caller stored an IParameter that is
                // not a Parameter.
                jsonParametersStruct.Parameters.Add((Parameter)par);
            }
                          
            return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(jsonParametersStruct,
                new JsonSerializerOptions()
                {
                    WriteIndented = true
                });
        }

        /// <summary>
        /// Returns a list of parameters whose name contains the keyword
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns>List of Parameters</returns>
        public List<IParameter> GetParametersList(string keyword)
        {
            // Reads the dictionary under the lock.
            lock (_lockParameters)
            {
                return _parameters.Where((KeyValuePair<string, IParameter> a) => a.Key.Contains(keyword)).
                    Select<KeyValuePair<string, IParameter>, Interface.IParameter>(delegate (KeyValuePair<string, IParameter> z) { return z.Value; }).ToList<Interface.IParameter>();
            }
        }

        /// <summary>
        /// Returns a list of adjustable parameters whose name contains the keyword
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns>List of Parameters</returns>
        public List<IParameter> GetAdjustableParametersList(string keyword)
        {
            // Kind is filtered before the name match; the match is case-sensitive and an empty
            // keyword matches every name.
            lock (_lockParameters)
            {
                return _parameters.Where((KeyValuePair<string, IParameter> s) => s.Value.Kind == ParameterKind.Adjustable).Where((KeyValuePair<string, IParameter> a) => a.Key.Contains(keyword)).  Select<KeyValuePair<string, IParameter>, Interface.IParameter>(delegate (KeyValuePair<string, IParameter> z) { return z.Value; }).ToList<Interface.IParameter>();
            }
        }

        /// <summary>
        /// Convert parameter to JSON format
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>Json in string</returns>
        public static string GetJsonFrom(Parameter parameter)
        {
            return System.Text.Json.JsonSerializer.Serialize(parameter);
        }

        /// <summary>
        /// Convert Parameter from Json string
        /// </summary>
        /// <param name="json"></param>
        /// <returns> Parameter</returns>
        public static Parameter GetParameterFrom(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Parameter>(json);
        }


        /// <summary>
        /// Check if all ADJUSTABLE parameters get Adjusted
        /// </summary>
        /// <returns></returns>
        public bool IsAdjustableParametersAllAdjusted()
        {
            // Ignore Manufacturing Test/Adjust Parameter
            lock (_lockParameters)
            {
                bool bAllAdjusted = _parameters.Where(a => 
                a.Value.Kind == ParameterKind.Adjustable &&
                !a.Key.Contains("Manufacturing")).All(v => v.Value.IsAdjusted);

                return bAllAdjusted;
            }
        }
        #endregion Method
    }
}
