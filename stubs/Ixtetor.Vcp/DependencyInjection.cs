// Stand-in for the Ixtetor.Vcp framework: the markers and attributes of conventional registration.
using System;

namespace Ixtetor.Vcp.DependencyInjection;

public interface ITransientDependency;

public interface IScopedDependency;

public interface ISingletonDependency;

/// <summary>
/// A service that gets the provider it was resolved from after it is created, so a base class
/// can reach its services without the derived constructors passing them.
/// </summary>
public interface IHasLazyServiceProvider
{
    IServiceProvider LazyServiceProvider { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public class ExposeServicesAttribute(params Type[] serviceTypes) : Attribute
{
    public Type[] ServiceTypes { get; } = serviceTypes;
}

[AttributeUsage(AttributeTargets.Class)]
public class DependencyAttribute : Attribute
{
    public bool ReplaceServices { get; set; }
}
