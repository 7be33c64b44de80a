namespace Caltavio.Service
{
    /// <summary>
    /// WorkerThreadFormatter is used to pass meta data from a WorkerInstance
    /// to a new WorkerThread when it is created.
    /// </summary>
    internal struct WorkerThreadFormatter
    {
        /// <remark>The name of the process</remark>
        public string ProcessName;

        /// <remark>Description of the process</remark>
        public string ProcessDesc;

        /// <remark>Thread number</remark>
        public int ThreadNumber;
    }
}
