/*
 * Wraps each decorated member's real call in a delegate and hands it to an ISimulationInvoker,
 * together with (SimulationReference, delegate) alternatives, a name key and the concrete
 * decorator type. The helpers differ only in how alternatives are supplied (one to three tuples, a
 * params array, or flat reference/delegate pairs) and in how the key is built: ManageOverload for
 * methods, AsSetName for setters, AsGetName for getters. Void forms take Action and return
 * nothing, while generic forms take Func<T> and return whatever the invoker returns. The class
 * keeps no state besides the invoker and the type captured once at construction, so the helpers
 * need no call order.
 */
using System;
using CommonData.Interfaces;
using CommunicationPocos;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base.Mapping;
using System.Runtime.CompilerServices;

namespace Simulation.Base;

/// <summary>
/// Base for decorators that route each member through the invoker, which picks the real call or a
/// configured alternative by type and member name. The named forms of SimulateMethod come from
/// SimulationDecoratorNamedBase.
/// </summary>
public abstract class SimulationDecoratorBase : SimulationDecoratorNamedBase, ISimulationDecorator
{
    /// <summary>
    /// Kept here as well as passed to the base constructor, so every helper in this class calls the
    /// same invoker instance as the base's named forms.
    /// </summary>
    private readonly ISimulationInvoker _invoker;
    /// <summary>
    /// Fixed for the object's lifetime and passed as the second argument of every invocation, next
    /// to the name key.
    /// </summary>
    private readonly Type _currentType;

    /// <summary>
    /// Derived decorators forward their invoker here; nothing else is needed before the helpers can
    /// be used.
    /// </summary>
    protected SimulationDecoratorBase( ISimulationInvoker invoker) : base(invoker)
    {
        _invoker = invoker;
        // Taken from the runtime type, so the lookup key is the concrete decorator class, not this
        // base.
        _currentType = GetType();
    }

    #region SimulateMethod

