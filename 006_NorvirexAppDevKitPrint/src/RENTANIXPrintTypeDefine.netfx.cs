/*
 * Wraps the WPF printing objects (local print server, print queue, XPS document writer, visuals
 * collator and ticket validation result) in thin classes whose public members are all virtual, so
 * a subclass can stand in for the real print system. Each wrapper holds one framework object, set
 * only through its implicit conversion operator. For reference-type inputs, a null object converts
 * to a null wrapper. Control runs from CreateServer, which returns an installed mock or a wrapped
 * LocalPrintServer, through GetPrintQueue and CreateXpsDocumentWriter to CreateVisualsCollator,
 * whose Write calls are finished with EndBatchWrite or abandoned with Cancel.
 */
using System;
using System.Printing;
using System.IO;
using System.Windows.Xps;
using System.Windows.Media;
using System.Windows.Documents.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#pragma warning disable 3021

namespace Norvirex.AppDevKit.Print {
    /// <summary>
    /// Forwards queue queries and writer creation to a wrapped PrintQueue. An instance made through
    /// the protected constructor has no queue, so every member it does not override throws
    /// InvalidOperationException.
    /// </summary>
    internal class RENTANIXPrintQueue {
        private PrintQueue _queue;
        /// <summary>
        /// Returns null for a null queue, so a failed lookup stays null instead of becoming a
        /// wrapper that throws on first use.
        /// </summary>
        public static implicit operator RENTANIXPrintQueue(PrintQueue queue) {
            if (queue != null) {
                return new RENTANIXPrintQueue(queue);
            }
            return null;
        }

        private RENTANIXPrintQueue(PrintQueue queue) {
            _queue = queue;
        }

        protected RENTANIXPrintQueue() {
        }

        public virtual string FullName {
            get {
                if (_queue == null) throw new InvalidOperationException();
                return _queue.FullName;
            }
        }

        public virtual RENTANIXPrintPort QueuePort {
            get {
                if (_queue == null) throw new InvalidOperationException();
                // The framework port object is turned into the kit's port type by this cast, and
                // the driver below is handled the same way.
                return (RENTANIXPrintPort)_queue.QueuePort;
            }
        }

        public virtual RENTANIXPrintDriver QueueDriver {
            get {
                if (_queue == null) throw new InvalidOperationException();
                return (RENTANIXPrintDriver)_queue.QueueDriver;
            }
        }
        
        public virtual System.Printing.PrintTicket DefaultPrintTicket {
            get {
                if (_queue == null) throw new InvalidOperationException();
                return _queue.DefaultPrintTicket;
            }
        }

        public virtual RENTANIXPrintJobSettings CurrentJobSettings {
            get {
                if (_queue == null) throw new InvalidOperationException();
                // Casts the whole queue, not one property, so the job-settings wrapper sees the
                // queue itself.
                return (RENTANIXPrintJobSettings)_queue;
            }
        }
        
        public virtual bool IsXpsDevice {
            get {
                if (_queue == null) throw new InvalidOperationException();
                return _queue.IsXpsDevice;
            }
        }

        /// <summary>
        /// The merged ticket and its conflict status come back wrapped. Callers read them through
        /// ValidatedPrintTicket and ConflictStatus.
        /// </summary>
        public virtual RENTANIXValidationResult MergeAndValidatePrintTicket(System.Printing.PrintTicket basePrintTicket, System.Printing.PrintTicket deltaPrintTicket) {
            if (_queue == null) throw new InvalidOperationException();
            return (RENTANIXValidationResult)_queue.MergeAndValidatePrintTicket(basePrintTicket, deltaPrintTicket);
        }
        
        public virtual RENTANIXXpsDocumentWriter CreateXpsDocumentWriter() {
            if (_queue == null) throw new InvalidOperationException();
            // Uses the static factory on PrintQueue with the wrapped queue. The returned writer
            // sends its output to that queue.
            return (RENTANIXXpsDocumentWriter)PrintQueue.CreateXpsDocumentWriter(_queue);
        }

        public virtual System.Printing.PrintCapabilities GetPrintCapabilities(System.Printing.PrintTicket printTicket) {
            if (_queue == null) throw new InvalidOperationException();
            return _queue.GetPrintCapabilities(printTicket);
        }

        public virtual MemoryStream GetPrintCapabilitiesAsXml(System.Printing.PrintTicket printTicket) {
            if (_queue == null) throw new InvalidOperationException();
            return _queue.GetPrintCapabilitiesAsXml(printTicket);
        }

