/*
 * Abstract message that pairs a data value with a stream; Message.Create builds the in-memory
 * OutputMessage form. OutputMessage returns the data it was given from both the sync and async
 * getters, and it owns its stream: disposing the message disposes the stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.RPC.Services
{
    public abstract class Message<TData> : IDisposable
    {
        protected Message()
        {

        }

        public abstract Stream Stream { get; }
        public abstract TData GetData();
        public abstract ValueTask<TData> GetDataAsync();

        public abstract void Dispose();
    }

    public static class Message
    {
        public static Message<TData> Create<TData>()
        {
            return new OutputMessage<TData>();
        }

        public static Message<TData> Create<TData>(TData data, Stream stream)
        {
            return new OutputMessage<TData>(data, stream);
        }
    }

    internal sealed class OutputMessage<TData> : Message<TData>
    {
        private readonly TData _data;
        private readonly Stream _stream;

        /// <summary>
        /// Leaves the data at its default and Stream null, so Dispose then does nothing.
        /// </summary>
        public OutputMessage()
        {

        }

        public OutputMessage(
            TData data,
            Stream stream) : base()
        {
            _data = data;
            _stream = stream;
        }

        public override Stream Stream
        {
            get => _stream;
        }

        public override TData GetData()
        {
            return _data;
        }

        public override ValueTask<TData> GetDataAsync()
        {
            // Wraps the stored value in a completed ValueTask without allocating a Task.
            return new ValueTask<TData>(_data);
        }

        public override void Dispose()
        {
            _stream?.Dispose();
        }
    }
}
