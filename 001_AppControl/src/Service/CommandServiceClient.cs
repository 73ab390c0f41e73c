/*
 * Defines the base for clients that send a typed request to a service and get back a
 * CommandResult. Each client is tied to one command category byte and one code page when it is
 * constructed. Derived classes implement both ProcessCommandRequest forms: one also returns a
 * deserialized RESPONSE, and the other reports only the status and any error text.
 */
using Interface = AppControl.Interface;

namespace AppControl.Service
{
    public abstract class CommandServiceClient
    {
        #region set of variables
        protected readonly Interface.ILogger logger;

        #endregion Set of variables

        #region Set of properties

        protected byte CommandCategory { get; set; }
        protected CodePage CodePage { get; set; }
        #endregion Set of properties

        #region Abstract method

        public abstract CommandResult<RESPONSE> ProcessCommandRequest<REQUEST, RESPONSE>(byte commandKind, REQUEST request) where RESPONSE : class;
        public abstract CommandResult ProcessCommandRequest<REQUEST>(byte commandKind, REQUEST request);
        #endregion Abstract method

        public class CommandResult
        {
            public CommandStatus Status { get; set; }
            public string ErrorMessage { get; set; }

            public CommandResult()
            {

            }
        }

        /// <summary>
        /// In NetworkCommandServiceClient, Result is set only on success and stays default on
        /// failure.
        /// </summary>
        public class CommandResult<T> : CommandResult
        {
            public T Result { get; set; }
            public CommandResult() : base()
            {

            }
        }

        #region constructure
        protected CommandServiceClient(byte commandCategory, CodePage codePage)
        {
            CommandCategory = commandCategory;
            CodePage = codePage;

            // Throws InvalidOperationException if ILogger is not registered in DIContainer.
            logger = DIContainer.GetInstance<Interface.ILogger>();
        }

        #endregion
    }
}
