using System;

namespace IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager
{
    /// <summary>
    /// The parts of the product a licence makes active. No flag (0) means no restriction: every
    /// part is active.
    /// </summary>
    [Flags]
    public enum IntegrationManagerLight
    {
        None = 0,
        Nothing = None,
        Undefined = None,
        Monitor = 1,
        Integration = 2,
        Connectivity = 4,
        Messaging = 8,
        RepositoryIntegration = 16,
        RepositoryItem = 32,
        ServiceManager = 64,
        ArticleManager = 128,
        IntegrationManager = 256,
        BizTalkAdapterConfiguration = 512,
        CommunicationPath = 1024,
        InterchangePagesNumWidgetMiles = 2048,
        ActivePart_to_Control_Access = 4096
    }
}
