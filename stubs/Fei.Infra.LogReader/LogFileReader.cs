// Stand-in for FEI's log reader library, which no registry serves: it reads the format that README.md states.
using System;
using System.Collections.Generic;
using System.IO;

namespace Fei.Infra.LogReader
{
    public class LogFile
    {
        public DateTime MinDateTime { get; set; }
        public DateTime MaxDateTime { get; set; }
        public int NumOfMessages { get; set; }
    }

    public class LogMessage
    {
        public ulong MessageID { get; set; }
        public DateTime DateTime { get; set; }
        public uint ProcessID { get; set; }
        public uint ThreadID { get; set; }
        public string Severity { get; set; }
        public string Category { get; set; }
        public string Originator { get; set; }
        public string Message { get; set; }
        public bool IsNull { get; set; }
    }

    public sealed class LogFileReader : IDisposable
    {
        public class RefreshResult
        {
            public int NumOfMessages { get; set; }
            public bool NewItemsAdded { get; set; }
            public int NewTopIndex { get; set; }
            public int NewCurrentIndex { get; set; }
        }

        private BinaryReader Reader { get; set; }
        private LogFile LogFile { get; } = new LogFile();
        private List<LogMessage> Messages { get; } = new List<LogMessage>();

        public LogFile Open(string fileName)
        {
            Reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            var header = Reader.ReadBytes(4);
            if (header.Length != 4 || (header[0] != 0xF4 && header[0] != 0xF5) || header[1] != 0x57 || header[2] != 0x42 || header[3] != 0x5F)
            {
                throw new InvalidDataException($"{fileName} is not a FEI log file");
            }

            return LogFile;
        }

        // Reads the whole records written since the last call; this format only grows, so the indexes never move
        public RefreshResult Refresh(int currentIndex, int topIndex)
        {
            while (true)
            {
                var start = Reader.BaseStream.Position;
                try
                {
                    var message = new LogMessage { MessageID = Reader.ReadUInt64(), DateTime = DateTime.FromBinary(Reader.ReadInt64()), ProcessID = Reader.ReadUInt32(), ThreadID = Reader.ReadUInt32(), Severity = Reader.ReadString(), Category = Reader.ReadString(), Originator = Reader.ReadString(), Message = Reader.ReadString() };
                    LogFile.MinDateTime = Messages.Count == 0 || message.DateTime < LogFile.MinDateTime ? message.DateTime : LogFile.MinDateTime;
                    LogFile.MaxDateTime = Messages.Count == 0 || message.DateTime > LogFile.MaxDateTime ? message.DateTime : LogFile.MaxDateTime;
                    Messages.Add(message);
                }
                catch (EndOfStreamException)
                {
                    // A record cut short is read on a later call
                    Reader.BaseStream.Position = start;
                    break;
                }
            }

            LogFile.NumOfMessages = Messages.Count;

            return new RefreshResult { NumOfMessages = Messages.Count, NewItemsAdded = Messages.Count > currentIndex + 1, NewTopIndex = -1, NewCurrentIndex = -1 };
        }

        public LogMessage GetMessage(int index)
        {
            return index >= 0 && index < Messages.Count ? Messages[index] : new LogMessage { IsNull = true };
        }

        public int MessageIdToIndex(ulong id)
        {
            return Messages.FindIndex(x => x.MessageID == id);
        }

        public void Close(LogFile logFile)
        {
            Reader?.Dispose();
        }

        public void Dispose()
        {
            Close(LogFile);
        }
    }
}
