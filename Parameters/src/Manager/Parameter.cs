using System;
using System.Text.Json;
using CommonData.EnumTypes;
using JetBrains.Annotations;
using Parameters.Interface;
using Newtonsoft.Json;

namespace Parameters.Manager
{
    
    /// <summary>
    /// Parameter class which represents a parameter in the defined parameter list
    /// </summary>
    [UsedImplicitly(ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature)]
    public class Parameter : IParameter
    {
        #region Data member
        private string _name;
        private ParameterKind _parameterKind;
        private bool _isValidated;
        private Unit _unit;
        private string _comments;
        private Object _value;
        #endregion

        #region Method
        public int CompareTo(IParameter comparePart)
        {
            // A null value means that this object is greater.
            if (comparePart == null)
                return 1;

            else
                return this.Name.CompareTo(comparePart.Name);
        }

        /// <summary>
        /// Equality and ordering use only Name, so two parameters with different values still
        /// compare equal.
        /// </summary>
        public bool Equals(IParameter other)
        {
            if (other == null)
                return false;

            return (this.Name.Equals(other.Name));
        }
        #endregion Method
        
        #region Property
        /// <summary>
        /// Parameter Name
        /// </summary>
        [JsonProperty(Order = 1)]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Adjustable / non-adjustable
        /// </summary>
        public ParameterKind Kind
        {
            get => _parameterKind;
            set => _parameterKind = value;
        }

        /// <summary>
        /// Will be removed... use IsAdjusted
        /// </summary>
        [Obsolete]
        public bool IsValidated
        {
            // The getter is internal, so a serializer sees only IsAdjusted from outside the
            // assembly while IsValidated is write-only.
            internal get => _isValidated;
            set => _isValidated = value;
        }

        /// <summary>
        /// Check if the parameter has been adjusted or not
        /// </summary>
        public bool IsAdjusted
        {
            // IsAdjusted is a pass-through to the obsolete IsValidated field, so both names read
            // and write the same flag.
            get => IsValidated;
            set => IsValidated = value;
        }

        /// <summary>
        /// Parameter Unit
        /// </summary>
        public Unit Unit
        {
            get => _unit;
            set => _unit = value;
        }

        /// <summary>
        /// Comments / Description
        /// </summary>
        public string Comments
        {
            get => _comments;
            set => _comments = value;
        }

        /// <summary>
        /// Parameter Value
        /// </summary>
        public object Value
        {
            get => _value;
            set => _value = value;
        }
        
        #endregion Property

        /// <summary>
        /// The cast throws unless Value came from System.Text.Json deserialization, which stores
        /// object-typed values as JsonElement.
        /// </summary>
        public JsonElement GetValue()
        {
            return (JsonElement) _value;
        }
    }
}
