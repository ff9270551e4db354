// Stands in for FullSerializer's fsResult: success or failure of a (de)serialization, with its messages.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public struct fsResult
    {
        private bool _success;
        private List<string> _messages;

        public static fsResult Success = new fsResult { _success = true };

        public static fsResult Warn(string warning) { return new fsResult { _success = true, _messages = new List<string> { warning } }; }
        public static fsResult Fail(string warning) { return new fsResult { _success = false, _messages = new List<string> { warning } }; }

        public void AddMessage(string message)
        {
            if (_messages == null) _messages = new List<string>();
            _messages.Add(message);
        }

        public void AddMessages(fsResult result)
        {
            if (result._messages == null) return;
            if (_messages == null) _messages = new List<string>();
            _messages.AddRange(result._messages);
        }

        public fsResult Merge(fsResult other)
        {
            _success = _success && other._success;
            AddMessages(other);
            return this;
        }

        public static fsResult operator +(fsResult a, fsResult b) { return a.Merge(b); }

        public bool Failed => _success == false;
        public bool Succeeded => _success;
        public bool HasWarnings => _messages != null && _messages.Count > 0;
        public IEnumerable<string> RawMessages => _messages ?? new List<string>();
        public string FormattedMessages => string.Join(",\n", RawMessages);
        /// <summary>
        /// Gives an exception for any result in this stub, unlike FullSerializer, which throws when
        /// asked for the exception of a successful result with no messages.
        /// </summary>
        public Exception AsException => new Exception(FormattedMessages);

        public fsResult AssertSuccess()
        {
            if (Failed) throw AsException;
            return this;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (Failed || HasWarnings) throw AsException;
            return this;
        }
    }
}
