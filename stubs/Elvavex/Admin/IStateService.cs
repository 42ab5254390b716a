// Stand-in for the CMS framework (Elvavex): state changes of content (implemented by the module's OrderService).
using Elvavex.Contents;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Services;

/// <summary>Changes the workflow state of content; the service for a type also implements IKeyService&lt;string&gt; answering to the type name.</summary>
public interface IStateService
{
    Task<bool> SaveNew(ContentBase content, IStateConfig stateConfig);
    Task<bool> SendEmails(ContentBase content, State state, string siteName);
    Task<bool> ChangeState(ContentBase content, State newState, string siteName, bool sendMails, bool saveTarget);
}
