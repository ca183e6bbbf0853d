/*
 * Keeps the loaded simulation settings in a two-level map: decorator type name, then method name,
 * then its AlternativeMethodDescription. LoadConfiguration merges a file into the map,
 * SimulationInvoker reads it through GetSimulationReference, UpdateConfiguration switches an
 * existing entry at runtime, and GetAllLoadedSimulation copies it into a communication object. All
 * four public methods lock the same object, so these calls can overlap across threads.
 */
namespace Simulation.Base.Mapping;

using System.Collections.Generic;
using System.Diagnostics;
using CommunicationPocos;
using Interfaces;

public class SimulationAccessor : ISimulationAccessor
{
    /// <summary>
    /// This lock object guards every read and write of _dictionary.
    /// </summary>
    private readonly object _key;

    /// <summary>
    /// The outer key is a type name as given in the file, and GetSimulationReference matches it
    /// against Type.Name. The inner key is a method name.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, AlternativeMethodDescription>> _dictionary;

    public SimulationAccessor()
    {
        _key = new object();
        _dictionary = new Dictionary<string, Dictionary<string, AlternativeMethodDescription>>();
    }

    public void LoadConfiguration(ISimulationFile simulationFile)
    {
        lock(_key)
        {
            // Update simulation from the file
            foreach (var classSimu in simulationFile.SimulationConfiguredByTypeName)
            {
                // Loading adds to the current state: types from earlier files stay, and a type
                // seen again has its methods merged.
                if (_dictionary.TryGetValue(classSimu.Key, out Dictionary<string, AlternativeMethodDescription>? value) == false)
                {
                    value = new Dictionary<string, AlternativeMethodDescription>();
                    _dictionary.Add(classSimu.Key, value);
                }

                // The description objects from the file are stored as they are, so
                // UpdateConfiguration later changes those same instances.
                foreach (var alternative in classSimu.Value.AlternativesByMethodName)
                {
                    // A method name already loaded for this type takes the new value.
                    value[alternative.Key] = alternative.Value;
                }
            }
        }
    }

    /// <summary>
    /// Only the short type name is used, so decorators with the same name in different namespaces
    /// share one entry.
    /// </summary>
    public bool GetSimulationReference(Type simulationDecoratorType, string methodName, out SimulationReference? simulationReference)
    {
        lock(_key)
        {
            simulationReference = null;
            if (_dictionary.ContainsKey(simulationDecoratorType.Name) == false)
            {
                return false;
            }

            // A method missing from a known type's map returns false.
            if (_dictionary[simulationDecoratorType.Name].TryGetValue(methodName, out AlternativeMethodDescription? description) == false || description.IsEnabled == false)
            {
                return false;
            }

            // An entry that is enabled but has no CurrentAlternative still returns false.
            simulationReference = description.CurrentAlternative;
            return simulationReference != null;
        }
    }

    /// <summary>
    /// Builds a new snapshot under the lock, so callers get no live view of the map.
    /// </summary>
    public SimulationCommunicationPoco GetAllLoadedSimulation()
    {
        lock(_key)
        {
            var simulationForCommunication = new SimulationCommunicationPoco();

            foreach (var type in _dictionary)
            {
                simulationForCommunication.AddSimulatedType(type.Key, BuildSimulatedMethodsData(type.Value));
            }

            return simulationForCommunication;
        }
    }

    /// <summary>
    /// Only entries already loaded can change. An unknown type or method is traced as an error and
    /// ignored.
    /// </summary>
    public void UpdateConfiguration(string simulationDecoratorType, string methodName, bool isEnabled, SimulationReference? currentAlternative)
    {
        lock(_key)
        {
            if (_dictionary.TryGetValue(simulationDecoratorType, out Dictionary<string, AlternativeMethodDescription>? value) == false || value.TryGetValue(methodName, out AlternativeMethodDescription? alternativeMethodDescription) == false)
            {
                Trace.TraceError($"UpdateConfiguration Error: the decorator {simulationDecoratorType} does not exist in the current loaded simulation configuration (methodName={methodName}, isEnabled={isEnabled})");
                return;
            }

            alternativeMethodDescription.IsEnabled = isEnabled;
            // Setting isEnabled to true with a null alternative makes GetSimulationReference
            // return false for this method.
            alternativeMethodDescription.CurrentAlternative = currentAlternative;
        }
    }

    private static Dictionary<string, SimulatedMethodsCommunicationPoco> BuildSimulatedMethodsData(Dictionary<string, AlternativeMethodDescription> simulatedMethods)
    {
        return simulatedMethods.ToDictionary(o => o.Key, o => ConvertForCommunication(o.Value));
    }

    /// <summary>
    /// Enum values are turned into their names. A null CurrentAlternative stays null.
    /// </summary>
    private static SimulatedMethodsCommunicationPoco ConvertForCommunication(AlternativeMethodDescription value)
    {
        var simulatedMethodsCommunicationPoco = new SimulatedMethodsCommunicationPoco()
        {
            CurrentAlternative = value.CurrentAlternative?.ToString(),
            IsEnabled = value.IsEnabled,
            AvailableAlternatives = value.AvailableAlternatives.Select(o => o.ToString()).ToList(),
        };
        return simulatedMethodsCommunicationPoco;
    }
}
