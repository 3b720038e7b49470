using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UiPath.StudioCommon.CustomEntities
{
    public static class AsyncEventHandlerExtensions
    {
        /// <summary>
        /// Invokes the handlers of the AsyncEventHandler and if any exception were thrown they are aggregated
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="handler"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        public static async ValueTask AsyncInvoke<T>(this AsyncEventHandler<T> handler, T argument)
        {
            if (handler is null)
            {
                // With no subscribers, the call completes without doing anything.
                return;
            }

            var exceptions = new List<Exception>();
            // Handlers are awaited one at a time in subscription order. One failing does not stop
            // the rest from running.
            foreach (var currentHandler in handler.GetInvocationList().OfType<AsyncEventHandler<T>>())
            {
                try
                {
                    await currentHandler(argument);
                }
                catch (Exception exception)
                {
                    exceptions.Add(exception);
                }
            }

            if (exceptions.Count > 0)
            {
                // This is raised only after every handler has run. Even a single failure is
                // wrapped in AggregateException.
                throw new AggregateException(exceptions);
            }
        }
    }
}