    /// <summary>
    /// CallerMemberName fills the method name, so callers must not pass it; the overload value
    /// keeps same-named methods apart in the configuration.
    /// </summary>
    protected void SimulateMethod(Action actionToInvoke, 
        (SimulationReference availableAlternatives, Action action) alternativeAction,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // Arguments reach the invoker in a fixed order: key, type, real delegate, then
        // alternatives in the order given. For example, inside a method Start(), calling
        // SimulateMethod(() => inner.Start(), (refA, () => {})) passes "Start" and a null overload
        // to ManageOverload.
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            actionToInvoke,
            alternativeAction);
    }

    /// <summary>
    /// The two tuples are forwarded as separate arguments, not packed into an array here.
    /// </summary>
    protected void SimulateMethod(Action actionToInvoke, 
        (SimulationReference availableAlternatives, Action action) alternativeAction1,
        (SimulationReference availableAlternatives, Action action) alternativeAction2,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            actionToInvoke,
            alternativeAction1,
            alternativeAction2);
    }

    /// <summary>
    /// For more than three alternatives, use the params form, which needs the name passed
    /// explicitly.
    /// </summary>
    protected void SimulateMethod(Action actionToInvoke, 
        (SimulationReference availableAlternatives, Action action) alternativeAction1,
        (SimulationReference availableAlternatives, Action action) alternativeAction2,
        (SimulationReference availableAlternatives, Action action) alternativeAction3,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            actionToInvoke,
            alternativeAction1,
            alternativeAction2,
            alternativeAction3);
    }

    /// <summary>
    /// Here the name is explicit because a params array cannot be followed by the caller-name
    /// argument.
    /// </summary>
    protected void SimulateMethod(Action actionToInvoke,
        string methodName,
        OverloadDistinction? overload,
        params (SimulationReference availableAlternatives, Action action)[] otherActions)
    {
        // With no alternatives given, otherActions is an empty array, so the invoker receives only
        // the real action. Passing nameof(Member) as methodName keeps the key the same as the one
        // the CallerMemberName forms would build.
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            actionToInvoke,
            otherActions);
    }

    /// <summary>
    /// Flat form: each reference is followed by its action.
    /// </summary>
    protected void SimulateMethod(Action actionToInvoke,
        SimulationReference availableAlternative1, Action alternativeAction1,
        SimulationReference availableAlternative2, Action alternativeAction2,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // Each pair is packed into a tuple in argument order, so this call reaches the invoker in
        // the same shape as the two-tuple form.
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            actionToInvoke,
            (availableAlternative1, alternativeAction1),
            (availableAlternative2, alternativeAction2));
    }

    /// <summary>
    /// Setter keys go through AsSetName, so a property's setter and getter are configured
    /// separately.
    /// </summary>
    protected void SimulateSetProperty(Action actionToInvoke,
        (SimulationReference availableAlternatives, Action action) alternativeAction1,
        [CallerMemberName] string methodName = "")
    {
        // Inside a set accessor, CallerMemberName yields the plain property name, e.g. "Speed".
        // Property forms take no OverloadDistinction, so the key depends only on that name.
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsSetName(methodName),
            _currentType,
            actionToInvoke,
            alternativeAction1);
    }

    protected void SimulateSetProperty(Action actionToInvoke,
        (SimulationReference availableAlternatives, Action action) alternativeAction1,
        (SimulationReference availableAlternatives, Action action) alternativeAction2,
        [CallerMemberName] string methodName = "")
    {
        // Same key rule as the one-alternative setter; only the number of tuples forwarded
        // differs.
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsSetName(methodName),
            _currentType,
            actionToInvoke,
            alternativeAction1,
            alternativeAction2);
    }

    protected void SimulateSetProperty(Action actionToInvoke,
        (SimulationReference availableAlternatives, Action action) alternativeAction1,
        (SimulationReference availableAlternatives, Action action) alternativeAction2,
        (SimulationReference availableAlternatives, Action action) alternativeAction3,
        [CallerMemberName] string methodName = "")
    {
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsSetName(methodName),
            _currentType,
            actionToInvoke,
            alternativeAction1,
            alternativeAction2,
            alternativeAction3);
    }

    /// <summary>
    /// The explicit name still goes through AsSetName, so give the plain property name that
    /// CallerMemberName would supply, not an already converted key.
    /// </summary>
    protected void SimulateSetProperty(Action actionToInvoke,
        string methodName,
        params (SimulationReference availableAlternatives, Action action)[] otherActions)
    {
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsSetName(methodName),
            _currentType,
            actionToInvoke,
            otherActions);
    }
    #endregion
    #region SimulateMethod

    /// <summary>
    /// Returns exactly what InvokeWithSimulation returns; this class neither inspects nor caches
    /// the value.
    /// </summary>
    protected T SimulateMethod<T>(Func<T> functionToInvoke, (SimulationReference availableAlternatives, Func<T> action) alternativeFunction,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            alternativeFunction);
    }

    protected T SimulateMethod<T>(Func<T> functionToInvoke, 
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction1,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction2,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // Alternatives are forwarded in the order written, the same as in the void two-tuple form.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            alternativeFunction1,
            alternativeFunction2);
    }

    protected T SimulateMethod<T>(Func<T> functionToInvoke, 
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction1,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction2,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction3,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // For more than three alternatives, use the params form with an explicit name.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            alternativeFunction1,
            alternativeFunction2,
            alternativeFunction3);
    }

    /// <summary>
    /// Flat forms: each reference is followed by its function.
    /// </summary>
    protected T SimulateMethod<T>(Func<T> functionToInvoke,
        SimulationReference availableAlternative, Func<T> alternativeFunction,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // The single pair is wrapped into one tuple, so this call reaches the invoker like the
        // one-tuple form.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            (availableAlternative, alternativeFunction));
    }

    protected T SimulateMethod<T>(Func<T> functionToInvoke,
        SimulationReference availableAlternative1, Func<T> alternativeFunction1,
        SimulationReference availableAlternative2, Func<T> alternativeFunction2,
        SimulationReference availableAlternative3, Func<T> alternativeFunction3,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        // The three pairs become three tuples in argument order: first reference with first
        // function, and so on.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            (availableAlternative1, alternativeFunction1),
            (availableAlternative2, alternativeFunction2),
            (availableAlternative3, alternativeFunction3));
    }

    /// <summary>
    /// Unlike the other method forms this one also takes p, which it ignores; the key honours the
    /// overload like the other method forms.
    /// </summary>
    protected T SimulateMethod<T>(object p, Func<T> functionToInvoke,
        string methodName,
        OverloadDistinction? overload,
        params (SimulationReference availableAlternatives, Func<T> action)[] alternativesFunctions)
    {
        // The caller's array is forwarded directly, including a zero-length one when no
        // alternatives are passed; p plays no part in the key or the call.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            functionToInvoke,
            alternativesFunctions);
    }

    /// <summary>
    /// Getter keys go through AsGetName; the name filled in is the property's name.
    /// </summary>
    protected T SimulateGetProperty<T>(Func<T> functionToInvoke,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction,
        [CallerMemberName] string methodName = "")
    {
        // A getter alternative for "Speed" and a setter alternative for "Speed" are separate
        // entries, because one key comes from AsGetName and the other from AsSetName.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsGetName(methodName),
            _currentType,
            functionToInvoke,
            alternativeFunction);
    }

    protected T SimulateGetProperty<T>(Func<T> functionToInvoke,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction1,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction2,
        [CallerMemberName] string methodName = "")
    {
        // The name key is built the same way as in the one-alternative getter; only the number of
        // tuples forwarded differs.
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsGetName(methodName),
            _currentType,
            functionToInvoke,
            alternativeFunction1,
            alternativeFunction2);
    }

    protected T SimulateGetProperty<T>(Func<T> functionToInvoke,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction1,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction2,
        (SimulationReference availableAlternatives, Func<T> action) alternativeFunction3,
        [CallerMemberName] string methodName = "")
    {
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsGetName(methodName),
            _currentType,
            functionToInvoke,
            alternativeFunction1,
            alternativeFunction2,
            alternativeFunction3);
    }

    /// <summary>
    /// Give the plain property name here; AsGetName converts it the same way as in the
    /// CallerMemberName forms.
    /// </summary>
    protected T SimulateGetProperty<T>(Func<T> functionToInvoke,
        string methodName,
        params (SimulationReference availableAlternatives, Func<T> action)[] alternativesFunctions)
    {
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.AsGetName(methodName),
            _currentType,
            functionToInvoke,
            alternativesFunctions);
    }
    #endregion

    public override string ToString()
    {
        // Uses the runtime type, the same one captured in _currentType. For example, a derived
        // class FooDecorator prints "Decorator FooDecorator".
        return "Decorator " + GetType().Name;
    }
}