        /// <summary>
        /// Searches the queue's current job list and returns the first job whose name contains
        /// jobName, or null if none does. For example, "Report" matches both "Report-1" and
        /// "MonthlyReport", whichever is listed first.
        /// </summary>
        public virtual PrintSystemJobInfo GetJobInfo(string jobName) {
            if (_queue == null) throw new InvalidOperationException();
            PrintJobInfoCollection jobCollection = _queue.GetPrintJobInfoCollection();
            
            foreach (PrintSystemJobInfo info in jobCollection) {
                if (info != null) {
                    // Contains is a case-sensitive ordinal substring test, so "report" would not
                    // match "Report-1".
                    if (info.Name.Contains(jobName))
                        return info;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Wraps the local print server. CreateServer is the entry point for all queue lookups.
    /// </summary>
    internal class RENTANIXPrintServer {
        private LocalPrintServer _printServer;
        public static implicit operator RENTANIXPrintServer(LocalPrintServer server) {
            if (server != null) {
                return new RENTANIXPrintServer(server);
            }
            return null;
        }

        private RENTANIXPrintServer(LocalPrintServer localServer) {
            _printServer = localServer;
        }

        protected RENTANIXPrintServer() {
        }

        /// <summary>
        /// Static, so one installed mock replaces the real server for every CreateServer call in
        /// the process until TerminateMockServer clears it.
        /// </summary>
        private static RENTANIXPrintServer MockServer;
        public static void InitializeWithMockServer(RENTANIXPrintServer mock) {
            MockServer = mock;
        }
        public static void TerminateMockServer() {
            MockServer = null;
        }
        /// <summary>
        /// With no mock installed, each call opens a new LocalPrintServer and wraps it.
        /// </summary>
        public static RENTANIXPrintServer CreateServer() {
            if (MockServer != null) {
                return MockServer;
            }
            else{ return (RENTANIXPrintServer)new LocalPrintServer(); }
        }

        public virtual RENTANIXPrintQueue GetPrintQueue(string queueName) {
            if(_printServer == null)
                throw new InvalidOperationException();
            RENTANIXPrintQueue queue;
            // Any failure, including a queue name that does not exist, becomes a null result.
            // Callers cannot tell a missing queue from other errors.
            try {
                queue = (RENTANIXPrintQueue)_printServer.GetPrintQueue(queueName);
            } catch (Exception){
                queue = null;
            }
            return queue;
        }

        /// <summary>
        /// Builds a new list on each call, with one wrapper per queue the server reports at that
        /// moment.
        /// </summary>
        public virtual List<RENTANIXPrintQueue> GetPrintQueues() {
            List<RENTANIXPrintQueue> list = new List<RENTANIXPrintQueue>();
            foreach (PrintQueue queue in _printServer.GetPrintQueues()) {
                list.Add((RENTANIXPrintQueue)queue);
            }
            return list;
        }
    }
    
    /// <summary>
    /// Forwards batch visual writes to a SerializerWriterCollator. After a series of Write calls,
    /// EndBatchWrite completes the batch and Cancel abandons it.
    /// </summary>
    internal class RENTANIXSerializerWriterCollator {
        private SerializerWriterCollator _collator;
        public static implicit operator RENTANIXSerializerWriterCollator(SerializerWriterCollator collator) {
            if (collator != null) {
                return new RENTANIXSerializerWriterCollator(collator);
            }
            return null;
        }

        private RENTANIXSerializerWriterCollator(SerializerWriterCollator collator) {
            _collator = collator;
        }

        protected RENTANIXSerializerWriterCollator() {
        }

        public virtual void Write(Visual visual, System.Printing.PrintTicket printTicket) {
            if (_collator == null) throw new InvalidOperationException();
            _collator.Write(visual, printTicket);
        }

        public virtual void Cancel() {
            if (_collator == null) throw new InvalidOperationException();
            _collator.Cancel();
        }

        public virtual void EndBatchWrite() {
            if (_collator == null) throw new InvalidOperationException();
            _collator.EndBatchWrite();
        }
    }
    
    /// <summary>
    /// ValidationResult is a struct, so the conversion needs no null check and always yields a new
    /// wrapper. An instance made through the protected constructor holds a default result.
    /// </summary>
    internal class RENTANIXValidationResult {
        private ValidationResult _result;
        public static implicit operator RENTANIXValidationResult(ValidationResult result) {
            return new RENTANIXValidationResult(result);
        }

        private RENTANIXValidationResult(ValidationResult result) {
            _result = result;
        }

        protected RENTANIXValidationResult() {
        }

        public virtual System.Printing.PrintTicket ValidatedPrintTicket {
            get {
                return _result.ValidatedPrintTicket;
            }
        }

        public virtual ConflictStatus ConflictStatus {
            get {
                return _result.ConflictStatus;
            }
        }
    }
    
    /// <summary>
    /// Wraps an XpsDocumentWriter. Its only task here is creating collators for writing visuals in
    /// batches.
    /// </summary>
    internal class RENTANIXXpsDocumentWriter {
        private XpsDocumentWriter _writer;
        public static implicit operator RENTANIXXpsDocumentWriter(XpsDocumentWriter writer) {
            if (writer != null) {
                return new RENTANIXXpsDocumentWriter(writer);
            }
            return null;
        }

        private RENTANIXXpsDocumentWriter(XpsDocumentWriter writer) {
            _writer = writer;
        }

        protected RENTANIXXpsDocumentWriter() {
        }
        
        /// <summary>
        /// The job ticket applies to the whole job and the document ticket to the document. Either
        /// is passed through unchanged.
        /// </summary>
        public virtual RENTANIXSerializerWriterCollator CreateVisualsCollator(System.Printing.PrintTicket jobTicket, System.Printing.PrintTicket documentTicket) {
            if (_writer == null) throw new InvalidOperationException();
            return (RENTANIXSerializerWriterCollator)_writer.CreateVisualsCollator(jobTicket, documentTicket);
        }
    }

    /// <summary>
    /// Holds unit constants for converting between millimetres, micrometres and XPS units.
    /// </summary>
    internal class XPSCommon {
        public XPSCommon() {}

        /// <summary>
        /// Used together, a length in millimetres becomes XPS units as mm / MM_PER_INCH * XPS_UNIT.
        /// For example, 210 mm gives 210 / 25.4 * 96 ≈ 793.7, and the same length is 210 *
        /// MICRON_PER_MM = 210000 micrometres.
        /// </summary>
        public const double XPS_UNIT = 96;
        public const double MM_PER_INCH = 25.4;
        public const double MICRON_PER_MM = 1000;
    }

}
