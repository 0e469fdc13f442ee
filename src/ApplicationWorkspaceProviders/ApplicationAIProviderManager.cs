/*
 * Creates or updates the stored record of which AI, embedder and vector store provider names an
 * application supports, finding the record by application name. If no record exists a new one is
 * inserted; otherwise the main provider list is always replaced and the other two lists change
 * only when new arrays are given. Either way the change is saved straight away.
 */
using System;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories;
using Ixtetor.Vcp.Domain.Services;

namespace Ixtetor.AIManagement.ApplicationWorkspaceProviders;

public class ApplicationAIProviderManager : DomainService
{
    protected IRepository<ApplicationAIProvider, Guid> ApplicationAIProviderRepository { get; }

    public ApplicationAIProviderManager(
        IRepository<ApplicationAIProvider, Guid> applicationAIProviderRepository)
    {
        ApplicationAIProviderRepository = applicationAIProviderRepository;
    }

    public async Task UpdateProvidersAsync(
        string applicationName,
        string[] supportedProviders,
        string[] supportedEmbedderProviders = null,
        string[] supportedVectorStoreProviders = null)
    {
        // The record is matched on ApplicationName alone, so each application name is expected to
        // map to at most one record.
        var applicationAIProvider = await ApplicationAIProviderRepository.FindAsync(x => x.ApplicationName == applicationName);

        if (applicationAIProvider == null)
        {
            await ApplicationAIProviderRepository.InsertAsync(
                new ApplicationAIProvider(applicationName, supportedProviders, supportedEmbedderProviders, supportedVectorStoreProviders),
                autoSave: true
            );
        }
        else
        {
            // SetProviders turns null into an empty array, so passing null here clears the main
            // list rather than keeping it.
            applicationAIProvider.SetProviders(supportedProviders);
            
            // On this update path null means "keep the current list", unlike the insert path where
            // null becomes an empty array; to clear a list, pass an empty array.
            if (supportedEmbedderProviders is not null)
                applicationAIProvider.SetEmbedderProviders(supportedEmbedderProviders);

            if (supportedVectorStoreProviders is not null)
                applicationAIProvider.SetVectorStoreProviders(supportedVectorStoreProviders);

            await ApplicationAIProviderRepository.UpdateAsync(applicationAIProvider, autoSave: true);
        }
    }



}
