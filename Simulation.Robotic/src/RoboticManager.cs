/*
 * Runs robotic calls passed as expression trees. Before each call it finds the module that owns
 * the called method, lets that module check its status against the method, and then compiles and
 * runs the call. Failures go through HandleException, which puts the module in fault unless the
 * error is a status refusal, and which rethrows on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CommonException;
using CommonException.Data;
using Robotic;
using Robotic.RoboticCommand;

namespace Simulation.Robotic;

public static class RoboticManager
{
    /// <summary>
    /// Execute robotic command and verify status before execution.
    /// </summary>
    /// <exception cref="ManagedException"></exception>
    public static T Execute<T>(Expression<Func<T>> function)
    {
        // Resolved outside the try block, so errors while finding the module or checking its
        // status reach the caller without marking the module in fault.
        IModuleBase? module = CheckStatus(function);
        try
        {
            T? traceExpr = function.Compile().Invoke();

            // A null result is treated as a failure with an empty message, so it also puts the
            // module in fault.
            if (traceExpr == null)
            {
                throw new ManagedException(string.Empty);
            }
            // A command that finished with an error has its stored exception rethrown here, so it
            // passes through the same fault handling.
            if (typeof(T) == typeof(IRoboticCmd))
            {
                IRoboticCmd cmd = (IRoboticCmd)(object)traceExpr;
                if (cmd.IsTerminatedWithError)
                {
                    throw cmd.Exception;
                }
            }

            return traceExpr;
        }
        catch (Exception ex)
        {
            HandleException(module, ex);
            throw;
        }
    }

    /// <summary>
    /// Execute robotic procedure and verify status before execution.
    /// Note that it catches exception.
    /// </summary>
    public static void Execute(Expression<Action> proc)
    {
        IModuleBase? module = CheckStatus(proc);
        try
        {
            proc.Compile().Invoke();
        }
        catch (Exception ex)
        {
            // HandleException throws on every path, so the exception still reaches the caller
            // after the module is marked in fault.
            HandleException(module, ex);
        }
    }

    /// <summary>
    /// Check module status. If module is in fault, do not execute robotic command.
    /// </summary>
    /// <param name="action"></param>
    private static IModuleBase? CheckStatus(Expression<Action> action)
    {
        // The body must be a direct method call; any other expression shape fails this cast with
        // InvalidCastException.
        return CheckStatus((MethodCallExpression)action.Body);
    }

    /// <summary>
    /// Check module status. If module is in fault, do not execute robotic command.
    /// </summary>
    /// <param name="function"></param>
    private static IModuleBase? CheckStatus<T>(Expression<Func<T>> function)
    {
        return CheckStatus((MethodCallExpression)function.Body);
    }

    /// <summary>
    /// Get module instance and call CheckStatus.
    /// </summary>
    private static IModuleBase? CheckStatus(MethodCallExpression methodCallExpression)
    {
        // Compiles and runs only the call's target expression to get the instance; if that
        // instance is not a module, the target is evaluated a second time below.
        Delegate methodLambda = Expression.Lambda(methodCallExpression.Object).Compile();
        IModuleBase? module = methodLambda.DynamicInvoke() as IModuleBase;

        System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static |
                          System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        IEnumerable<Type> argsType = methodCallExpression.Method.GetParameters().Select(p => p.ParameterType);

        // Picks the method on the module's runtime type that has the same name and parameter count
        // and whose parameter types match pairwise, where assignment in either direction counts as
        // a match. First throws if no method matches.
        System.Reflection.MethodInfo? methodInfo = module?.GetType().GetMethods(bindingFlags)
            .Where(m => m.Name == methodCallExpression.Method.Name && m.GetParameters().Length == argsType.Count())
            .ToList()
            .First(m => m.GetParameters().Select(p => p.ParameterType).ToList().SequenceEqual(argsType, new TypeEqualityComparer()));

        module?.CheckStatus(methodInfo);
        if (module == null)
        {
            // A submodule target yields its parent module for fault handling, but that module gets
            // no status check.
            module = (methodLambda.DynamicInvoke() as ISubModule)?.Module;
        }

        return module;
    }

    private static void HandleException(IModuleBase? moduleBase, Exception ex)
    {
        try
        {
            // Rethrowing inside a local try lets the catch clauses sort the exception by type.
            throw ex;
        }
        catch (ManagedException managedEx)
        {
            ErrorCodes errorCode = managedEx.Code;
            // Status refusals pass through unchanged and leave the module status alone; any other
            // managed error puts the module in fault.
            if (errorCode == ErrorCodes.ForbiddenStatus
                || errorCode == ErrorCodes.MissingRequiredStatus
                || errorCode == ErrorCodes.NotAuthorizedStatus)
            {
                throw managedEx;
            }

            moduleBase?.ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.InFault);
            moduleBase?.SetFeaturesInFault(managedEx);

            throw managedEx;
        }
        catch (AggregateException aggregateException)
        {
            moduleBase?.ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.InFault);
            // Non-managed exceptions are recorded on the module as a ManagedException holding only
            // their message, while the original exception is rethrown.
            moduleBase?.SetFeaturesInFault(new ManagedException(aggregateException.Message));

            throw;
        }
        catch (Exception iex)
        {
            moduleBase?.ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.InFault);
            moduleBase?.SetFeaturesInFault(new ManagedException(iex.Message));

            throw;
        }
    }
}
