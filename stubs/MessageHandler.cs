// Stand-in for the host's message handler: messages and the message wrapper that submits them.
// Every submitted message is recorded in MessageWrapper.Log, where the example prints it and
// tests read it.
using System;
using System.Collections.Generic;

namespace torneTec.Common.MessageHandler
{
    public enum Severity { Debug, Information, Success, Transaction, Warning, Error, Catastrophic }

    public enum DialogFormat
    {
        NoDialog, OnlyClose, OnlyHelp, OnlyErrorMessageBox, WarningMessageBox, OnlyInformationMessageBox,
        OnlyLinkToManual, OnlyLinkToProjectCatalog, OnlyQuestionMessageBox
    }

    public class ParameterListItem
    {
        public ParameterListItem(object value) { Value = value; }

        public object Value { get; }
    }

    public class BaseMessage
    {
        public BaseMessage(Severity severity) { Severity = severity; }

        public Severity Severity { get; set; }
        public DialogFormat DialogFormat { get; set; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public List<ParameterListItem> Parameters { get; } = new List<ParameterListItem>();

        public void AddParameter(object value) { Parameters.Add(new ParameterListItem(value)); }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    public interface IMessageWrapper
    {
        void Submit(BaseMessage message);
        IDisposable CreateLazyContext(BaseMessage message);
    }

    public class MessageWrapper : IMessageWrapper
    {
        /// <summary>Every message submitted by any wrapper, in order.</summary>
        public static readonly List<BaseMessage> Log = new List<BaseMessage>();

        // Lazy context messages wait here until a message is submitted inside their context.
        private readonly List<BaseMessage> pending = new List<BaseMessage>();

        public MessageWrapper(string module, int id, string component) { }

        public void Submit(BaseMessage message)
        {
            Log.AddRange(pending);
            pending.Clear();
            Log.Add(message);
        }

        public void SubmitAndForget(BaseMessage message) { Submit(message); }

        public IDisposable CreateLazyContext(BaseMessage message)
        {
            pending.Add(message);
            return new LazyContext(() => pending.Remove(message));
        }

        private sealed class LazyContext : IDisposable
        {
            private readonly Action close;
            public LazyContext(Action close) { this.close = close; }
            public void Dispose() { close(); }
        }
    }
}
