using System;

namespace com.zalrenex
{
    /// <summary>
    /// Saves retrieved files batch by batch (see DataRetrievalSaver.Instance).
    /// </summary>
    public interface IDataRetrievalSaver
    {
        int BatchSize { get; }
        bool IsAlreadySaved(string sensorSn, string fileName, int size);
        void SaveBatch(string sensorSn, MemoryFile[] files, DateTime saveDate);
    }
}
