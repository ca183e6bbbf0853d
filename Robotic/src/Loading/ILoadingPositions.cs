namespace Robotic.Loading
{
    /// <summary>
    /// Interface for reading and writing parameters in the Loading positions section 
    /// </summary>
    public interface ILoadingPositions
    {
        /// <summary>
        /// Interface allowing to read and write the Fork positions 
        /// </summary>
        IForkPositions Fork { get; }

        /// <summary>
        /// Interface allowing to read and write the Basket positions 
        /// </summary>
        IBasketPositions Basket {  get; }

        /// <summary>
        /// Interface allowing to read and write the Lift positions 
        /// </summary>
        ILiftPositions Lift {  get; }

        /// <summary>
        /// Load parameters into xml file in local 
        /// </summary>
        void LoadParameters();

    }

    /// <summary>
    /// State of the Parameter position
    /// </summary>
    public interface IParamPosition
    {
        /// <summary>
        /// Current position held by this parameter.
        /// </summary>
        float Value { get; set; }
        /// <summary>
        /// When false, the position is not meant to be changed.
        /// </summary>
        bool Adjustable { get; }
        /// <summary>
        /// Stores value as the new parameter value.
        /// </summary>
        void SaveParam(float value);
        /// <summary>
        /// Optional hook, null when no other parameter follows this one.
        /// </summary>
        Action? UpdateAssociatedParameters { get; }
    }
}
