using Ixtetor.Vcp.AspNetCore.ExceptionHandling;
using Ixtetor.Vcp.Modularity;

namespace Ixtetor.AIManagement;

public class AIManagementDomainSharedModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The "AIManagement:..." error codes are shown to users in the texts of this resource.
        Configure<VcpExceptionLocalizationOptions>(options =>
        {
            options.MapCodeNamespace(
                "AIManagement",
                typeof(AIManagementDomainSharedModule).Assembly,
                "Ixtetor.AIManagement.Localization.AIManagement.en.json");
        });
    }
}
