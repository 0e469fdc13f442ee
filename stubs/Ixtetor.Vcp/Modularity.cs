// Stand-in for the Ixtetor.Vcp framework: modules, the framework's module classes, and the start
// of an application from its startup module.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Modularity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixtetor.Vcp.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute(params Type[] dependedModuleTypes) : Attribute
    {
        public Type[] DependedModuleTypes { get; } = dependedModuleTypes;
    }

    public class ServiceConfigurationContext(IServiceCollection services)
    {
        public IServiceCollection Services { get; } = services;
    }

    public abstract class VcpModule
    {
        internal ServiceConfigurationContext ServiceConfigurationContext { get; set; } = null!;

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
        {
            ServiceConfigurationContext.Services.Configure(configureOptions);
        }
    }
}

namespace Ixtetor.Vcp.Domain
{
    public class VcpDddDomainModule : VcpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient(typeof(Repositories.IRepository<,>), typeof(Repositories.InMemoryRepository<,>));
        }
    }
}

namespace Ixtetor.Vcp.AI
{
    public class VcpAIModule : VcpModule;
}

namespace Ixtetor.Vcp.AI.AIManagement
{
    public class IxtetorVcpAIAIManagementModule : VcpModule;
}

namespace Ixtetor.Vcp.BlobStoring
{
    public class VcpBlobStoringModule : VcpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient(typeof(IBlobContainer<>), typeof(InMemoryBlobContainer<>));
        }
    }
}

namespace Ixtetor.Vcp.BackgroundJobs
{
    public class VcpBackgroundJobsAbstractionsModule : VcpModule;
}

namespace Ixtetor.Vcp
{
    /// <summary>
    /// An application built from a startup module: its modules and theirs, dependencies first, each
    /// with its assembly registered by convention before its own ConfigureServices runs.
    /// </summary>
    public sealed class VcpApplication : IDisposable
    {
        public ServiceProvider ServiceProvider { get; }

        private VcpApplication(ServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public static VcpApplication Create<TStartupModule>(string applicationName)
            where TStartupModule : VcpModule
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddOptions();
            services.AddDistributedMemoryCache();
            services.AddSingleton(typeof(Caching.IDistributedCache<>), typeof(Caching.DistributedCache<>));
            services.AddSingleton<IApplicationInfoAccessor>(new ApplicationInfoAccessor(applicationName));

            var context = new ServiceConfigurationContext(services);
            var registeredAssemblies = new HashSet<Assembly>();
            var moduleTypes = new List<Type>();
            AddModuleWithDependencies(typeof(TStartupModule), moduleTypes);

            foreach (var moduleType in moduleTypes)
            {
                if (registeredAssemblies.Add(moduleType.Assembly))
                {
                    AddAssemblyByConvention(services, moduleType.Assembly);
                }

                var module = (VcpModule)Activator.CreateInstance(moduleType)!;
                module.ServiceConfigurationContext = context;
                module.ConfigureServices(context);
            }

            return new VcpApplication(services.BuildServiceProvider());
        }

        public void Dispose() => ServiceProvider.Dispose();

        private static void AddModuleWithDependencies(Type moduleType, List<Type> moduleTypes)
        {
            if (moduleTypes.Contains(moduleType))
            {
                return;
            }

            foreach (var dependsOn in moduleType.GetCustomAttributes<DependsOnAttribute>())
            {
                foreach (var dependedModuleType in dependsOn.DependedModuleTypes)
                {
                    AddModuleWithDependencies(dependedModuleType, moduleTypes);
                }
            }

            moduleTypes.Add(moduleType);
        }

        private static readonly Type[] MarkerInterfaces =
        [
            typeof(ITransientDependency), typeof(IScopedDependency), typeof(ISingletonDependency),
            typeof(IHasLazyServiceProvider)
        ];

        private static void AddAssemblyByConvention(IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
            {
                ServiceLifetime lifetime;
                if (typeof(ISingletonDependency).IsAssignableFrom(type)) lifetime = ServiceLifetime.Singleton;
                else if (typeof(IScopedDependency).IsAssignableFrom(type)) lifetime = ServiceLifetime.Scoped;
                else if (typeof(ITransientDependency).IsAssignableFrom(type)) lifetime = ServiceLifetime.Transient;
                else continue;

                var serviceTypes = type.GetCustomAttribute<ExposeServicesAttribute>()?.ServiceTypes
                                   ?? type.GetInterfaces().Except(MarkerInterfaces).ToArray();
                var replaceServices = type.GetCustomAttribute<DependencyAttribute>()?.ReplaceServices == true;
                var implementationType = type;

                services.Add(ServiceDescriptor.Describe(type, provider => CreateInstance(provider, implementationType), lifetime));
                foreach (var serviceType in serviceTypes.Where(s => s != type))
                {
                    var descriptor = ServiceDescriptor.Describe(
                        serviceType, provider => provider.GetRequiredService(implementationType), lifetime);
                    if (replaceServices) services.Replace(descriptor);
                    else services.Add(descriptor);
                }
            }
        }

        private static object CreateInstance(IServiceProvider provider, Type type)
        {
            var instance = ActivatorUtilities.CreateInstance(provider, type);
            if (instance is IHasLazyServiceProvider hasLazyServiceProvider)
            {
                hasLazyServiceProvider.LazyServiceProvider = provider;
            }

            return instance;
        }
    }
}
