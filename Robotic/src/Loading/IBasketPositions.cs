using System.Collections.Generic;

namespace  Robotic.Loading
{
    /// <summary>
    /// Set of Basket (axis Z1) positions associated to a BasketLocation.
    /// </summary>
    public interface IBasketPositions : IDictionary<CommonDataEnumTypes.BasketLocation, IParamPosition>
    {
    }
}
