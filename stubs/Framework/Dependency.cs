// Replacement of the maker's framework container builder: written here from this module's callers,
// not the maker's code. It hands the registrations on to Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Infraestrutura.Dependency;

/// <summary>
/// A module's fixed set of registrations, added to the host's service collection.
/// </summary>
public class ImmutableContainerBuilder
{
    private readonly ContainerRegistration[] registrations;

    protected ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations)
        => this.registrations = [.. registrations];

    public static ContainerRegistration CreateSingleton<T>() => new(typeof(T), ServiceLifetime.Singleton);

    public static ContainerRegistration CreateTransient<T>() => new(typeof(T), ServiceLifetime.Transient);

    public void Populate(IServiceCollection services)
    {
        foreach (var registration in registrations)
        {
            registration.Populate(services);
        }
    }
}

public class ContainerRegistration
{
    private readonly Type type;
    private readonly ServiceLifetime lifetime;
    private bool withAbstractions;

    internal ContainerRegistration(Type type, ServiceLifetime lifetime)
    {
        this.type = type;
        this.lifetime = lifetime;
    }

    /// <summary>
    /// Also registers the type under its base classes and interfaces; a singleton is then the same
    /// instance under every one of them.
    /// </summary>
    public ContainerRegistration WithAbstractions()
    {
        withAbstractions = true;
        return this;
    }

    internal void Populate(IServiceCollection services)
    {
        services.Add(new ServiceDescriptor(type, type, lifetime));
        if (!withAbstractions)
        {
            return;
        }

        var abstractions = type.GetInterfaces().ToList();
        for (var baseType = type.BaseType; baseType != typeof(object) && baseType != null; baseType = baseType.BaseType)
        {
            abstractions.Add(baseType);
        }

        foreach (var abstraction in abstractions)
        {
            services.Add(lifetime == ServiceLifetime.Singleton
                ? new ServiceDescriptor(abstraction, provider => provider.GetRequiredService(type), lifetime)
                : new ServiceDescriptor(abstraction, type, lifetime));
        }
    }
}
