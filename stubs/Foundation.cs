// Stand-in for the host's common foundation: data structures, delegate invocation, the STA
// invoker (calls run on the caller's thread) and the disposable base class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace torneTec.Common.Foundation.Misc
{
    public static class DynamicDelegateInvoker
    {
        public static void InvokeEvent(Delegate handler, object sender, EventArgs e) { handler?.DynamicInvoke(sender, e); }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
    public class EmptyEnumerable<T> : IEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator() { yield break; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public interface IFunction<T, TResult>
    {
        TResult Apply(T argument);
    }
}

namespace torneTec.Common.Foundation.FundamentalTypes
{
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second) { First = first; Second = second; }

        public T1 First { get; }
        public T2 Second { get; }
    }
}

namespace torneTec.Common.Automation.STAInvoker
{
    public delegate TResult STACallWrapper<TResult, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}

namespace torneTec.Common.Automation
{
    public static class STAInvokerAccess
    {
        public static torneTec.PlatformManagement.Foundation.Utils.STAInvoker STAInvoker { get; } = new torneTec.PlatformManagement.Foundation.Utils.STAInvoker();
    }
}

namespace torneTec.PlatformManagement.Foundation.Utils
{
    /// <summary>Runs calls on the caller's thread; the stand-in host has no separate STA thread.</summary>
    public class STAInvoker
    {
        public delegate TResult STACallWrapper<TResult>();
        public delegate TResult STACallWrapper<TResult, T1>(T1 arg1);
        public delegate TResult STACallWrapper<TResult, T1, T2>(T1 arg1, T2 arg2);
        public delegate TResult STACallWrapper<TResult, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
        public delegate void STACallWrapperVoid<T1>(T1 arg1);

        public bool InvokeRequired { get { return false; } }

        public TResult Call<TResult>(STACallWrapper<TResult> call) { return call(); }
        public TResult Call<TResult, T1>(STACallWrapper<TResult, T1> call, T1 a1) { return call(a1); }
        public TResult Call<TResult, T1, T2>(STACallWrapper<TResult, T1, T2> call, T1 a1, T2 a2) { return call(a1, a2); }
        public TResult Call<TResult, T1, T2, T3>(STACallWrapper<TResult, T1, T2, T3> call, T1 a1, T2 a2, T3 a3) { return call(a1, a2, a3); }
        public TResult Call<TResult, T1, T2, T3>(torneTec.Common.Automation.STAInvoker.STACallWrapper<TResult, T1, T2, T3> call, T1 a1, T2 a2, T3 a3) { return call(a1, a2, a3); }
        public void Call<T1>(STACallWrapperVoid<T1> call, T1 a1) { call(a1); }
    }

    public class DisposableClass : IDisposable
    {
        protected bool Disposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { Disposed = true; }
    }

    public static class FormatHelper
    {
        public static string GetHexString(int value) { return "0x" + value.ToString("X"); }
    }

    public class PerformanceTimerHelper
    {
        private readonly Dictionary<string, Stopwatch> timers = new Dictionary<string, Stopwatch>();

        public void StartPerformanceTimer(string name) { timers[name] = Stopwatch.StartNew(); }

        public void StopPerformanceTimer(string name)
        {
            if (timers.Remove(name, out Stopwatch watch))
            {
                Trace.WriteLine($"{name}: {watch.ElapsedMilliseconds} ms");
            }
        }
    }

    public class StringEqualityComparer : IEqualityComparer<string>
    {
        private readonly StringComparer comparer;

        public StringEqualityComparer(bool ignoreCase) { comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal; }

        public bool Equals(string x, string y) { return comparer.Equals(x, y); }
        public int GetHashCode(string obj) { return obj == null ? 0 : comparer.GetHashCode(obj); }
    }
}
