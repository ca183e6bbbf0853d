/*
 * Exercises the injection container's lifetimes, decorators, collections, constructor injection,
 * error cases and disposal. The nested types are fixtures. Sim wraps another IPart. Machine offers
 * an injected and a parameterless constructor. Loop and Loop2 need each other. Res records whether
 * it was disposed. Each test builds its own container, so registrations never leak between tests.
 */
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using GalvoTro.Injection.Containers.Implementation;
using GalvoTro.Injection.Exceptions;
using Xunit;

namespace Tests.Injection;

public class InjectionContainerTests
{
    public interface IPart { string Name { get; } }
    public class Part : IPart { public string Name => "part"; }
    public class OtherPart : IPart { public string Name => "other"; }
    public class Sim : IPart
    {
        public Sim(IPart inner) => Inner = inner;
        public IPart Inner { get; }
        public string Name => "sim(" + Inner.Name + ")";
    }
    public class Machine
    {
        public Machine(IPart part, IInjectionContainer container) { Part = part; Container = container; }
        /// <summary>
        /// With Part registered, the test at ConstructorGetsDependenciesAndTheContainer expects the
        /// two-argument constructor to be used, not this one.
        /// </summary>
        public Machine() { }
        public IPart Part { get; }
        public IInjectionContainer Container { get; }
    }
    public class Loop { public Loop(Loop2 other) { } }
    public class Loop2 { public Loop2(Loop other) { } }
    public sealed class Res : IPart, IDisposable
    {
        public bool Disposed;
        public string Name => "res";
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void SingletonIsSharedAndTransientIsNew()
    {
        var c = new InjectionContainer();
        c.Register<IPart, Part>();
        c.RegisterType<Machine>(LifeTime.PerDependency);
        var parts = new IPart[8];
        // Eight parallel resolves must all get the same instance, so the singleton is created once
        // even under concurrent first use.
        Parallel.For(0, parts.Length, i => parts[i] = c.Resolve<IPart>());
        Assert.All(parts, p => Assert.Same(parts[0], p));
        Assert.NotSame(c.Resolve<Machine>(), c.Resolve<Machine>());
    }

    [Fact]
    public void DecoratorWrapsRegisteredService()
    {
        var c = new InjectionContainer();
        c.Register<IPart, Part>();
        // Sim's constructor needs an IPart, which is filled from the earlier Part registration,
        // giving "sim(part)"; the decorator itself is a singleton.
        c.RegisterDecorator<Sim, IPart>(LifeTime.Singleton);
        var part = c.Resolve<IPart>();
        Assert.Equal("sim(part)", part.Name);
        Assert.Same(part, c.Resolve<IPart>());
    }

    [Fact]
    public void ResolveAllReturnsEveryRegistrationAndResolveTheLast()
    {
        var c = new InjectionContainer();
        c.Register<IPart, Part>();
        // Adds OtherPart after Part, so ResolveAll yields both in registration order, while
        // Resolve yields the last one, OtherPart.
        c.RegisterCollection<IPart>(new[] { typeof(OtherPart) }, LifeTime.Singleton);
        Assert.Equal(new[] { "part", "other" }, c.ResolveAll<IPart>().Select(p => p.Name));
        Assert.Equal("other", c.Resolve<IPart>().Name);
    }

    [Fact]
    public void ConstructorGetsDependenciesAndTheContainer()
    {
        var c = new InjectionContainer();
        c.Register<IPart, Part>();
        var machine = c.Resolve<Machine>();
        Assert.IsType<Part>(machine.Part);
        // Resolving with a concrete type works even though OtherPart was never registered.
        Assert.IsType<OtherPart>(c.Resolve<IPart>(typeof(OtherPart)));
        Assert.Same(c, machine.Container);
    }

    [Fact]
    public void UnregisteredInterfaceAndCyclesThrow()
    {
        var c = new InjectionContainer();
        Assert.Throws<InjectionException>(() => c.Resolve<IPart>());
        // Loop needs Loop2, which needs Loop again; the message must name the cycle rather than
        // overflow the stack.
        Assert.Contains("Circular", Assert.Throws<InjectionException>(() => c.Resolve<Loop>()).Message);
    }

    [Fact]
    public void InitializerRunsOnceAndDisposeReleasesSingletons()
    {
        var c = new InjectionContainer();
        var runs = 0;
        // The initializer counts runs: two resolves of the singleton must run it once, and Dispose
        // must reach the IDisposable singleton.
        c.RegisterWithInitializer<IPart, Res>(LifeTime.Singleton, _ => runs++);
        var res = (Res)c.Resolve<IPart>();
        c.Resolve<IPart>();
        c.Dispose();
        Assert.Equal(1, runs);
        Assert.True(res.Disposed);
    }
}
