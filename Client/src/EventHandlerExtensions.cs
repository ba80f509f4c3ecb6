using System;

namespace Client
{
    /// <summary>
    /// BeginInvoke needs a delegate with a single target, so an event with several handlers starts
    /// each of them on its own.
    /// </summary>
    static class EventHandlerExtensions
    {
        public static void BeginInvokeEach<T>(this EventHandler<T> handlers, object sender, T args)
        {
            foreach (EventHandler<T> handler in handlers.GetInvocationList())
                handler.BeginInvoke(sender, args, null, null);
        }
    }
}
