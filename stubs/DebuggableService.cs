// Stand-in for the outside library ServiceDebuggerHelper, which is not to be had here.
// src/ uses DebuggableService only as the base class of the service, so it adds nothing to ServiceBase.
using System.ServiceProcess;

namespace ServiceDebuggerHelper
{
    public class DebuggableService : ServiceBase
    {
    }
}
