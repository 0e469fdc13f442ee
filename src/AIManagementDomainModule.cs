/*
 * Declares the modules the AI management domain layer depends on and registers its
 * document-indexing background job while services are configured.
 */
using Ixtetor.Vcp.AI;
using Ixtetor.Vcp.BackgroundJobs;
using Ixtetor.Vcp.BlobStoring;
using Ixtetor.Vcp.Domain;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.AI.AIManagement;
using Ixtetor.AIManagement.BackgroundJobs;

namespace Ixtetor.AIManagement;

[DependsOn(
    typeof(VcpDddDomainModule),
    typeof(VcpAIModule),
    typeof(AIManagementDomainSharedModule),
    typeof(IxtetorVcpAIAIManagementModule),
    typeof(VcpBlobStoringModule),
    typeof(VcpBackgroundJobsAbstractionsModule)
)]
public class AIManagementDomainModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<VcpBackgroundJobOptions>(options =>
        {
            // IndexDocumentJob is the only job this module adds to the background job options.
            options.AddJob<IndexDocumentJob>();
        });
    }
}
