/*
 * Starts the domain module and checks what its startup registers: the mapping from
 * IndexDocumentJobArgs to IndexDocumentJob in the background job options, and services wired up by
 * convention.
 */
using Ixtetor.AIManagement.BackgroundJobs;
using Ixtetor.AIManagement.DocumentProcessing;
using Ixtetor.AIManagement.Rag;
using Ixtetor.Vcp.BackgroundJobs;
using Microsoft.Extensions.Options;

namespace Ixtetor.AIManagement.Domain.Tests;

public class ModuleStartTests
{
    [Fact]
    public void Start_registers_services_by_convention_and_knows_the_index_job()
    {
        using var app = new TestApplication();

        Assert.Equal(typeof(IndexDocumentJob), app.Get<IOptions<VcpBackgroundJobOptions>>().Value.JobTypes[typeof(IndexDocumentJobArgs)]);
        Assert.IsType<DocumentSearchService>(app.Get<IDocumentSearchService>());
        // Three document text extractors are registered under the one interface.
        Assert.Equal(3, app.Get<IEnumerable<IDocumentTextExtractor>>().Count());
        // Resolving twice from one scope returns the same collector instance.
        Assert.Same(app.Get<IRagSourceCollector>(), app.Get<IRagSourceCollector>());
    }
}
