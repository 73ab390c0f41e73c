/*
 * Base for per-category handlers: given a parsed request, ProcessCommandResponse returns the reply
 * to send, or null to send nothing.
 */
using Interface = AppControl.Interface;

namespace AppControl
{
    public abstract class ServicePlugin
    {
        public CommandRequest Request { get; internal set; }
        protected readonly Interface.ILogger logger;
        public ServicePlugin()
        {
            logger = DIContainer.GetInstance<Interface.ILogger>();
        }

        public abstract CommandResponse ProcessCommandResponse(CommandRequest request);
    }
}
