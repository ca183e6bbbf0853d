/*
 * Defines a manager that loads parameters from a file, looks them up by name and keyword, and
 * converts parameter lists to bytes or a hash key.
 */
using System.Collections.Generic;
using System.IO;

namespace Parameters.Interface;

public interface IParametersManager
{
    int ParametersCount { get; }

    void Load(FileInfo fileName);

    bool AreLoadedParametersCorrupted();

    IParameter? GetParameter(string parameterName);

    int SetParameter(IParameter parameter);
    
    void Update();

    (List<IParameter>? parameterList, string errorCode) ParseJsonData(byte[] bytes);

    string ComputeHashKey(List<IParameter> parameterList);

    byte[] GetSerializedParameters(List<IParameter> parameterList);

    List<IParameter> GetParametersList(string keyword);

    /// <summary>
    /// Unlike GetParametersList, this result is nullable, so callers must handle a null list.
    /// </summary>
    List<IParameter>? GetAdjustableParametersList(string keyword);

    bool IsAdjustableParametersAllAdjusted();
}
