using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// The in-process message bus between the parts: a handler subscribes to a message type and is
    /// run, on the thread it asked for, for every message of that type that is published. A part
    /// can also answer questions (Ask) addressed to its EventTarget.
    /// </summary>
    public static class CrossModuleCommunication<T> where T : BaseXME
    {
        private class Subscription
        {
            public Action<T> Handler;
            public DispatchThread Thread;
        }

        private class QueryHandler
        {
            public string EventTarget;
            public Func<T, object> Handler;
        }

        private static readonly List<Subscription> _subscriptions = new List<Subscription>();
        private static readonly List<QueryHandler> _queryHandlers = new List<QueryHandler>();

        public static void Subscribe(Action<T> handler)
        {
            Subscribe(handler, DispatchThread.Publisher);
        }

        public static void Subscribe(Action<T> handler, DispatchThread thread)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription { Handler = handler, Thread = thread });
            }
        }

        /// <summary>
        /// Runs every subscriber's handler with the message. A handler that fails is logged and
        /// does not keep the others from running.
        /// </summary>
        public static void Publish(T message)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                var handler = subscription.Handler;
                switch (subscription.Thread)
                {
                    case DispatchThread.UIThread:
                        Dispatcher dispatcher = GetUIDispatcher();
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Run(handler, message)));
                        }
                        else
                        {
                            Run(handler, message);
                        }
                        break;
                    case DispatchThread.Background:
                        ThreadPool.QueueUserWorkItem(state => Run(handler, message));
                        break;
                    default:
                        Run(handler, message);
                        break;
                }
            }
        }

        /// <summary>
        /// Registers a handler that answers the questions of type T; its answers carry eventTarget,
        /// the answering plug-in's name, as their PluginName.
        /// </summary>
        public static void SubscribeForQuery(string eventTarget, Func<T, object> handler)
        {
            lock (_queryHandlers)
            {
                _queryHandlers.Add(new QueryHandler { EventTarget = eventTarget, Handler = handler });
            }
        }

        /// <summary>
        /// Asks every handler registered for T (question.EventTarget says what is asked), then
        /// passes their answers to reply, in the order the handlers subscribed, each with the name
        /// its handler registered under. With no handler the answers are empty.
        /// </summary>
        public static void Ask(T question, Action<CrossModuleCallbackData[]> reply)
        {
            QueryHandler[] handlers;
            lock (_queryHandlers)
            {
                handlers = _queryHandlers.ToArray();
            }

            var answers = new List<CrossModuleCallbackData>();
            foreach (var query in handlers)
            {
                try
                {
                    answers.Add(new CrossModuleCallbackData { PluginName = query.EventTarget, PluginReply = query.Handler(question) });
                }
                catch (Exception ex)
                {
                    LogFailure(ex);
                }
            }

            reply(answers.ToArray());
        }

        private static void Run(Action<T> handler, T message)
        {
            try
            {
                handler(message);
            }
            catch (Exception ex)
            {
                LogFailure(ex);
            }
        }

        private static void LogFailure(Exception ex)
        {
            var service = AppCore.AppCore.ApplicationService;
            var logger = service != null ? service.GetInstanceOf<ILogger>() : null;
            if (logger != null)
            {
                logger.Log(string.Format("{0} handler failed: {1}", typeof(T).Name, ex), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// The shell's dispatcher once its main window has set it; before that, the WPF
        /// application's own, if the process has one.
        /// </summary>
        private static Dispatcher GetUIDispatcher()
        {
            if (AppCore.AppCore.UIDispatcher != null)
            {
                return AppCore.AppCore.UIDispatcher;
            }
            try
            {
                return GetApplicationDispatcher();
            }
            catch (Exception)
            {
                // A process without WPF (a service host, or Mono) has no application dispatcher.
                return null;
            }
        }

        /// <summary>
        /// Kept apart so that processes without WPF never load it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetApplicationDispatcher()
        {
            var application = System.Windows.Application.Current;
            return application != null ? application.Dispatcher : null;
        }
    }
}
