/*
 * Groups the fork, basket and lift position maps for the loading module behind one object that
 * shares one parameter manager. The constructor creates all three, but their positions stay empty
 * until LoadParameters loads fork, then basket, then lift. An exception from one stops the ones
 * after it.
 */
using Parameters.Interface;

namespace Robotic
{
    namespace Loading
    {
        /// <summary>
        /// Group of loading module positions
        /// </summary>
        public class LoadingPositions : ILoadingPositions
        {
            /// <summary>
            /// The same manager is handed to all three position groups.
            /// </summary>
            private IParametersManager _parametersManager;

            /// <summary>
            /// These are read-only after construction, so LoadParameters refills the same instances
            /// instead of replacing them.
            /// </summary>
            public IForkPositions Fork { get; }

            public IBasketPositions Basket { get; }

            public ILiftPositions Lift { get; }

            /// <summary>
            /// Loading module positions 
            /// </summary>
            public LoadingPositions(IParametersManager parametersManager)
            {
                _parametersManager = parametersManager;
                // This only builds the objects; nothing is read from the parameter store until
                // LoadParameters.
                Fork = new ForkPositions(_parametersManager);
                Basket = new BasketPositions(_parametersManager);
                Lift = new LiftPositions(_parametersManager);
            }

            /// <summary>
            /// Load module positions parameters 
            /// </summary>
            public void LoadParameters()
            {
                (Fork as ForkPositions).LoadParameters();
                (Basket as BasketPositions).LoadParameters();
                (Lift as LiftPositions).LoadParameters();
            }
        }
    }
}
