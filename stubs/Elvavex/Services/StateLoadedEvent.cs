// Stand-in for the CMS framework (Elvavex): event of browser state becoming available (the server store is always loaded).
namespace Elvavex.Web.Services.State;

public class StateLoadedEvent
{
}
