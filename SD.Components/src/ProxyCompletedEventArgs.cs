using System;
using System.ComponentModel;

namespace SD.Components
{
    /// <summary>The result of an asynchronous web-service call, as the proxies' *CompletedEventArgs give it.</summary>
    public class ProxyCompletedEventArgs<TResult> : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal ProxyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public TResult Result
        {
            get { RaiseExceptionIfNecessary(); return (TResult)results[0]; }
        }
    }
}
