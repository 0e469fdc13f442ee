using Ixtetor.Vcp;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.AIManagement.Domain.Tests;

/// <summary>
/// The module started the way a host starts it, with one scope to resolve services from.
/// </summary>
public sealed class TestApplication : IDisposable
{
    public const string Name = "TestHost";

    public VcpApplication Application { get; } = VcpApplication.Create<AIManagementDomainModule>(Name);

    public IServiceScope Scope { get; }

    public TestApplication()
    {
        Scope = Application.ServiceProvider.CreateScope();
    }

    public T Get<T>() where T : notnull => Scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        Scope.Dispose();
        Application.Dispose();
    }
}
