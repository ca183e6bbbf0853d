/*
 * Shapes for setting the loading area status with its chip ids, and for describing a feature by
 * its status, level, acknowledgeability and an optional fault reason.
 */
using CommonDataEnumTypes;
using System;
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public enum SetLoadingAreaStatus
    {
        Empty,
        NctEjected
    }

    public class NctOnLoadingArea
    {
        public SetLoadingAreaStatus status { get; set; }
        public String[] chips { get; set; }
    }


    /// <summary>
    /// Both the code and the message are strings, so error codes travel as text.
    /// </summary>
    public class ReasonFeatureInFault
    {
        public string CodeError { get; set; }
        public string MessageError { get; set; }
    }

    public class FeatureInformation
    {
        public Features Feature { get; set; }
        public FeatureStatus Status { get; set; }
        public bool Acknowledgeable { get; set; }
        public FeatureLevel Level { get; set; }
        public ReasonFeatureInFault ReasonInFault { get; set; }
    }
}
