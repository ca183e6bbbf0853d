/*
 * Subclasses list behaviour types through Add in their override. GetOrderedBehaviours runs that
 * override and returns the types in the order they were added.
 */
using ErrorManager.Core.Data;
using ErrorManager.Core.Registering;
using System;
using System.Collections.Generic;

namespace ErrorManager.Strategies.Strategies
{
    internal abstract class ErrorStrategyBase : IErrorStrategyRegistration
    {
        /// <summary>
        /// Filled only by the override when GetOrderedBehaviours runs; callers get this list
        /// itself, not a copy.
        /// </summary>
        private readonly List<Type> _orderedErrorBehaviours = new List<Type>();

        protected abstract void AddOrderedBehaviour();

        public IList<Type> GetOrderedBehaviours()
        {
            AddOrderedBehaviour();
            return _orderedErrorBehaviours;
        }

        protected void Add<T>() where T : class, IErrorBehaviour
        {
            _orderedErrorBehaviours.Add(typeof(T));
        }
    }
}
