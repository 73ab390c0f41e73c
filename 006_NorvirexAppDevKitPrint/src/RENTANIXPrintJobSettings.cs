using System.Printing;

namespace Norvirex.AppDevKit.Print
{
    class RENTANIXPrintJobSettings
    {
        PrintQueue _queue;
        /// <summary>
        /// Null converts to null. Each conversion creates a new wrapper over the same queue.
        /// </summary>
        public static implicit operator RENTANIXPrintJobSettings(PrintQueue queue)
        {
            if (queue != null) return new RENTANIXPrintJobSettings(queue);
            return null;
        }

        RENTANIXPrintJobSettings(PrintQueue queue)
        {
            _queue = queue;
        }

        /// <summary>
        /// Available to subclasses. With no queue, every accessor throws InvalidOperationException
        /// unless overridden.
        /// </summary>
        protected RENTANIXPrintJobSettings()
        {
        }

        public virtual System.Printing.PrintTicket CurrentPrintTicket
        {
            get
            {
                if (_queue == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                // Reads the queue's current job settings on each access, so the value reflects
                // later changes to the queue.
                return _queue.CurrentJobSettings.CurrentPrintTicket;
            }
            set
            {
                if (_queue == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                // Writes go straight to the queue's current job settings, so every user of the
                // same PrintQueue sees them.
                _queue.CurrentJobSettings.CurrentPrintTicket = value;
            }
        }

        public virtual string Description
        {
            get
            {
                if (_queue == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                return _queue.CurrentJobSettings.Description;
            }
            set
            {
                if (_queue == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                 _queue.CurrentJobSettings.Description = value;
            }
        }
    }
}
